using System;
using UnityEngine;

/// <summary>
/// Has a reference to a <see cref="UIButton"/> and an action to be executed as side effect of pressing that button
/// </summary>
public class SkipButtonController : MonoBehaviour
{
	/// <summary>
	/// Whether the associated quest is claimable. If so I should act as such
	/// </summary>
	private bool _claimable;
	/// <summary>
	/// If it is affordable. Do nothing that could deplete the user's currency in case it is not affordable and there is no callback for that
	/// </summary>
	public bool Affordable { get; private set; }

	/// <summary>
	/// Action to be executed when this button is pressed
	/// </summary>
	public UnityEngine.Events.UnityEvent action;
	/// <summary>
	/// Action to be executed when this button is pressed while it is not affordable
	/// </summary>
	public UnityEngine.Events.UnityEvent onNotAffordable;

	public UIButton button;
	/// <summary>
	/// Icon that gets activated in case it is claimable
	/// </summary>
	[Tooltip("Activates when the quest is claimable")]
	public GameObject onClaimable;
	/// <summary>
	/// Icon that gets activated in case it is not claimable
	/// </summary>
	[Tooltip("Activates when the quest is not claimable")]
	public GameObject onNotClaimable;
    /// <summary>
    /// One or several UI tweens to be played when the skip button is pressed.
    /// </summary>
    public UIPlayTween tweensToPlayWhenSkipping;
	/// <summary>
	/// One or several UI tweens to be played when the skip button is pressed, meaning
	/// the quest is claimable.
	/// </summary>
	public UIPlayTween tweensToPlayWhenClaimable;
	/// <summary>
	/// Different ways this button can behave when the quest is claimable
	/// </summary>
	public BehaviorOnClaimable behaviorOnClaimable = BehaviorOnClaimable.PlayTweensAndShowPointer;
	/// <summary>
	/// A "pointer" that can be showed when this button is pressed and the quest is claimable.
	/// If "BehaviorOnClaimable" is DisableIfClaim it will never show
	/// </summary>
	public GameObject pointer;

	/// <summary>
	/// Different ways for this button to behave when the associated quest is claimable
	/// </summary>
	public enum BehaviorOnClaimable
	{
		DisableIfClaim,
		PlayTweens,
		ShowPointer,
		PlayTweensAndShowPointer
	}

	/// <summary>
	/// A set of colors that will be set the "GameButton" color points (normal, hover, pressed, disable) if any of the flags are true
	/// </summary>
	[Serializable]
	public struct Colors
	{
		public bool useNormal;
		public Color normal;
		public bool useHover;
		public Color hover;
		public bool usePressed;
		public Color pressed;
		public bool useDisabled;
		public Color disabled;
	}

	/// <summary>
	/// Mirrors claimableColors, holding the button's colours as they were at Awake.
	/// </summary>
	private Colors originalColors;
	/// <summary>
	/// Change colors on claimable
	/// </summary>
	[Tooltip("Change colors on claimable")]
	public Colors claimableColors;

	private bool Claimable
	{
		get
		{
			return _claimable;
		}
		set
		{
			_claimable = value;

			if (button)
			{
				if (claimableColors.useNormal)
					button.defaultColor = value ? claimableColors.normal : originalColors.normal;

				if (claimableColors.useHover)
					button.hover = value ? claimableColors.hover : originalColors.hover;

				if (claimableColors.usePressed)
					button.pressed = value ? claimableColors.pressed : originalColors.pressed;

				if (claimableColors.useDisabled)
					button.disabledColor = value ? claimableColors.disabled : originalColors.disabled;
			}

            if (onClaimable)
                onClaimable.SetActive(value);

            if (onNotClaimable)
                onNotClaimable.SetActive(!value);
		}
	}

	public void Awake()
	{
        // The tween components start disabled so they do not fire on their own; PlayTweens enables
        // them only for the duration of a Play call.
        if (tweensToPlayWhenClaimable)
            tweensToPlayWhenClaimable.enabled = false;

        if (tweensToPlayWhenSkipping)
            tweensToPlayWhenSkipping.enabled = false;

		// Original colours are captured once here, before any SetState, so a later SetState(false,
		// ...) can restore them. Without a button, all use flags are forced off so the Claimable
		// setter never touches colours.
		if (button)
		{
			originalColors.normal = button.defaultColor;
			originalColors.hover = button.hover;
			originalColors.pressed = button.pressed;
			originalColors.disabled = button.disabledColor;

			originalColors.useNormal = claimableColors.useNormal;
			originalColors.useHover = claimableColors.useHover;
			originalColors.usePressed = claimableColors.usePressed;
			originalColors.useDisabled = claimableColors.useDisabled;
		}
		else
		{
			originalColors.useNormal = claimableColors.useNormal = false;
			originalColors.useHover = claimableColors.useHover = false;
			originalColors.usePressed = claimableColors.usePressed = false;
			originalColors.useDisabled = claimableColors.useDisabled = false;
		}

	}

    /// <summary>
    /// Executes the <see cref="onNotAffordable"/> callback when not affordable, the button's <see cref="action"/> when not claimable,
    /// or the configured claimable behavior otherwise
    /// </summary>
    public void Activate()
	{
		// Falling back to the normal flow when onNotAffordable has no persistent listeners is
		// deliberate; SetState keeps the button enabled in that case only if Affordable is true,
		// so an unaffordable press never reaches action through the UI.
		if (!Affordable && onNotAffordable.GetPersistentEventCount() > 0)
		{
			onNotAffordable.Invoke();
			return;
		}

		if (!_claimable)
			action.Invoke();
		else
			switch (behaviorOnClaimable)
			{
				case BehaviorOnClaimable.PlayTweens:
					PlayTweens(tweensToPlayWhenClaimable);
					break;
				case BehaviorOnClaimable.ShowPointer :
					ShowPointer();
					break;
				case BehaviorOnClaimable.PlayTweensAndShowPointer:
					PlayTweens(tweensToPlayWhenClaimable);
					ShowPointer();
					break;
			}
	}

	private void ShowPointer()
	{
		// Assumes pointer is assigned whenever behaviorOnClaimable shows a pointer; nothing here
		// hides it again.
		pointer.SetActive(true);
	}

	public void playTweensSkipping()
	{
        PlayTweens(tweensToPlayWhenSkipping);
    }

	private static void PlayTweens(UIPlayTween tweensToPlay)
	{
		/*
		 * The tween components have to be temporarily enabled. Otherwise they won't play.
		 */
		if (tweensToPlay)
        {
			tweensToPlay.enabled = true;
			tweensToPlay.Play(true);
			tweensToPlay.enabled = false;
		}
	}

    /// <summary>
    /// Configures this button as claimable, e.g. "claimable" is true, or as not claimable in case it is false
    /// </summary>
    /// <param name="claimable">whether this button should configure itself for claiming</param>
    public void SetState(bool claimable, bool affordable)
	{
		Affordable = affordable;
		// Set Affordable first; the Claimable setter swaps colours and icons immediately, and
		// SetState reads Affordable right after.
		Claimable = claimable;

		// The button stays usable when affordable, or when an inspector-wired onNotAffordable
		// listener can handle the unaffordable press; runtime-added listeners are not counted by
		// GetPersistentEventCount.
		var partiallyEnabled = Affordable || onNotAffordable.GetPersistentEventCount() > 0;

		if (button)
		switch (behaviorOnClaimable)
		{
			case BehaviorOnClaimable.DisableIfClaim:
				// DisableIfClaim turns the button off while claimable, so Activate never runs its
				// claimable branch and the switch there has no case for it.
				button.isEnabled = claimable ? false : partiallyEnabled;
				break;
            case BehaviorOnClaimable.PlayTweens:
            case BehaviorOnClaimable.ShowPointer:
            case BehaviorOnClaimable.PlayTweensAndShowPointer:
				button.isEnabled = partiallyEnabled;
				break;
		}
	}
}
