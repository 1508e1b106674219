using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zalvivo.UI
{
	/// <summary>
	/// One icon button of the editor's context menu: raises Click when clicked while on.
	/// </summary>
	public class ContextButton : MonoBehaviour, IPointerClickHandler
	{
		public Image icon;

		public event Action Click;

		private bool isOn = true;

		public void SetIcon(Sprite sprite)
		{
			if (icon != null)
				icon.sprite = sprite;
		}

		public void On()
		{
			isOn = true;
		}

		public void Off()
		{
			isOn = false;
		}

		public void OnPointerClick(PointerEventData data)
		{
			if (isOn && Click != null)
				Click();
		}
	}
}
