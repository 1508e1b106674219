/*
 * Definition of a decorative, non-circuit entity. Its type setter applies the DECOR base type, and
 * Clone builds a new copy.
 */
using System;
using FullSerializer;
using UnityEngine;
using Zalvivo.Interfaces;

namespace Zalvivo.Data
{
	[Serializable]
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class DecorDefinition : BaseDefinition
	{
		[SerializeField]
		[EnumFlagsField]
		private EntityType _type = EntityType.DECOR;
		public override EntityType Type {
			get {
				return _type;
			}
			set {
				_type = value.SetBaseType(EntityType.DECOR);
			}
		}

		/// <summary>
		/// Tiles and Owner aren't copied, so the clone keeps the default single tile and no owner.
		/// </summary>
		public override IGameEntityDefinition Clone()
		{
			// Copies its own fields in place of CloneInTo.
			var d = new DecorDefinition()
			{
				Type = this.Type,
				Tags = this.Tags,
				Locked = this.Locked,
				PrefabName = this.PrefabName,
				ThumbnailName = this.ThumbnailName,
				LocalizedName = this.LocalizedName,
				LocalizedGeneralizedName = this.LocalizedGeneralizedName,
				Coord = this.Coord,
				Rotation = this.Rotation
			};

			return d;
		}
	}
}
