/*
 * Writes a random float into an animator parameter on the Unity callbacks selected in the when
 * bitmask. Awake resolves the animator, hashes the parameter name and checks once that the
 * parameter exists. Do writes nothing if that check failed.
 */
using UnityEngine;
using System.Linq;

public class SetAnimParamRandom : MonoBehaviour
{
	public Animator animator;
	public string parameter;
	int hash;
	bool has;
	
	public float offset;
	[Lanes.BitMask] public InGame.Utils.UnityGameObjectEvent when = InGame.Utils.UnityGameObjectEvent.Awake;
	public float scale = 1;

	
	public void Do()
	{
		if (has) {
			// Random.value lies in [0,1], so the result spans offset to offset plus scale; offset
			// 1 and scale 2 give 1 to 3.
			animator.SetFloat(hash, offset + scale*Random.value);
		}
	}
	
	void Awake()
	{
		if (!animator) {
			animator = GetComponent<Animator>();
		}
		hash = Animator.StringToHash(parameter);
		has = RefreshHas();
		if ((when & InGame.Utils.UnityGameObjectEvent.Awake) != 0) {
			Do();
		}
	}

	/// <summary>
	/// Returns the existence check without storing it in has.
	/// </summary>
	public bool RefreshHas()
	{
		return animator && animator.parameters.Any(a=>a.nameHash == hash);
	}

	void Start()
	{
		if ((when & InGame.Utils.UnityGameObjectEvent.Start) != 0) {
			Do();
		}
	}

	void OnEnable()
	{
		if ((when & InGame.Utils.UnityGameObjectEvent.OnEnable) != 0) {
			Do();
		}
	}

	void Update()
	{
		if ((when & InGame.Utils.UnityGameObjectEvent.Update) != 0) {
			Do();
		}
	}

	void LateUpdate()
	{
		if ((when & InGame.Utils.UnityGameObjectEvent.LateUpdate) != 0) {
			Do();
		}
	}

	void FixedUpdate()
	{
		if ((when & InGame.Utils.UnityGameObjectEvent.FixedUpdate) != 0) {
			Do();
		}
	}

	void OnDestroy()
	{
		if ((when & InGame.Utils.UnityGameObjectEvent.FixedUpdate) != 0) {
			Do();
		}
	}
}
