/*
 * Broadcasts a Messenger event when the attached animator state is entered or exited; setting
 * either side to NONE sends nothing on that side.
 */
using UnityEngine;

public class SendEvent : StateMachineBehaviour {
	
	public EditorEventsEnum onStateEnter = EditorEventsEnum.NONE;
	
	public EditorEventsEnum onStateExit = EditorEventsEnum.NONE;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (onStateEnter != EditorEventsEnum.NONE) {
			// The editor-facing enum is cast by its underlying value, so its entries must line up
			// with MessengerEventsEnum.
			Messenger.Broadcast((MessengerEventsEnum)onStateEnter);
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (onStateExit != EditorEventsEnum.NONE) {
			Messenger.Broadcast((MessengerEventsEnum)onStateExit);
		}

	}
}
