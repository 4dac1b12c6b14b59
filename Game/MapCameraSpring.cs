using System;
using System.Collections.Generic;
using UnityEngine;
using Lanes;

[ExecuteInEditMode]
public class MapCameraSpring : MonoBehaviour {

	private MapCameraController camController;
	[HideInInspector]
	public List<EventDelegate> onFinished;
	/// <summary>
	/// Null means no spring is active; isSpringing reads this.
	/// </summary>
	private float? springTarget; 
	public List<float> scrollAmounts = new List<float>();

	[Comment("SpringPanel-like interface")]
	public float threshold = 0.0001f;
	public float strength = 5f;

	public void Awake() {
		camController = GetComponent<MapCameraController>();
	}

	public bool isSpringing { get { return springTarget.HasValue; } }

	#region Messenger

	void OnEnable()
	{
		Messenger<int>.AddListener (MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, CenterOnMission);
	}

	void OnDisable()	
	{
		Messenger<int>.RemoveListener (MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, CenterOnMission);
	}

	public void CenterOnMission(int nMission)
	{
		CenterOnMission (nMission, false);
	}

	/// <summary>
	/// Indices past the end clamp to the last entry, so any mission beyond the list centres on the
	/// final scroll amount; negative indices and an empty list are ignored.
	/// </summary>
	public void CenterOnMission(int nMission, bool immediate) {
		if (nMission >= 0 && scrollAmounts.Count > 0) {
			nMission = Math.Max (0, Math.Min (nMission, scrollAmounts.Count - 1));

			// An immediate jump also cancels any running spring, otherwise the next LateUpdate
			// would pull the camera back toward the old target.
			if (immediate && camController) {
				springTarget = null;
				camController.SetScrollAmount (scrollAmounts [nMission]);
			} else {
				springTarget = scrollAmounts [nMission];
			}
		}
	}

	#endregion

	/// <summary>
	/// Runs in LateUpdate so the scroll is applied after other Update code has moved the camera
	/// this frame.
	/// </summary>
	void LateUpdate() {
		if (springTarget != null && camController) {
			bool foundTarget = false;

			float deltaTime = Time.deltaTime;

			// Remember the current value
			float con = camController.currentScroll;

			// Spring towards the target value
			float val = NGUIMath.SpringLerp(con, springTarget.Value, strength, deltaTime);

			// If the target is reached, disable the spring effect
			if (Math.Abs(val - springTarget.Value) < threshold) {
				// Snapping to the exact target once within threshold stops SpringLerp from
				// creeping toward it forever in ever smaller steps.
				val = springTarget.Value;
				foundTarget = true;
			}

			// Apply the value
			camController.SetScrollAmount (val);

			// If the target value has been reached, notify the listeners
			if (foundTarget && onFinished != null) {
				// The spring target is cleared only inside this branch, so with onFinished null
				// the spring keeps running and reapplying the target every frame.
				EventDelegate.Execute(onFinished);
				
				// Turn off the effect, without clearing the values.
				springTarget = null;
			}
		}
	}

	/// <summary>
	/// Stop the spring effect without clearing any of the values.
	/// </summary>

	public void StopSpringing () { springTarget = null; }

	/// <summary>
	/// Starts a new spring towards the specified target.
	/// When the spring effect passes the threshold it will trigger OnFinished.
	/// </summary>
	public void SpringToTarget(float p) {
		springTarget = p;
	}
}
