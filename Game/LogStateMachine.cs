/*
 * Logs the animator's GameObject name together with a configurable tag whenever the animator
 * enters or leaves the state this behaviour is attached to.
 */
using UnityEngine;

public class LogStateMachine : StateMachineBehaviour {

	public string tag = "<untagged>";
	
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        Debug.LogFormat("{0}.OnStateEnter({1})", animator.gameObject.name, tag);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        Debug.LogFormat("{0}.OnStateExit({1})", animator.gameObject.name, tag);
    }
}
