/*
 * Scrollable node map seen through its own camera. A pointer handler passes screen drags to OnPan
 * and taps to OnClick, and either is ignored while input is locked. Each frame, Update turns the
 * latest screen delta into a horizontal camera move, lets the delta fade after a drag ends, and
 * reports the camera's x position as 0 to 1 through onCamPos. Taps are raycast with the camera's
 * PhysicsRaycaster, and pointer click is run on each object hit. Start broadcasts NNodeMapLoaded
 * with the sibling pools, gates and star animation components so other parts can attach.
 */
using DG.Tweening;
using SollaVik;
using Zalvivo.InputSystem;
using Zalvivo.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PDataEvent : UnityEvent<PointerEventData> { }

public class PanEvent : UnityEvent<Vector2> { }

namespace Zalvivo.NodeMenu {
    [System.Serializable]
    public class CamPosEvent : UnityEvent<float> { }

    public class NodeMap : MonoBehaviour {
        [Range(0f, 1f)]
        [SerializeField] private float falloff = .5f;
        [SerializeField] private Camera cam;
        [SerializeField] TransformBounds camBounds;
        [SerializeField] CamPosEvent onCamPos;

        /// <summary>
        /// Result buffer sized from the raycaster limit, which Awake sets to 1.
        /// </summary>
        private RaycastResult[] results;
        private Vector2 dtScreen;
        private Vector3 dtWorld;

        /// <summary>
        /// Screen center in pixels, taken once in Awake; it is the reference point for turning a
        /// screen delta into a world offset.
        /// </summary>
        private float centerX;
        private float centerY;
        private bool inputLocked;
        private bool isPanning;
        
        private PhysicsRaycaster raycaster;

        private void Awake()
        {
            isPanning = false;
            inputLocked = false;
            dtScreen = Vector2.zero;
            dtWorld = Vector3.zero;
            raycaster = cam.GetComponent<PhysicsRaycaster>();
            raycaster.SetRaycastLimit(1);
            results = new RaycastResult[raycaster.raycastLimit];
            centerX = 0.5f * Screen.width;
            centerY = 0.5f * Screen.height;
        }

        private void Start()
        {
            // give all listeners a chance to attach
            Messenger.Dispatch(new NNodeMapLoaded {
                nodeMap = this,
                go = gameObject,
                pools = this.GetComponent<NodeMapPools>(),
                gates = this.GetComponent<NodeMapGates>(),
                anim = this.GetComponent<NodeStarAnim>(),
            });
        }

        private void Update()
        {
            if (!cam.enabled)
                return;

            if (isPanning)
                camBounds.OnPointerMove(dtScreen);

            // Once out of bounds with no drag, the leftover delta is dropped so the camera does
            // not keep drifting.
            if (!isPanning && camBounds.isOutsideBounds)
                dtScreen = Vector2.zero;

            // Only dtScreen.x is used, and y stays at screen center, so the map pans horizontally.
            // A drag of 100 pixels to the right moves the camera left by the world width of 100
            // pixels.
            dtWorld = ToWorldPos(new Vector2(dtScreen.x + centerX, centerY)) - cam.transform.position;
            cam.transform.localPosition -= dtWorld;

            // Lerp by falloff each frame gives inertia: with falloff 0.5 a delta of 40 becomes 20,
            // then 10. The decay is per frame, not per second.
            if (!isPanning && !camBounds.isOutsideBounds)
                dtScreen = Vector2.Lerp(dtScreen, Vector2.zero, falloff);

            // Cleared every frame, so OnPan has to be called again in each frame of a drag.
            isPanning = false;
            
            // Half the visible width in world units, so min and max are the camera x positions
            // where the view edge meets the bounds.
            var camOffsetX = cam.aspect * cam.orthographicSize;
            var bounds = camBounds.GetBounds();
            var min = bounds.center.x - bounds.extents.x + camOffsetX;
            var max = bounds.center.x + bounds.extents.x - camOffsetX;
            // With bounds centered at 0, extents 10 and half width 4, min is -6 and max is 6, so a
            // camera at x 0 reports 0.5.
            onCamPos.Invoke(Mathf.Clamp01((cam.transform.localPosition.x - min) / (max - min)));
        }

        public void ResetCamera()
        {
            // Moves the camera up one full view height; AnimateCamera then tweens y back to 0 over
            // one second after a three second delay.
            cam.transform.localPosition += new Vector3(0, cam.orthographicSize * 2, 0);
        }

        public void AnimateCamera()
        {
            cam.transform.DOLocalMoveY(0, 1f).SetDelay(3f).SetEase(Ease.InOutSine);
        }

        public void CameraOn()
        {
            // Update does nothing while the camera is disabled.
            cam.depth = 10;
            cam.enabled = true;
        }

        public void CameraOff()
        {
            cam.depth = -10;
            cam.enabled = false;
        }

        public void LockInput()
        {
            inputLocked = true;
        }

        public void UnlockInput()
        {
            inputLocked = false;
        }

        public Camera GetCamera()
        {
            return cam;
        }

        public NodeMap SetRenderTexture(RenderTexture rt)
        {
            cam.targetTexture = rt;
            return this;
        }

        public NodeMap SetCameraAspectRatio(float aspectRatio)
        {
            cam.ResetAspect();
            cam.aspect = aspectRatio;
            return this;
        }

        public void OnClick(PointerEventData data)
        {
            if (inputLocked)
                return;
            // The event is marked used before it is passed on to the hit objects.
            data.Use();
            Raycast(data, pointerClick);
        }

        public void OnPan(Vector2 dt)
        {
            if (inputLocked)
                return;
            isPanning = true;
            dtScreen = dt;
        }

        private void Raycast<T>(PointerEventData data, ExecuteEvents.EventFunction<T> pointerEvent)
        where T : IEventSystemHandler
        {
            int count = raycaster.Raycast(data, results);
            for (int i = 0; i < count; i++)
            {
                ExecuteEvents.Execute(results[i].gameObject, data, pointerEvent);
            }
        }

        private Vector3 ToWorldPos(Vector2 screenPos)
        {
            return cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 0));
        }
        
        /// <summary>
        /// Adapter that lets ExecuteEvents deliver pointer click to objects found by Raycast.
        /// </summary>
        public static ExecuteEvents.EventFunction<IPointerClickHandler> pointerClick { get { return ExecutePointerClick; } }
        public static void ExecutePointerClick (IPointerClickHandler handler, BaseEventData data) {
            handler.OnPointerClick(ExecuteEvents.ValidateEventData<PointerEventData>(data));
        }
    }
}
