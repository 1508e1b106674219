/*
 * Bit-flag extension methods for EntityTags. HasTag is true only when every queried bit is set, so
 * an empty query is always true. The other methods return values with bits set, cleared or
 * flipped.
 */
using UnityEngine;

namespace Zalvivo.Data
{
	public static class TagsUtil
	{
		//Tag type
		public static bool HasTag(this EntityTags tags, EntityTags hasTag)
		{
			return (tags & hasTag) == hasTag;
		}

		public static EntityTags AddTag(this EntityTags tags, EntityTags setTag)
		{
			return tags | setTag;
		}

		public static EntityTags RemoveTag(this EntityTags tags, EntityTags removeTag)
		{
			return tags & ~removeTag;
		}

		public static EntityTags ToggleTag(this EntityTags tags, EntityTags toggleTag)
		{
			return tags ^ toggleTag;
		}
	}
}
