/*
 * Tints this object from two gradients sampled at a camera position. The top and bottom colours go
 * into a property block as _Color and _Color2, so the shared material stays untouched.
 */
using UnityEngine;

namespace Zalvivo {
	public class GradientLerp : MonoBehaviour {
		[SerializeField]
		private Gradient topGradient;
		[SerializeField]
		private Gradient bottomGradient;
		private MeshRenderer renderer;
		private MaterialPropertyBlock block;

		private Color colorTop;
		private Color colorBottom;

		private void Awake() {
			renderer = GetComponent<MeshRenderer>();
			block = new MaterialPropertyBlock();
		}

		public void OnCameraMove(float pos) {
			colorTop = topGradient.Evaluate(pos);
			colorBottom = bottomGradient.Evaluate(pos);

			// Reading the current block first keeps any other overrides already set on the
			// renderer.
			renderer.GetPropertyBlock(block);
			block.SetColor("_Color", colorTop);
			block.SetColor("_Color2", colorBottom);
			renderer.SetPropertyBlock(block);
		}
	}
}
