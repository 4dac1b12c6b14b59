/*
 * Sets, clears or leaves an animator bool when the attached state is entered and exited; by
 * default it sets the bool on enter and clears it on exit.
 */
using UnityEngine;

public class SetBool : StateMachineBehaviour {

    public string variableName;
    public enum Action
    {
        Set,
        Reset,
        /// <summary>
        /// Stay has no case in either switch, so the bool is left as it is.
        /// </summary>
        Stay
    }
    public Action OnEnter;
    public Action OnExit = Action.Reset;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        switch (OnEnter) {
            case Action.Set:
                // The name is hashed on every call rather than cached.
                animator.SetBool(Animator.StringToHash(variableName), true);
                break;
            case Action.Reset:
                animator.SetBool(Animator.StringToHash(variableName), false);
                break;
        }
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        switch (OnExit) {
            case Action.Set:
                animator.SetBool(Animator.StringToHash(variableName), true);
                break;
            case Action.Reset:
                animator.SetBool(Animator.StringToHash(variableName), false);
                break;
        }
	}
}
