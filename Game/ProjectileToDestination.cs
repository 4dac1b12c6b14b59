using UnityEngine;
using InGame.Utils;

public class ProjectileToDestination : MonoBehaviour
{
	public float timeOffset;
	public GameObject hideBeforeStart; // Useful for mixing projectiles that travel at different speeds and cancel it from the MC effect system
	public AnimationCurve travelCurve = AnimationCurve.Linear(0, 0, 1, 1);
	public bool sameZAsShooter = true; //When targeting a lane different than the shooter's, move along that shooter's z

	[Lanes.Comment("Plays all particles inside the hideBeforeStart object when activating it")]
	public bool playAllParticles = true;

	float time = 0; // time elapsed in seconds
	Vector3 targetPos;
	Vector3 initPos;
	bool activated;
	internal float totalTime = -1;

	public float timeToDestroy = 0;


	/// <summary>
	/// Flies from the current position. totalTime includes the timeOffset delay.
	/// </summary>
	internal void Setup(float totalTime, Common.Globals globals, GameObject shooter, Common.GameObject shooterModel, Messages.Destination destination)
	{
		this.totalTime = totalTime;
		initPos = transform.position;
		targetPos = CoreGame.GameUtils.GetPosition(globals, destination.posx, destination.lane);
		// Only a target in the shooter's own lane takes the shooter's z.
		if(sameZAsShooter && shooterModel.lane == destination.lane)
		{
			targetPos = targetPos.WithZ(shooter.transform.position.z);
		}

		if(hideBeforeStart)
			hideBeforeStart.SetActive(false);

		time = 0;
		activated = false;
	}

	void Update ()
	{
		time += Time.deltaTime;

		// A negative totalTime, as before Setup, never expires. Once expired, movement stops.
		if(time > totalTime && totalTime >= 0)
		{
			Destroy(gameObject, timeToDestroy);
			return;
		}

		if(time < timeOffset) return;

		// activated makes the show-and-play happen once.
		if(hideBeforeStart != null && !activated)
		{
			hideBeforeStart.SetActive(true);
			if(playAllParticles)
			{
				var particles = hideBeforeStart.GetComponentsInChildren<ParticleSystem>(true);
				foreach(var p in particles)
				{
					p.Play();
				}
			}
			activated = true;
		}

		float absoluteTime		= time - timeOffset;// Make travelCurve always based at 0 seconds
		// Example: totalTime 2, timeOffset 0.5 and time 1.25 give 0.75 / 1.5 = 0.5.
		float normalizedTime    = absoluteTime / (totalTime - timeOffset);
		float value 			= travelCurve.Evaluate(normalizedTime);

		transform.position = Vector3.Lerp(initPos, targetPos, value);
	}
}
