/*
 * Shows a tooltip once this object has been held longer than pressThreshold and hides it on
 * release. OnPress sets a small press state, and Update consumes it each frame.
 */
using UnityEngine;

[AddComponentMenu("Lanes/Tooltip")]
public class Tooltip : MonoBehaviour
{
	public float pressThreshold;
	float pressCooldown;
	enum Pressed
	{
		IDLE,
		DOWN,
		UP
	}
	Pressed pressed;
	public string text;
	public string tidText;
	public enum ContentData{
		NONE,
		POWER_UP_DESC,
		AUTO_DESC
	}
	public bool bGetFromContent;
	public string enabledOnTutorial;
	public ContentData contentData;

	private bool isEnabled = true;

	Collider m_collider;
	private UIButton m_button;

	void Awake()
	{
		m_collider = GetComponent<Collider>();
		m_button = GetComponent<UIButton>();
	}

	void Start()
	{
		// When set, the tooltip works only while the tutorial with this id is running, checked
		// once at start.
		if(!string.IsNullOrEmpty(enabledOnTutorial)){
			isEnabled = Tutorial.Running && enabledOnTutorial == Tutorial.Instance.tutorialId;
		}
	}

	void OnEnable()
	{
		if(bGetFromContent){
			if(contentData == ContentData.POWER_UP_DESC)	{
				text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[CurrentHero.id].powerup_desc);
			}
			if(contentData == ContentData.AUTO_DESC)	{
				text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[CurrentHero.id].auto_desc);
			}
		}
	}

	void Update()
	{
		if(m_button == null && m_collider != null && !m_collider.enabled){
			m_collider.enabled = true;
		}
		switch (pressed)
		{
		case Pressed.DOWN:
			// The cooldown starts at zero, so the first hold shows the tooltip on the first
			// update. After a release it resets to pressThreshold; with 0.5, later holds wait just
			// over half a second.
			pressCooldown -= Time.deltaTime;
			if(pressCooldown<0 && isEnabled && !UITooltip.isVisible)
			{
				// Only keys starting with TID_ are localized; anything else shows the text field
				// as is.
				if( string.IsNullOrEmpty( tidText ) || !tidText.StartsWith("TID_", System.StringComparison.Ordinal) )
				{
					UITooltip.Show(text);
				}
				else
				{
					UITooltip.Show(InGame.Utils.LocUtils.Localize(tidText, true));
				}
				pressed = Pressed.IDLE;
			}
			break;

		case Pressed.UP:
			if( UITooltip.isVisible )
				UITooltip.Hide();
			pressCooldown = pressThreshold;
			pressed = Pressed.IDLE;
			break;
		}
	}

	void OnPress(bool isPressed)
	{
		pressed = isPressed ? Pressed.DOWN : Pressed.UP;
	}
}
