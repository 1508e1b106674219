/*
 * Turns a pointer press in build context into a build message. It finds the keyboard key held
 * during the press, records the entity under the pointer, and dispatches one reused
 * NPointerDownBuild through Messenger, then an NPointerUp on release. Both handlers return false,
 * so modes beneath this one on the active stack do not see those events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using SollaVik;

namespace Zalvivo.InputSystem
{
    public class BuildEntityMode : InputMode
    {
        /// <summary>
        /// Checked in array order on each press, so if several keys are held the earliest entry
        /// wins. Move and Delete leave entityType unset.
        /// </summary>
        public static Key[] keys =
        {
            new Key {code = KeyCode.Alpha1, info = "Small", entityType = EntityType.SMALL, mode = GenericStatus.CURRENT},
            new Key {code = KeyCode.Alpha2, info = "Medium", entityType = EntityType.MEDIUM, mode = GenericStatus.CURRENT},
            new Key {code = KeyCode.Alpha3, info = "Large", entityType = EntityType.LARGE, mode = GenericStatus.CURRENT},
            new Key {code = KeyCode.Alpha4, info = "Transformer", entityType = EntityType.TRANSFORMER, mode = GenericStatus.CURRENT},
            new Key {code = KeyCode.Q, info = "Consumer", entityType = EntityType.CONSUMER, mode = GenericStatus.ADD},
            new Key {code = KeyCode.W, info = "Hydro power", entityType = EntityType.PRODUCER | EntityType.WATER, mode = GenericStatus.ADD},
            new Key {code = KeyCode.E, info = "Wind power", entityType = EntityType.PRODUCER | EntityType.WIND, mode = GenericStatus.ADD},
            new Key {code = KeyCode.R, info = "Solar power", entityType = EntityType.PRODUCER | EntityType.SUN, mode = GenericStatus.ADD},
            new Key {code = KeyCode.T, info = "Sweden", entityType = EntityType.SWEDEN, mode = GenericStatus.ADD},
            new Key {code = KeyCode.M, info = "Move", mode = GenericStatus.MOVE},
            new Key {code = KeyCode.D, info = "Delete", mode = GenericStatus.DELETE}
        };

        public BuildEntityMode()
        {
            Context = GameContext.BUILD_ENTITY;

            pointerDownBuild = new NPointerDownBuild();
            pointerUp = new NPointerUp();
        }

        public override void SwitchTo(PhysicsRaycaster raycaster)
        {
            // The mask fields hold layer indices, so shifting 1 by each gives that layer's bit. A
            // Build layer at index 8, for example, contributes 256.
            raycaster.eventMask = (1 << InputModes.Instance.buildMask | 1 << InputModes.Instance.groundMask | 1 << InputModes.Instance.entitiesMask);
        }

        public override bool OnPointerDown(PointerEventData data)
        {
            pointerDownBuild.pointerData = data;
            pointerDownBuild.key = null;
            foreach (Key k in keys)
            {
                if (pointerDownBuild.key == null && Input.GetKey(k.code))
                {
                    pointerDownBuild.key = k;
                    break;
                }
            }

            GameObject gameobject = data.pointerCurrentRaycast.gameObject;
            // Null when the ray hit nothing or the hit object has no IGameEntityBehaviour
            // component.
            pointerDownBuild.entity = gameobject != null ? gameobject.GetComponent<IGameEntityBehaviour>() : null;

            Messenger.Dispatch(pointerDownBuild);
            thisDown = true;

            return false;
        }
        public override bool OnPointerUp(PointerEventData data)
        {
            // A release with no press handled by this mode is passed on to the modes beneath.
            if (!thisDown)
            {
                return true;
            }

            thisDown = false;

            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

            pointerUp.pointerData = data;
            Messenger.Dispatch(pointerUp);

            return false;
        }

        private bool InBuildLayer(PointerEventData data)
        {
            GameObject go = data.pointerCurrentRaycast.gameObject;
            if (go == null)
            {
                return false;
            }

            return InputModes.Instance.buildMask == go.layer;
        }

        /// <summary>
        /// One instance of each message is refilled on every event instead of allocated, so a
        /// listener that keeps a reference will see later events overwrite its fields.
        /// </summary>
        private NPointerDownBuild pointerDownBuild;
        private NPointerUp pointerUp;

        /// <summary>
        /// Set by OnPointerDown and cleared by OnPointerUp, pairing each release with a press this
        /// mode handled.
        /// </summary>
        private bool thisDown = false;
    }
}
