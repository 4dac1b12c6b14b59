using UnityEngine;

public class Heal : MonoBehaviour
{
	public enum PowerType
	{
		None,
		Active,
		Automatic,
		Both
	}

	public GameObject healParticle;
	public float speed;

	public PowerType powerType = PowerType.Active;

	/// <summary>
	/// Spawns two HealProjectiles at the target that run in opposite directions along its lane. The
	/// int cast assumes Common.PowerType shares this enum's numeric values. Both accepts any type
	/// except None.
	/// </summary>
	public void OnViewDeploy(Common.ViewEventArgs args)
	{
		// We got the wrong type, so don't show the power
		if ((int)args.powerType != (int)powerType && (args.powerType == Common.PowerType.None || powerType != PowerType.Both))
			return;

		Common.Globals globals = GameManager.Instance.Globals;

		Vector3 position = CoreGame.GameUtils.GetPosition(globals, args.target.posx, args.target.lane);

		// Create GameObject and add HealProjectile Component
		GameObject heal1 = Instantiate(healParticle, position, Quaternion.identity) as GameObject;
		HealProjectile heal1Proj = NGUITools.AddMissingComponent<HealProjectile>(heal1);
		// Set stuff up
		heal1.name = "HealProjectile (L) from " + this.gameObject.name;
		// Negative speed sends this copy toward lower posx.
		heal1Proj.speed = -speed;
		heal1Proj.posx = args.target.posx;
		heal1Proj.lane = args.target.lane;
		heal1Proj.globals = globals;

		// Create GameObject and add HealProjectile Component
		GameObject heal2 = Instantiate(healParticle, position, Quaternion.identity) as GameObject;
		HealProjectile heal2Proj = NGUITools.AddMissingComponent<HealProjectile>(heal2);
		// Set stuff up
		heal2.name = "HealProjectile (R) from " + this.gameObject.name;
		heal2Proj.speed = speed;
		heal2Proj.posx = args.target.posx;
		heal2Proj.lane = args.target.lane;
		heal2Proj.globals = globals;
	}
}
