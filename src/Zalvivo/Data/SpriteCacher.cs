using System;
using Zalvivo.Managers;
using UnityEngine;

namespace Zalvivo.Data
{
	/// <summary>
	/// Sprites by name from Resources/Sprites, loaded once through ResourceManager.
	/// </summary>
	public static class SpriteCacher
	{
		public static Sprite GetSprite(string name)
		{
			return ResourceManager.LoadSprite(name);
		}

		public static void Get(string name, Action<Sprite> callback)
		{
			callback(GetSprite(name));
		}
	}
}
