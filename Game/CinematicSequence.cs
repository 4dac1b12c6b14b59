/*
 * Plays scripted cinematics by firing Animator triggers in response to messenger events, and
 * copies the animator-driven timeScale field into Time.timeScale while the animator runs.
 * BeginSequence resolves a "<boss>"-prefixed id through Content.BossFights. It starts the animator
 * only if a trigger with that name exists; otherwise it broadcasts the end event at once.
 * EndSequence stops the animator, broadcasts the end event and restores time scale to 1.
 */
using System.Linq;
using UnityEngine;
using Lanes;

public class CinematicSequence : MonoBehaviour
{
	public const string BOSS_CODE = "<boss>";

	[ReadOnly]
	public float timeScale = 1.0f;

	private Animator animator;
	private CameraController camera;

	private float prevTimeScale = 1.0f;

	private void Update()
	{
		if (animator.enabled)
		{
			// Time.timeScale is written only when the field changes, so other writers' values last
			// until the animation changes the field again.
			if (prevTimeScale != timeScale)
			{
				Time.timeScale = timeScale;
				prevTimeScale = timeScale;
			}
		}
	}

	void Awake()
	{
		animator = GetComponent<Animator>();
		camera = GetComponent<CameraController>();

		if (animator) animator.enabled = false;

		prevTimeScale = 1.0f;
		timeScale = 1.0f;
	}

	void Reset()
	{
		if (!animator) animator = GetComponent<Animator>();
	}

	void OnEnable()
	{
		Messenger<string>.AddListener(MessengerEventsEnum.CINEMATIC_SEQUENCE_START, BeginSequence);
		Messenger.AddListener(MessengerEventsEnum.CINEMATIC_SEQUENCE_SKIP, EndSequence);
	}

	void OnDisable()
	{
		Messenger<string>.RemoveListener(MessengerEventsEnum.CINEMATIC_SEQUENCE_START, BeginSequence);
		Messenger.RemoveListener(MessengerEventsEnum.CINEMATIC_SEQUENCE_SKIP, EndSequence);

		Time.timeScale = timeScale;
	}

	public void BeginSequence(string id)
	{
		if (animator)
		{
			if (id.StartsWith(BOSS_CODE))
			{
				// For example, "<boss>x" becomes "x", which is then swapped for that boss fight's
				// cinematic name. An unknown key leaves the stripped id in place.
				id = id.Substring(BOSS_CODE.Length);
				if (Content.BossFights.ContainsKey(id))
				{
					id = Content.BossFights[id].cinematic;
				}
			}

			if (animator.parameters.Any(p => p.name == id && p.type == AnimatorControllerParameterType.Trigger)) // this is the only API for getting the list of existing triggers so we can check if this is defined
			{
				// Rebind resets the animator so the new trigger starts its sequence from the
				// beginning.
				animator.Rebind();
				animator.SetTrigger(id);
				animator.enabled = true;

				if (camera)
				{
					camera.CinematicSequenceStart();
				}
			}
			else
			{
				// With no matching trigger, listeners are told the sequence ended, so nothing
				// waits on a cinematic that never plays.
				Messenger.Broadcast(MessengerEventsEnum.CINEMATIC_SEQUENCE_END);
			}
		}
	}

	public void EndSequence()
	{
		if (animator) animator.enabled = false;

		Messenger.Broadcast(MessengerEventsEnum.CINEMATIC_SEQUENCE_END);
		Time.timeScale = 1.0f;

		if (camera)
		{
			camera.CinematicSequenceEnd();
		}
	}

	private void Taunt()
	{
		Messenger.Broadcast(MessengerEventsEnum.CINEMATIC_SEQUENCE_TAUNT);
	}

	private void Broadcast(MessengerEventsEnum ev)
	{
		Messenger.Broadcast(ev);
	}
}
