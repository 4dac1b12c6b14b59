/*
 * Animator state hook that broadcasts Enter and Exit plus _name to the animator's GameObject and
 * its children, so "Jump" sends EnterJump and ExitJump; missing receivers are ignored.
 */
using UnityEngine;

public class CallMethod : StateMachineBehaviour {
	
	[Lanes.Comment("Calls Method EnterName and ExitName when entering and exiting the state")]
	public string _name;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.gameObject.BroadcastMessage("Enter"+_name, SendMessageOptions.DontRequireReceiver);
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.gameObject.BroadcastMessage("Exit"+_name, SendMessageOptions.DontRequireReceiver);
	}
}
