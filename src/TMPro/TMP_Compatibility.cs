/*
 * Declares shared option enums, small data structs and a tween interface, none of which contains
 * logic. The structs are mutable value types, so editing a copy taken from a field or array leaves
 * the original unchanged until it is written back.
 */
namespace TMPro
{
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page };
    public enum TextureMappingOptions { Character, Line, Paragraph, MatchAspect };
    public enum VertexSortingOrder { Normal, Reverse, Depth };

    /// <summary>
    /// Explicit values keep each unit's integer fixed even if members are reordered.
    /// </summary>
    public enum TagUnits
    {
        Pixels = 0,
        FontUnits = 1,
        Percentage = 2
    }

    public enum TagType
    {
        /// <summary>
        /// The nonzero values 1, 2 and 4 are distinct powers of two, though the enum has no Flags
        /// attribute.
        /// </summary>
        None = 0,
        NumericalValue = 1,
        StringValue = 2,
        ColorValue = 4
    }

    public struct TagAttribute
    {
        public int startIndex;
        public int length;
        public int hashCode;
    }

    public struct XML_TagAttribute
    {
        public int nameHashCode;
        public TagType valueType;
        public int valueStartIndex;
        public int valueDecimalIndex;
        public int valueLength;
        public int valueHashCode;
    }

    /// <summary>
    /// Render is 0xFF, with all eight low bits set, while DontRender is zero.
    /// </summary>
    public enum TextRenderFlags { DontRender = 0x0, Render = 0xFF }

    public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2 }

    public enum MaskingOffsetMode { Percentage, Pixel }

    public enum TMP_TextElementType { Character, Sprite }

    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }

    public struct TMP_SpriteInfo
    {
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    }

    [System.Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;
        public TMP_FontAsset italicTypeface;
    }

    public enum CaretPosition { None, Left, Right }

    public enum Compute_DistanceTransform_EventTypes { Processing, Completed }

    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly.
    /// </summary>
    interface ITweenValue
    {
        void TweenValue(float floatPercentage);
        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget();
    }
}
