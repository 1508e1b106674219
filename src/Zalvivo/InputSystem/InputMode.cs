/*
 * Base for the modes that InputModes stacks. Each handler returns true to pass the event to the
 * mode below, or false to stop it there. SwitchTo sets the raycaster's layer mask when the mode is
 * added to the top.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zalvivo.Data;

namespace Zalvivo.InputSystem
{
    public class InputMode
    {
        public GameContext Context { get; protected set; }

        public virtual void SwitchTo(PhysicsRaycaster raycaster) { }

        /// <summary>
        /// Every default returns false, so a handler that is not overridden swallows the event.
        /// </summary>
        public virtual bool OnPointerDown(PointerEventData data) { return false; }

        public virtual bool OnPointerUp(PointerEventData data) { return false; }

        public virtual bool OnPointerClick(PointerEventData data) { return false; }

        public virtual bool OnPointerExit(PointerEventData data) { return false; }

        public virtual bool OnBeginDrag(PointerEventData data) { return false; }

        public virtual bool OnDrag(PointerEventData data) { return false; }

        public virtual bool OnEndDrag(PointerEventData data) { return false; }

        public virtual bool OnScroll(PointerEventData data) { return false; }

        public virtual bool OnDrop(PointerEventData data) { return false; }

        /// <summary>
        /// True when the object under the pointer is the one the EventSystem currently has
        /// selected.
        /// </summary>
        protected bool CurrentGameObjectIsSelected(PointerEventData data)
        {
            return data.pointerCurrentRaycast.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        }
    }
}
