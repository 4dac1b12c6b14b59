using UnityEngine;

public class MoveAlongLane : MonoBehaviour
{
	private Common.Globals globals;

	public float speed;
	public int lane;
	public float position;
	private bool finished = false;

	// Use this for initialization
	void Start ()
	{
		this.globals = GameManager.Instance.Globals;
		// Places the effect on its lane before the first frame rather than at its spawn position.
		Update();
	}
	
	// Update is called once per frame
	void Update ()
	{
		//can't destroy particle from outside because of particle caching, so do it here
		if (finished)
		{
			// After Stop, waits for emitted particles to die so they aren't cut off.
			if (!this.gameObject.GetComponent<ParticleSystem>().IsAlive ())
				Destroy (this.gameObject);
			return;
		}

		// update position
		position += speed * Time.deltaTime;

		// update gameobject position
		this.transform.position = CoreGame.GameUtils.GetPosition(globals, position, lane) + new Vector3(0.0f, 0.25f, 0.0f);
	
		float tile  = Common.GameUtils.GetNormalizedPosition(globals, position);
		if(tile <= 0.0f || tile >= 1)
		{
			this.gameObject.GetComponent<ParticleSystem>().Stop ();
			finished = true;
		}
			
		// point at next eval point
		Vector3 imminPos = CoreGame.GameUtils.GetPosition(globals, position - Mathf.Sign(speed) * 0.01f, lane);
		// Measures against a point 0.01 behind the direction of travel. Vector3.Angle is unsigned,
		// so speed's sign flips it below, and startRotation takes radians.
		float angle = Mathf.Deg2Rad * (Vector3.Angle(Vector3.back, imminPos - transform.position) + 90.0f);

		// point partipleSystem in the direction it is supposed to be moving by updating the startRotation parameter (flip by sign of speed)
		this.gameObject.GetComponent<ParticleSystem>().startRotation = angle * Mathf.Sign (speed);
	}
}
