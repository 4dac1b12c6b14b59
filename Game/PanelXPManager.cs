/*
 * Drives the XP avatar animation. The first startAnim activates the avatar and runs AddXP after 3
 * seconds. Calls made while it is running stack delta_xp onto the avatar instead. Each call resets
 * XPController's baseline.
 */
using UnityEngine;

public class PanelXPManager : MonoBehaviour
{
	public AnimXPManager avatar;
    public GameObject particle;
    public GameObject levelup;

    private bool isRunning;
		
	private void OnEnable()
	{
        avatar.gameObject.SetActive(false);
        particle.SetActive(false);
        isRunning = false;
	}

    private void OnDisable()
    {
    }

    public void startAnim (bool withParticle) {
        if (withParticle) {
            // Spawns a copy of the particle that destroys itself on arrival.
            GameObject container = NGUITools.AddChild(gameObject, particle);
            container.SetActive(true);
            container.GetComponent<ParticleXP>().self_destroy = true;
        }

        Debug.Log("adding xp_ : " + XPController.Instance.delta_xp);

        if (isRunning) {
            avatar.StackXP(XPController.Instance.delta_xp);
        }
        else {
            isRunning = true;
            avatar.gameObject.SetActive(true);
            StartCoroutine(avatar.AddXP(XPController.Instance.delta_xp, 3));
        }

        // Resets after the delta is consumed, so the next delta_xp counts only new XP.
        XPController.Instance.resetInitialXP();
        
    }

    public void hideAvatar() {
        Debug.Log("hide avatar");

        avatar.gameObject.SetActive(false);
        isRunning = false;

        // Without a profile level-up flag, hands over to the hero level-up animation; with the
        // flag, shows the level-up object.
        if (!PlayerProfile.Instance.data.xp_level_up) {
            Messenger.Broadcast(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP);
        }
        else {
            levelup.SetActive(true);
        }
        
    }
}
