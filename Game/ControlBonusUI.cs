/*
 * Shows a control-point bar whose fill follows PICKUP_CONTROL_UPDATE values and whose icon follows
 * PICKUP_CONTROL_START. Each change of value restarts a half-second window in which FixedUpdate
 * shows the change indicators and tints the side that gained. Outside that window both sides use
 * their normal colours.
 */
using UnityEngine;

public class ControlBonusUI : MonoBehaviour {

	public GameObject activateOnChange;
	public UISprite sprite;
	public UISprite dominatingSprite;
	public UISprite icon;
	public UISprite playerSprite;
	public Color playerColor;
	public Color playerColorDominating;
	public UISprite enemySprite;
	public Color enemyColor;
	public Color enemyColorDominating;
	bool invert = false;
	/// <summary>
	/// Starts at 1 so nothing is highlighted before the first change.
	/// </summary>
	float timeSinceLastChange = 1f;

	void Awake() {
		Messenger<string>.AddListener(MessengerEventsEnum.PICKUP_CONTROL_START, SetIcon);
		Messenger<float>.AddListener(MessengerEventsEnum.PICKUP_CONTROL_UPDATE, SetDomination);
	}

	public void SetIcon(string iconName) {
		if(icon && !string.IsNullOrEmpty(iconName)) {
			icon.spriteName = iconName;
		}
	}

	public void SetDomination(float value) {
		if(sprite && sprite.fillAmount != value) {
			// A falling fill means the enemy side gained, so invert selects the enemy's dominating
			// colour.
			invert = sprite.fillAmount > value;
			sprite.fillAmount = value;
			timeSinceLastChange = 0f;
		}
	}

	void FixedUpdate() {
		bool isShowing = timeSinceLastChange < 0.5f;
		if(activateOnChange) {
			activateOnChange.SetActive(isShowing);
		}
		if(dominatingSprite) {
			dominatingSprite.gameObject.SetActive(isShowing);
		}
		if(!isShowing) {
			if(playerSprite) {
				playerSprite.color = playerColor;
			}
			if(enemySprite) {
				enemySprite.color = enemyColor;
			}
		}
		else if(invert) {
			if(playerSprite) {
				playerSprite.color = playerColor;
			}
			if(enemySprite) {
				enemySprite.color = enemyColorDominating;
			}
		}
		else{
			if(playerSprite) {
				playerSprite.color = playerColorDominating;
			}
			if(enemySprite) {
				enemySprite.color = enemyColor;
			}
		}
		if(isShowing) {
			if(dominatingSprite) {
				dominatingSprite.invert = invert;
				// When inverted the indicator fills the remainder; e.g. a fill of 0.3 after a drop
				// shows 0.7.
				dominatingSprite.fillAmount = (!invert) ? sprite.fillAmount : (1f-sprite.fillAmount);
			}
			timeSinceLastChange += Time.fixedDeltaTime;
		}
	}

}
