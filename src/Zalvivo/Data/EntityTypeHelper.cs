/*
 * Extension methods that treat EntityType as a bit-flag set split into three groups, each with a
 * mask: base kind, production source and size. Each Set method clears its group's bits and ORs in
 * only the new value's bits from that group, leaving the other groups unchanged. Each Get method
 * returns just its group's bits. The tag methods are plain bitwise set operations.
 */
using UnityEngine;

namespace Zalvivo.Data
{
	public static class EntityTypeHelper
	{

		const EntityType BaseMask = EntityType.PRODUCER | EntityType.CONSUMER | EntityType.CABLE | EntityType.TRANSFORMER | EntityType.SWEDEN | EntityType.DECOR;
		const EntityType ProductionMask = EntityType.WIND | EntityType.WATER | EntityType.SUN;
		const EntityType SizeMask = EntityType.SMALL | EntityType.MEDIUM | EntityType.LARGE;

		public static bool IsType(this EntityType type, EntityType isType)
		{
			// True only when every bit of isType is present; an isType of zero is always true.
			return (type & isType) == isType;
		}

		public static EntityType SetBaseType(this EntityType type, EntityType isType)
		{
			// Example: type CABLE|WIND|SMALL with isType TRANSFORMER|SUN gives
			// WIND|SMALL|TRANSFORMER. SUN is dropped because it lies outside BaseMask.
			var cleaned = type & ~BaseMask;	//Remove all old types
			var newType = (isType & BaseMask); 	//Nullify all other types.

			return cleaned.AddTag(newType);
		}

		public static EntityType GetBaseType(this EntityType type)
		{
			return type.Mask(BaseMask);
		}

		public static EntityType SetProductionType(this EntityType type, EntityType isType)
		{
			var cleaned = type & ~ProductionMask;	//Remove all old types
			var newType = (isType & ProductionMask); 	//Nullify all other types.

			return cleaned.AddTag(newType);
		}

		public static EntityType GetProductionType(this EntityType type)
		{
			return type.Mask(ProductionMask);
		}

		public static EntityType SetSizeType(this EntityType type, EntityType isType)
		{
			var cleaned = type & ~SizeMask;	//Remove all old types
			var newType = (isType & SizeMask); 	//Nullify all other types.

			return cleaned.AddTag(newType);
		}

		public static EntityType GetSizeType(this EntityType type)
		{
			return type.Mask(SizeMask);
		}

		public static EntityType Mask(this EntityType type, EntityType mask)
		{
			return type & mask;
		}

		//Tag type
		public static bool HasTag(this EntityType tags, EntityType hasTag)
		{
			return (tags & hasTag) == hasTag;
		}

		public static EntityType AddTag(this EntityType tags, EntityType setTag)
		{
			return tags | setTag;
		}

		public static EntityType RemoveTag(this EntityType tags, EntityType removeTag)
		{
			return tags & ~removeTag;
		}

		public static EntityType ToggleTag(this EntityType tags, EntityType toggleTag)
		{
			// Flips each bit in toggleTag, setting the ones that were clear and clearing the ones
			// that were set.
			return tags ^ toggleTag;
		}

	}
}
