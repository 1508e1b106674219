using UnityEngine;
using UnityEngine.EventSystems;
using SyvoTra;


namespace Zalvivo.InputSystem
{
    public class CameraInputMode : InputMode
    {
        public CameraInputMode()
        {
            Context = Data.GameContext.CAMERA_CONTROL;
            // This needs InputModes.Instance with its camera already set. If the camera has no
            // MobileTouchCamera, touchcam stays null and camera control counts as inactive.
            touchcam = InputModes.Instance.Camera.GetComponent<MobileTouchCamera>();
        }

        public override void SwitchTo(PhysicsRaycaster raycaster)
        {
            raycaster.eventMask = (1 << InputModes.Instance.defaultMask | 1 << InputModes.Instance.entitiesMask | 1 << InputModes.Instance.groundMask);
        }

        // Cancel the entire original InputMode flow since
        // touch (down and up) is not processed the same way as click (down, up, click)
        public override bool OnPointerDown(PointerEventData data)
        {
            InputModes.Instance.ignoreClick = true;
            return true;
        }

        // Cancel the entire original InputMode flow since new events should be triggered
        public override bool OnPointerUp(PointerEventData data)
        {
            // During a pan or pinch the release is consumed and marked to be ignored as a click,
            // so lower modes never act on it.
            if (CameraControlActive())
            {
                InputModes.Instance.ignoreClick = true;
                return false;
            }
            // Restore, Need to check if last event was drag processing
            return true;
        }

        // Restore, we know that this is not a drag
        public override bool OnPointerClick(PointerEventData data)
        {
            return true;
        }

        /// <summary>
        /// These handlers pass the event on unless the camera is panning or pinching, which lets
        /// camera movement take priority.
        /// </summary>
        public override bool OnPointerExit(PointerEventData data)
        {
            return !CameraControlActive();
        }

        public override bool OnBeginDrag(PointerEventData data)
        {
            return !CameraControlActive();
        }

        public override bool OnDrag(PointerEventData data)
        {
            return !CameraControlActive();
        }

        public override bool OnEndDrag(PointerEventData data)
        {
            return !CameraControlActive();
        }

        public override bool OnDrop(PointerEventData data)
        {
            return !CameraControlActive();
        }

        private bool LayerMatch(PointerEventData data)
        {
            RaycastResult result = data.pointerCurrentRaycast;
            return result.gameObject != null && InputModes.Instance.entitiesMask == data.pointerCurrentRaycast.gameObject.layer;
        }

        private bool CameraControlActive()
        {
            if (touchcam == null)
            {
                return false;
            }

            if (touchcam.IsDragging || touchcam.IsPinching)
            {
                return true;
            }
            return false;
        }

        private NPointerUp pointerUp;
        private MobileTouchCamera touchcam;

    }
}
