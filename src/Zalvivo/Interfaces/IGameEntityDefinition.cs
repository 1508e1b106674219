/*
 * Describes a placeable entity's data: type, tags, coordinate, occupied tiles, rotation, lock
 * flag, prefab and thumbnail names, localized names, cloning, default filling and owner.
 */
using System;
using Zalvivo.Data;
using Zalvivo.Sim;

namespace Zalvivo.Interfaces
{
    public interface IGameEntityDefinition
    {
        EntityType Type { get; }
        EntityTags Tags { get; set; }

        Point Coord { get; set; }
        Point[] Tiles { get; set; }
        int Rotation { get; set; }

        bool Locked { get; set; }

        string PrefabName { get; set; }
        string ThumbnailName { get; set; }

        /// <summary>
        /// Both localized names are held as ints, not strings.
        /// </summary>
        int LocalizedName { get; set; }
        int LocalizedGeneralizedName { get; set; }

        IGameEntityDefinition Clone();
        void FillDefaultValues(IGameEntityDefinition def);

        IGameEntityBehaviour Owner { get; }
    }
}
