// Stand-in for the Unity engine (UnityEngine enums: KeyCode, SystemLanguage, RuntimePlatform, HideFlags, TextureFormat, QueryTriggerInteraction, AndroidActivityIndicatorStyle; UnityEngine.Rendering.ShadowCastingMode): Unity's names and numbers.
namespace UnityEngine
{
	/// <summary>
	/// Only these keys exist in this stub, with Unity's values; Unity's KeyCode names many more,
	/// which have no member here.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Escape = 27,
		Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
		D = 100, E = 101, M = 109, Q = 113, R = 114, T = 116, W = 119
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
		Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

	[System.Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8 }

	public enum TextureFormat { RGB24 = 3 }

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
