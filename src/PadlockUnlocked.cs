/*
 * Animator state behaviour that, on entering its state, dispatches an NNodeStarAnimDone message
 * carrying the NodeGateBehaviour found on the parent of the animator's object.
 */
using UnityEngine;
using SollaVik;
using Zalvivo.NodeMenu;

public class PadlockUnlocked : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Messenger.Dispatch(new Zalvivo.NNodeStarAnimDone()
        {
            gate = animator.transform.parent.GetComponent<NodeGateBehaviour>()
        });
    }
}
