/*
 * Each time it is enabled, shows the profile's avatar as a sprite on playerAvatar, or does nothing
 * if no AvatarManager exists.
 */
using UnityEngine;

public class AvatarLite : MonoBehaviour 
{
    public GameObject playerAvatar;

    private void OnEnable()
    {
		if(AvatarManager.Instance != null)
        	AvatarManager.Instance.Show(playerAvatar, PlayerProfile.Instance.data.pub.avatar, AvatarManager.Type.sprite);
    }
}
