/*
 * On enable, shows the current delta_xp, records it as earned currency, and plays a tween. The
 * tween flies container_xp toward the HUD avatar. XParrived hides the object and destroys it when
 * self_destroy is set.
 */
using UnityEngine;

public class ParticleXP : MonoBehaviour 
{
	public UILabel value_xp;	
	public GameObject container_xp;
	private int xpEarned;

    public bool self_destroy;

        void OnEnable(){

            // Tweens are reset before the target is computed and played only afterwards, so they
            // start with the new target.
            PlayTweens.ResetTweens(gameObject, (int)TweenID.normal);
            setTweenCoords();
            xpEarned = XPController.Instance.delta_xp;
            value_xp.text = xpEarned.ToString();
            PlayTweens.ResetAndPlay(gameObject, (int)TweenID.normal);
            TrackingClient.trackGetCurrency("xp_generic", xpEarned, "generic");	        
	    }
	
	public void XParrived()
	{
		gameObject.SetActive(false);
        if (self_destroy) {
            Destroy(gameObject);
        }
	}
	
	/// <summary>
	/// Projects the container to screen space and offsets it from the HUD avatar. The result is
	/// mapped through this transform and back to world space, and only x and y of the tween target
	/// are written.
	/// </summary>
	private void setTweenCoords()
	{

        Vector3 pWorld = container_xp.gameObject.transform.position;
        Vector3 pScreen = UICamera.currentCamera.WorldToScreenPoint(pWorld);

		Vector3 origin = GetWorldPosition.Instance.ofObject(GetWorldPosition.Objects.AvatarHUD);		
        Vector3 localPos = transform.InverseTransformPoint(origin - pScreen);
		Vector3 final = UICamera.currentCamera.ScreenToWorldPoint(localPos);
		
		container_xp.gameObject.GetComponent<TweenPosition>().to.x = final.x;
		container_xp.gameObject.GetComponent<TweenPosition>().to.y = final.y;
	}
}
