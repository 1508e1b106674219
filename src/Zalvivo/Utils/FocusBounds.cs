/*
 * Moves an orthographic camera just far enough that a requested point falls inside an inner
 * dead-zone rectangle centred on the view. FocusOn measures the offset needed and starts an
 * animation, which Update then plays back over lerpDuration seconds, shaped by the lerpSpeed
 * curve. The dead zone's half-sizes are the view's half-sizes shrunk by extentHorizontal and
 * extentVertical. OnDrawGizmos draws that rectangle in the editor.
 */
using UnityEngine;

namespace Zalvivo.Utils {

    [RequireComponent(typeof(Camera))]
    public class FocusBounds : MonoBehaviour {

        /// <summary>
        /// A value of 0 makes the dead zone fill the whole view; 1 shrinks it to the centre, so any
        /// offset moves the camera right onto the point.
        /// </summary>
        [SerializeField, Range(0, 1)] private float extentHorizontal = default;
        [SerializeField, Range(0, 1)] private float extentVertical = default;
        [SerializeField] private AnimationCurve lerpSpeed = default;
        [SerializeField] private float lerpDuration = 1;

        private bool focusOn = default;
        private Vector3 travelDist = default;
        private Vector3 startPos = default;
        private Vector3 focusPos = default;
        private Vector2 velocity = default;
        private Camera cam = default;

        private float lerpTime = default;

        private void Awake() {
            cam = GetComponent<Camera>();
            // A perspective camera is not refused: the warning is raised and the component keeps
            // running.
            if (!cam.orthographic) {
                D.Warn("FocusBounds doesn't support non-orthographic cameras");
            }

            focusOn = false;
            travelDist = Vector3.zero;
        }

        private void Update() {
            if (!focusOn) {
                return;
            }

            lerpTime += Time.deltaTime;
            // lerpTime / lerpDuration runs from 0 toward 1 and the curve's value scales the full
            // travel, so the camera ends at startPos + travelDist only if the curve reaches 1.
            float strength = lerpSpeed.Evaluate(lerpTime / lerpDuration);
            transform.position = startPos + travelDist * strength;
            // The frame on which lerpTime passes lerpDuration still moves the camera before the
            // animation stops.
            focusOn = focusOn && lerpTime < lerpDuration;
        }

        private Bounds GetBounds(Camera cam) {
            return new Bounds {
                extents = new Vector3(GetBoundsWidth(cam), GetBoundsHeight(cam), 0)
            };
        }

        float GetBoundsWidth(Camera camera) {
            return camera.orthographicSize * camera.aspect * (1 - extentHorizontal);
        }

        float GetBoundsHeight(Camera camera) {
            return camera.orthographicSize * (1 - extentVertical);
        }

        public void FocusOn(Vector3 pos) {
            // Calling this during an animation restarts it from the camera's current position.
            startPos = transform.position;
            // Keeping the camera's own z makes the move purely in x and y.
            pos.z = transform.position.z;
            focusPos = pos;
            UpdateTravelDist();
            // A point already inside the dead zone gives zero travel, so no animation starts.
            if (travelDist.sqrMagnitude > 0) {
                focusOn = true;
                lerpTime = 0;
            }
        }

        /// <summary>
        /// On each axis the travel is the distance from the nearest dead-zone edge to the point;
        /// orthographicSize 5, aspect 2 and extentHorizontal 0.5 give horzExtent 5, so a point at x
        /// 8 with the camera at 0 gives travel 3, which puts the point on the right edge.
        /// </summary>
        void UpdateTravelDist() {
            travelDist = Vector3.zero;
            var horzExtent = cam.orthographicSize * cam.aspect * (1 - extentHorizontal);
            var vertExtent = cam.orthographicSize * (1 - extentVertical);

            var diff = focusPos.x - (transform.position.x + horzExtent);
            if (diff > 0) {
                travelDist.x = diff;
            }
            diff = focusPos.x - (transform.position.x - horzExtent);
            if (diff < 0) {
                travelDist.x = diff;
            }

            diff = focusPos.y - (transform.position.y + vertExtent);
            if (diff > 0) {
                travelDist.y = diff;
            }
            diff = focusPos.y - (transform.position.y - vertExtent);
            if (diff < 0) {
                travelDist.y = diff;
            }
        }

        private void OnDrawGizmos() {
            Gizmos.color = Color.green;
            var bounds = GetBounds(GetComponent<Camera>());
            // bounds.size is twice the extents, so the cube spans the whole dead zone around the
            // camera.
            Gizmos.DrawWireCube(transform.position + bounds.center, bounds.size);
        }
    }
}
