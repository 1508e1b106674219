// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): camera components that are only switched on and off.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
	public class Antialiasing : MonoBehaviour {
	}

	public class ColorCorrectionCurves : MonoBehaviour {
	}

	public class BloomOptimized : MonoBehaviour {
	}
}
