/*
 * Routes each Unity pointer event through a stack of InputMode objects. Add and Remove move modes
 * between an inactive list and the active stack. The mode on top sets the PhysicsRaycaster's event
 * mask and sees events first, and its return value decides whether the modes beneath also get
 * them. Events over the UI layer reach no mode. Init must run before any event arrives, because it
 * builds both lists and fetches the raycaster.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

namespace Zalvivo.InputSystem
{
    public class InputModes : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerExitHandler, IBeginDragHandler,
    IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler
    {

        /// <summary>
        /// Assigned in Awake, so Instance is null until an InputModes has woken, and the last one
        /// to wake replaces any earlier one.
        /// </summary>
        private static InputModes self;

        /// <summary>
        /// Each of these holds a layer index from LayerMask.NameToLayer, not a bit mask. Modes
        /// shift 1 by it, and HitUI compares it directly with GameObject.layer.
        /// </summary>
        public LayerMask uiMask { get; private set; }
        public LayerMask groundMask { get; private set; }
        public LayerMask entitiesMask { get; private set; }
        public LayerMask cablesMask { get; private set; }
        public LayerMask defaultMask { get; private set; }
        public LayerMask buildMask { get; private set; }

        /// <summary>
        /// CameraInputMode sets this on every press, and again on a release during a camera drag or
        /// pinch. It is read through IgnoreClick.
        /// </summary>
        [HideInInspector]
        public bool ignoreClick = false;
        public bool autoSelectGameObjects = false;

        private PhysicsRaycaster raycaster;

        /// <summary>
        /// modes holds the inactive modes and activeModes the stack. Add and Remove move a mode
        /// between them, so each mode is in exactly one list.
        /// </summary>
        private List<InputMode> modes;
        private List<InputMode> activeModes;

        private Camera _camera;
        private SyvoTra.MobileTouchCamera mobTouchCam;

        public static InputModes Instance { get { return self; } }

        public static bool IgnoreClick { get { return self.ignoreClick; } }

        public RaycastHit CurrentRaycastHit { get { return raycaster.CurrentRaycastHit; } }

        public Camera Camera { get { return _camera; } }

        public List<InputMode> ActiveModes { get { return activeModes; } }

        public static InputModes Create(Transform parent, SyvoTra.MobileTouchCamera mobTouchCam)
        {
           var assembler = SollaVik.GOAssembler.Create().SetParent(parent, true)
            .SetName("Input")
            .AddComponent<UnityEngine.EventSystems.EventSystem>(null)
            .AddComponent<StandaloneInputModule>(null)
            .AddComponent<TouchInputModule>(null)
            .AddComponent<InputModes>(null);

            InputModes inputModes = assembler.GetComponent<InputModes>();
            inputModes.Init(Camera.main, mobTouchCam);

            return inputModes;
        }

        public void Init(Camera cam, SyvoTra.MobileTouchCamera mobTouchCam)
        {

            this._camera = cam;
            this.mobTouchCam = mobTouchCam;
            this.raycaster = _camera.GetComponent<PhysicsRaycaster>();

            this.uiMask = LayerMask.NameToLayer("UI");
            this.groundMask = LayerMask.NameToLayer("Ground");
            this.entitiesMask = LayerMask.NameToLayer("Entities");
            this.cablesMask = LayerMask.NameToLayer("Cables");
            this.defaultMask = LayerMask.NameToLayer("Default");
            this.buildMask = LayerMask.NameToLayer("Build");

            this.modes = new List<InputMode>(3) { new DefaultInputMode(mobTouchCam), new CameraInputMode() };
            this.activeModes = new List<InputMode>(3);

            // CAMERA_CONTROL is added last, so it sits on top: it gets events before DEFAULT, and
            // its SwitchTo leaves the raycaster mask on the Default, Entities and Ground layers.
            Add(Zalvivo.Data.GameContext.DEFAULT);
            Add(Zalvivo.Data.GameContext.CAMERA_CONTROL);
        }

        void Awake()
        {
            self = this;
        }

        public void Add(Zalvivo.Data.GameContext context)
        {
            // A context that is already active or has no mode is ignored, so no mode enters the
            // stack twice.
            int index = GetMode(modes, context);
            if (index < 0)
            {
                return;
            }

            InputMode mode = modes[index];
            modes.RemoveAt(index);

            activeModes.Add(mode);
            mode.SwitchTo(raycaster);
        }

        public void Remove(Zalvivo.Data.GameContext context)
        {
            int index = GetMode(activeModes, context);
            if (index < 0)
            {
                return;
            }

            InputMode mode = activeModes[index];
            activeModes.RemoveAt(index);
            modes.Add(mode);

            // Reapplies the mask of the mode now on top. At least one mode must remain active,
            // because the last index is read without a check.
            activeModes[activeModes.Count - 1].SwitchTo(raycaster);
        }

        public void OnPointerDown(PointerEventData data)
        {
            // Each handler passes a selector that picks the matching InputMode method. The method
            // group converts to Predicate<PointerEventData>, so ProcessInput calls every handler
            // the same way.
            ProcessInput(data, im => { return im.OnPointerDown; });
        }

        // Processed first even if down and up is fast
        public void OnPointerUp(PointerEventData data)
        {
            ProcessInput(data, im => { return im.OnPointerUp; });
        }

        public void OnPointerClick(PointerEventData data)
        {
            ProcessInput(data, im => { return im.OnPointerClick; });
        }

        public void OnPointerExit(PointerEventData data)
        {
            ProcessInput(data, im => { return im.OnPointerExit; });
        }

        public void OnBeginDrag(PointerEventData data)
        {
            ProcessInput(data, im => { return im.OnBeginDrag; });
        }

        public void OnDrag(PointerEventData data)
        {
            ProcessInput(data, im => { return im.OnDrag; });
        }

        public void OnEndDrag(PointerEventData data)
        {
            ProcessInput(data, im => { return im.OnEndDrag; });
        }

        public void OnDrop(PointerEventData data)
        {
            ProcessInput(data, im => { return im.OnDrop; });
        }

        public void OnScroll(PointerEventData data)
        {
            ProcessInput(data, im => { return im.OnScroll; });
        }

        private void ProcessInput(PointerEventData data, Func<InputMode, Predicate<PointerEventData>> fn)
        {
            if (HitUI(data))
            {
                return;
            }

            // Walks from the top of the stack down and stops at the first mode that returns false.
            // With [Default, Camera], a press goes to CameraInputMode, which returns true, so
            // DefaultInputMode receives it too.
            for (int i = activeModes.Count - 1; i >= 0; i--)
            {
                if (!fn(activeModes[i])(data))
                {
                    return;
                }
            }
        }

        private int GetMode(List<InputMode> list, Zalvivo.Data.GameContext context)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Context == context)
                {
                    return i;
                }
            }
            return -1;
        }

        private bool HitUI(PointerEventData data)
        {
            RaycastResult result = data.pointerCurrentRaycast;
            return result.gameObject != null && data.pointerCurrentRaycast.gameObject.layer == uiMask;
        }
    }
}
