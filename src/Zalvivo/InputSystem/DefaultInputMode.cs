using UnityEngine;
using UnityEngine.EventSystems;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using SollaVik;
using SyvoTra;

namespace Zalvivo.InputSystem
{
    /// <summary>
    /// Bottom of the mode stack: turns what reaches it into the game's pointer messages, with the
    /// object hit and its entity. A release clears ignoreClick, so a click counts unless a mode
    /// above consumed the release (a pan or pinch) or the pointer moved away from the press. A
    /// second click within DOUBLE_CLICK_TIME is also a double click.
    /// </summary>
    public class DefaultInputMode : InputMode
    {
        private const float DOUBLE_CLICK_TIME = 0.3f;

        public DefaultInputMode(MobileTouchCamera touchcam)
        {
            Context = GameContext.DEFAULT;
            this.touchcam = touchcam;

            pointerDown = new NPointerDown();
            pointerUp = new NPointerUp();
            pointerClick = new NPointerClick();
            pointerDoubleClick = new NPointerDoubleClick();
        }

        public override void SwitchTo(PhysicsRaycaster raycaster)
        {
            raycaster.eventMask = (1 << InputModes.Instance.defaultMask | 1 << InputModes.Instance.entitiesMask | 1 << InputModes.Instance.groundMask);
        }

        public override bool OnPointerDown(PointerEventData data)
        {
            downPosition = data.position;
            pointerDown.pointerData = data;
            pointerDown.layer = Layer(data.pointerCurrentRaycast.gameObject);
            Messenger.Dispatch(pointerDown);
            return false;
        }

        public override bool OnPointerUp(PointerEventData data)
        {
            InputModes.Instance.ignoreClick = false;

            pointerUp.pointerData = data;
            pointerUp.layer = Layer(data.pointerCurrentRaycast.gameObject);
            Messenger.Dispatch(pointerUp);
            return false;
        }

        public override bool OnPointerClick(PointerEventData data)
        {
            // A release away from the press ended a drag, not a click.
            float slop = UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold;
            if (InputModes.Instance.ignoreClick || (data.position - downPosition).sqrMagnitude >= slop * slop
                || (touchcam != null && (touchcam.IsDragging || touchcam.IsPinching)))
            {
                return false;
            }

            GameObject go = data.pointerCurrentRaycast.gameObject;
            IGameEntityBehaviour entity = go != null ? go.GetComponent<IGameEntityBehaviour>() : null;

            pointerClick.pointerData = data;
            pointerClick.layer = Layer(go);
            pointerClick.gameObject = go;
            pointerClick.entity = entity;
            Messenger.Dispatch(pointerClick);

            float now = Time.realtimeSinceStartup;
            if (lastClickTime >= 0f && now - lastClickTime <= DOUBLE_CLICK_TIME)
            {
                // Both clicks are used up, so a third one starts a new pair.
                lastClickTime = -1f;
                pointerDoubleClick.pointerData = data;
                pointerDoubleClick.layer = pointerClick.layer;
                pointerDoubleClick.gameObject = go;
                pointerDoubleClick.entity = entity;
                Messenger.Dispatch(pointerDoubleClick);
            }
            else
            {
                lastClickTime = now;
            }
            return false;
        }

        private static LayerName Layer(GameObject go)
        {
            return go != null ? (LayerName)go.layer : default(LayerName);
        }

        private MobileTouchCamera touchcam;
        private NPointerDown pointerDown;
        private NPointerUp pointerUp;
        private NPointerClick pointerClick;
        private NPointerDoubleClick pointerDoubleClick;
        private Vector2 downPosition;
        private float lastClickTime = -1f;
    }
}
