/*
 * Shared data for every game entity definition: footprint tiles, rotation, type, tags, lock state,
 * prefab and thumbnail names, localized name ids, grid coordinate and a runtime owner. Subclasses
 * provide Clone. The circuit subclasses copy these fields through CloneInTo, and defaults are
 * merged through FillDefaultValues.
 */
using System;
using Zalvivo.Sim;
using FullSerializer;
using UnityEngine;
using Zalvivo.Helpers;
using Zalvivo.Interfaces;

namespace Zalvivo.Data
{
	[Serializable]
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public abstract class BaseDefinition : IGameEntityDefinition
	{
		/// <summary>
		/// fsIgnore keeps the tile fields out of FullSerializer output, while SerializeField keeps
		/// them in Unity serialization.
		/// </summary>
		[SerializeField]
		[fsIgnore]
		protected bool _listTiles;

		[SerializeField]
		[fsIgnore]
		protected Point[] _tiles = {Point.zero};

		[SerializeField]
		protected int _rotation;

		public Point[] Tiles { get { return _tiles; } set { _tiles = value; }}
		public int Rotation { get { return _rotation; } set { _rotation = value; } }

		public virtual EntityType Type { get; set; }
        
        [SerializeField]
		[EnumFlagsField]
		public EntityTags _tags;

		public abstract IGameEntityDefinition Clone();

		/// <summary>
		/// Type and Tags go through the target's own setters, meaning its Type override and its
		/// hiding Tags setter. Tiles and Owner aren't copied.
		/// </summary>
		public virtual IGameEntityDefinition CloneInTo(BaseCircuitDefinition c) {
			c.Type = this.Type;
	        c.Tags = this.Tags;
	        c.Locked = this.Locked;
	        c.PrefabName = this.PrefabName;
	        c.ThumbnailName = this.ThumbnailName;
	        c.LocalizedName = this.LocalizedName;
	        c.LocalizedGeneralizedName = this.LocalizedGeneralizedName;
	        c.Coord = this.Coord;
	        c.Rotation = this.Rotation;
	        return c;
        }

		[SerializeField]
		private bool _locked;
		public bool Locked { get { return _locked; } set { _locked = value; } }

		[SerializeField]
		private string _prefabName;
		public string PrefabName { get { return _prefabName; } set { _prefabName = value; } }

		[SerializeField]
		private string _thumbnailName;
		public string ThumbnailName { get { return _thumbnailName; } set { _thumbnailName = value; } }

		[SerializeField]
		private int _localizedName;
		public int LocalizedName { get { return _localizedName; } set { _localizedName = value; } }

		[SerializeField]
		private int _localizedGeneralizedName;
		public int LocalizedGeneralizedName { get { return _localizedGeneralizedName; } set { _localizedGeneralizedName = value; } }

		[SerializeField]
		private Point _coord;
		public Point Coord { get { return _coord; } set { _coord = value; } }

		public IGameEntityBehaviour Owner { get; set; }
		public EntityTags Tags { get { return _tags; } set { _tags = value; } }

		/// <summary>
		/// Names are filled only when empty or null, but the localized ids are always replaced by
		/// the defaults. A def of another type changes nothing.
		/// </summary>
		public virtual void FillDefaultValues(IGameEntityDefinition def) {
			var defaults = def as BaseDefinition;
			if (defaults == null) return;
			
			if (string.IsNullOrEmpty(this.PrefabName)){
				this.PrefabName = defaults.PrefabName;
			}
			if (string.IsNullOrEmpty(this.ThumbnailName)){
				this.ThumbnailName = defaults.ThumbnailName;
			}

			this.LocalizedName = defaults.LocalizedName;
			this.LocalizedGeneralizedName = defaults.LocalizedGeneralizedName;
		}

	}
}
