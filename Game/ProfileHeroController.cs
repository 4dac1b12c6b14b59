/*
 * Lets the player spin the profile hero model by dragging horizontally and tap it to play
 * animations. Update turns drag deltas into a per-frame yaw step, smooths it, then damps it toward
 * zero so the spin eases out. A short tap fires the power-up trigger set by ChangeAnimation while
 * in the idle 2 state, or NextAnim otherwise. The collider radius is sized from the skinned mesh
 * at start.
 */
using UnityEngine;

public class ProfileHeroController : MonoBehaviour {

	private float mult = 0.01f ;
	private Vector3 lastPos, clickPos, delta;
	private float smoothTime = 0.3f;
	private float incrAng = 0f;
	
	// Animator
	Animator m_animator;
	private static int idle2State = Animator.StringToHash("Base Layer.idle 2");

	// distance from mouse down to mouse up
	private float dist = 0;

	// velX for SmoothDamp
	private float velX = 0;

	// If mouse is down on hero
	private bool bClicked = false;
	
	int powerUpTrigger;
	
	CapsuleCollider m_collider;

	void Start()
	{
		m_animator = GetComponent<Animator>();
		m_collider = GetComponent<CapsuleCollider>();

		m_collider.radius = GetColliderRadius();
	}

	float GetColliderRadius()
	{
		float colliderRadius;
		SkinnedMeshRenderer spriteRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
		Bounds bounds = spriteRenderer.bounds;
		// Example: extents.y 3 at scale 1 gives 7.5 minus 4, so 3.5. Extents.y 6 gives 11, capped
		// to 10. Only the upper end is clamped.
		colliderRadius = bounds.extents.y;
		colliderRadius *= transform.localScale.y;
		colliderRadius *= 2.5f;

		colliderRadius -= 4f;
		colliderRadius = Mathf.Min(colliderRadius, 10f);

		return colliderRadius;
	}

	public void ChangeAnimation(MinionView.PowerUpParam powerUpParam)
	{
		if (powerUpParam == MinionView.PowerUpParam.PowerUp)
		{
			powerUpTrigger = Animator.StringToHash(MinionView.PowerUpParam.PowerUp.ToString());
		}
		else if (powerUpParam == MinionView.PowerUpParam.PowerUpB)
		{
			powerUpTrigger = Animator.StringToHash(MinionView.PowerUpParam.PowerUpB.ToString());
		}
		else if (powerUpParam == MinionView.PowerUpParam.PowerUpC)
		{
			powerUpTrigger = Animator.StringToHash(MinionView.PowerUpParam.PowerUpC.ToString());
		}
	}

	void OnMouseDown() {
		// Drags and taps start only while the header manager allows clicking the unit.
		if(PanelHeaderManager.instance.bClickableUnit)
		{
			lastPos = Input.mousePosition;
			clickPos = Input.mousePosition;
			bClicked = true;
		}
	}

	void Update() {
		if(Input.GetMouseButton(0) && UICamera.activeTouches.Count > 0)
		{
			GameObject clickedObj;
			if (Application.isMobilePlatform)
				clickedObj = UICamera.activeTouches[0].current;
			else
				clickedObj = UICamera.hoveredObject;

			if(bClicked)
			{
				// Dragging counts only when the pointer is over nothing or the UI Root, so widgets
				// over the hero block the spin.
				if(clickedObj == null || clickedObj.name == "UI Root")
				{
					float lastIncrAng = incrAng;
					
					delta = Input.mousePosition - lastPos;

					// Example: 10 pixels right gives 10 × 57.3 × 0.01, about 5.7 degrees. The Lerp
					// keeps 30% of the last step, so from rest this becomes about 4.0.
					incrAng = (delta.x) * Mathf.Rad2Deg * mult;

					incrAng = Mathf.Lerp(incrAng, lastIncrAng, smoothTime);

					lastPos = Input.mousePosition;
				}
			}
		}

		// Runs every frame, dragging or not, so the step decays to zero after release.
		incrAng = Mathf.SmoothDamp(incrAng, 0, ref velX, smoothTime);
		
		
		transform.eulerAngles -= new Vector3(0, incrAng, 0);
	}
	
	void OnMouseUp()
	{
		GameObject clickedObj;
		if(Application.isMobilePlatform && UICamera.activeTouches.Count > 0)
			clickedObj = UICamera.activeTouches[0].current;
		else
			clickedObj = UICamera.hoveredObject;

		if(PanelHeaderManager.instance.bClickableUnit)
		{
			if(clickedObj == null || clickedObj.name == "UI Root")
			{
				dist = Vector3.Distance(clickPos, lastPos);
				// A movement of under 5 pixels between the press and the last drag position counts
				// as a tap.
				if(dist < 5)
				{
					if (m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == idle2State)
					{
						m_animator.SetTrigger(powerUpTrigger);
					}
					else
					{
						m_animator.SetTrigger("NextAnim");
					}
				}
			}
		}
		// Reset on every release, even when clicking is disabled.
		bClicked = false;
	}

/////////////////////////////////////////////////////////
/////////////////////// SPRITES /////////////////////////
/////////////////////////////////////////////////////////

	public void PlayAnimSound(string particleName)
	{
	}

	/// <summary>
	/// Empty like PlayAnimSound; calls by name do nothing here.
	/// </summary>
	public void PlayParticle(string particleName)
	{
	}

	public void PlayAnimParticle(string particleName)
	{
	}

	public void StopParticle(string particleName)
	{
	}

/////////////////////////////////////////////////////////
////////////////////// GAME OBJECTS /////////////////////
/////////////////////////////////////////////////////////

	public void OnAttack(string particleName)
	{
	}

	public void EnableGameObjectKeep(string objectName)
	{
	}

	public void EnableGameObject(string objectName)
	{
	}

	public void DisableGameObject(string objectName)
	{
	}

	public void SetMaterialEffect(string effectName)
	{
	}
}
