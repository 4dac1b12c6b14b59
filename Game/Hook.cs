/*
 * Stretches a hook cable from a tied end to a loose end. SetLooseEnd records which extreme is
 * tied. OnViewShovedBegin moves the loose end onto the grabbed target and notifies the thrower.
 * OnViewShovedEnd notifies the thrower and then ends the hook through the impact component.
 */
using UnityEngine;
using InGame.View;

public class Hook : StretchBetweenTransforms {
	public MinionView hookThrower;

	/// <summary>
	/// Who is being grabbed by this hook (null is no-one)
	/// </summary>
	/// <value>The hooking.</value>
	public GameObject Hooking { get { return hooking; } set {
			hooking = value;
			if(hooking)
			{
				CharacterEffects fx = value.GetComponent<CharacterEffects>();
				if(fx) fx.AddHook(this);
			}
		} }

	private GameObject hooking = null;
	//does extremeA correspond to the tied end 
	private bool tiedEndIsA = false;

	internal virtual void OnViewShovedBegin(CharacterEffects enemyFx)
	{
		//Set the loose end target
		Transform hookPoint;
		if(enemyFx != null && enemyFx.anchorTargetHit != null)
		{
			hookPoint = enemyFx.anchorTargetHit;
		}
		else
		{
			hookPoint = Hooking == null ? null : Hooking.transform;
		}

		// With no anchor and no hooked object both ends stay where they were, but the thrower is
		// still notified.
		if(hookPoint)
		{
			// The loose end is whichever extreme is not tied, so tiedEndIsA only matches the scene
			// after SetLooseEnd has run.
			if(tiedEndIsA) extremeA = hookPoint;
			else           extremeB = hookPoint;
		}

		if(hookThrower)
		{
			hookThrower.OnHookHit(this);
		}
	}

	internal virtual void OnViewShovedEnd()
	{
		if(hookThrower)
		{
			hookThrower.OnHookEnd(this);
		}
		NGUITools.AddMissingComponent<InGame.View.AutoDestroyOnProjectileImpact>(gameObject).OnImpact();
	}

	internal void SetLooseEnd(Transform anchor)
	{
		if(extremeA && !extremeB)
		{
			tiedEndIsA = true;
			extremeB = anchor;
		}
		else if(!extremeA && extremeB)
		{
			tiedEndIsA = false;
			extremeA = anchor;
		}
		else
		{
			// With both or neither extreme set there is no free end; tiedEndIsA falls back to
			// true, so OnViewShovedBegin will later move extremeB.
			tiedEndIsA = true;
			Debug.LogWarning("Hook " + name + ": no loose end!");
		}
	}
}
