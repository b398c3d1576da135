/*
 * Turns entry into an Animator state into a switch of the entity brain, found on the Animator's
 * object or through its parents, to the configured StateChange.
 */
using UnityEngine;

public class HRDEntityMotor : StateMachineBehaviour
{
    
    public StateType StateChange;

    private iHRDBrain brain;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        brain = animator.GetComponent<iHRDBrain>();
        if (brain == null)
        {
            brain = Core.GetTraverseParentComponent<iHRDBrain>(animator);
        }

        if (brain != null)
        {
            brain.ChangeState(StateChange);
        }
    }

   

}
