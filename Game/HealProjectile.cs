using UnityEngine;

public class HealProjectile : MonoBehaviour
{
	public float speed;
	public float posx;
	public int lane;
	internal Common.Globals globals;
	// Update is called once per frame
	void Update ()
	{
		// Move the effect at its own speed
		posx += speed * Time.deltaTime;

		// Update the temp object's position
		this.gameObject.transform.position = CoreGame.GameUtils.GetPosition(globals, posx, lane);

		//destroy particle effect after it leaves play area
		float tile  = Common.GameUtils.GetNormalizedPosition(globals, posx);
		// Either end of the normalized range destroys it, so each copy dies at the side its speed
		// heads toward.
		if(tile <= 0.0f || tile >= 1)
		{
			Destroy(this.gameObject);
		}
	}
}
