/*
 * Registers itself as the bounds of a touch camera. On each level load it takes the level's radius
 * and position and resets the camera anchor.
 */
using SollaVik;

namespace Zalvivo.Helpers {
	[UnityEngine.AddComponentMenu("Zalvivo/Camera/Bounds")]
	public class CameraBounds : UnityEngine.MonoBehaviour {
		public SyvoTra.MobileTouchCamera mobileTouchCamera;
		public float radius = 1;

		private void Start() {
			if (mobileTouchCamera == null) {
				D.Warn("Camera controller hasn't been set on CameraBounds");
				// Without a camera set, it neither registers nor listens for level loads.
				return;
			}

			mobileTouchCamera.bounds = this;
			Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
		}

		private void OnLevelLoaded(NLevelLoaded msg) {
			radius = msg.level.levelData.cameraBoundsRadius;
			mobileTouchCamera.anchor.localPosition = UnityEngine.Vector3.zero;
			transform.position = msg.level.levelData.cameraPosition;
		}
	}
}
