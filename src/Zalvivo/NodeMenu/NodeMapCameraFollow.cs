/*
 * Moves the map camera to a gate while its star flight plays, then back. OnGateOpened takes a
 * StarAnim, which matches NodeStarAnim's gate event. It saves the start point, focuses on the
 * target and locks map input. The NNodeStarAnimDone message focuses back on the saved point and
 * unlocks input.
 */
using SollaVik;
using Zalvivo.Managers;
using Zalvivo.UI;
using Zalvivo.Utils;
using UnityEngine;

namespace Zalvivo.NodeMenu {
    [RequireComponent(typeof(NodeMap))]
    public class NodeMapCameraFollow : MonoBehaviour {
        private FocusBounds focus;
        /// <summary>
        /// Start point of the flight, used by OnAnimDone to focus back there.
        /// </summary>
        private Vector3 returnTo;
        
        private NodeMap nodeMap;
        
        private void Awake()
        {
            nodeMap = this.GetComponent<NodeMap>();
            focus = nodeMap.GetCamera().GetComponent<FocusBounds>();
            
            Messenger.AddListener<NNodeStarAnimDone>(OnAnimDone);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<NNodeStarAnimDone>(OnAnimDone);
        }

        public void OnGateOpened(StarAnim anim)
        {
            returnTo = anim.fromPos;
            focus.FocusOn(anim.toPos);
            nodeMap.LockInput();
        }

        public void OnAnimDone(NNodeStarAnimDone msg)
        {
            focus.FocusOn(returnTo);
            nodeMap.UnlockInput();
        }
    }
}
