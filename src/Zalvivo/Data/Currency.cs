/*
 * Currency pairs a currency type with a non-negative amount. The extensions map currency types to
 * entity sizes: transformer by the entity's base type, and large, medium and small by its size
 * type. Unmatched types give DEFAULT or SMALL.
 */
using System;
using FullSerializer;
using UnityEngine;

namespace Zalvivo.Data
{
	[Serializable]
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class Currency
	{
		[SerializeField]
		public CurrencyType type;

		[SerializeField]
		private int _amount;
		/// <summary>
		/// Mathf.Clamp with bounds 0 and value returns 0 for a negative value, since its
		/// lower-bound check comes first, and the value itself otherwise. For example, -5 gives 0
		/// and 7 gives 7.
		/// </summary>
		public int amount { get { return _amount; } set { _amount = Mathf.Clamp(value, 0, value); } }
	}

	public static class CurrencyTypeExtensions
	{
		public static bool IsSameSizeAs(this CurrencyType ctype, EntityType size)
		{
			// Transformer compares the base type; the size checks call the private EntityType
			// overloads below, which compare the size type.
			if (ctype.IsTransformer() && size.GetBaseType() == EntityType.TRANSFORMER)
                return true;
			else if (ctype.IsLarge() && IsLarge(size))
				return true;
			else if (ctype.IsMedium() && IsMedium(size))
				return true;
			else if (ctype.IsSmall() && IsSmall(size))
				return true;

			return false;
		}

		public static CurrencyType SetSameSizeAs(this CurrencyType ctype, EntityType size)
		{
			if (size.GetBaseType() == EntityType.TRANSFORMER)
				return CurrencyType.TRANSFORMER;
			else if (IsLarge(size))
				return CurrencyType.TRANSMISSION_TOWER_LARGE;
			else if (IsMedium(size))
				return CurrencyType.TRANSMISSION_TOWER_MEDIUM;
			else if (IsSmall(size))
				return CurrencyType.TRANSMISSION_TOWER_SMALL;

			return CurrencyType.DEFAULT;
		}

		public static EntityType GetEntitySize(this CurrencyType ctype)
		{
			if (ctype.IsTransformer())
				return EntityType.TRANSFORMER;
			else if (ctype.IsLarge())
				return EntityType.LARGE;
			else if (ctype.IsMedium())
				return EntityType.MEDIUM;
			else if (ctype.IsSmall())
				return EntityType.SMALL;

			// Any other type, DEFAULT included, falls back to SMALL.
			return EntityType.SMALL;
		}

		public static bool IsTransformer(this CurrencyType ctype)
		{
			return ctype == CurrencyType.TRANSFORMER;
		}

		public static bool IsLarge(this CurrencyType ctype)
		{
			return ctype == CurrencyType.TRANSMISSION_TOWER_LARGE;
		}

		public static bool IsMedium(this CurrencyType ctype)
		{
			return ctype == CurrencyType.TRANSMISSION_TOWER_MEDIUM;
		}

		public static bool IsSmall(this CurrencyType ctype)
		{
			return ctype == CurrencyType.TRANSMISSION_TOWER_SMALL;
		}

		private static bool IsLarge(EntityType etype)
		{
			return etype.GetSizeType() == EntityType.LARGE;
		}

		private static bool IsMedium(EntityType etype)
		{
			return etype.GetSizeType() == EntityType.MEDIUM;
		}

		private static bool IsSmall(EntityType etype)
		{
			return etype.GetSizeType() == EntityType.SMALL;
		}
	}
}
