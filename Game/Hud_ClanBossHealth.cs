/*
 * Shows the enemy invoker's health ratio on two sprites. A coroutine waits until GameManager and
 * its enemy invoker exist, then sets the damage sprite once. FixedUpdate then keeps the health
 * sprite in step on every physics tick.
 */
using UnityEngine;

public class Hud_ClanBossHealth : MonoBehaviour
{
	public UISprite spriteHealth;
	public UISprite spriteDamage;
	private Common.GameObject model;

	// Use this for initialization
	void Start()
	{
		StartCoroutine(SetModel());
	}
	System.Collections.IEnumerator SetModel()
	{
		while (GameManager.Instance == null)
		{
			yield return null;
		}

		while (GameManager.Instance.GetEnemyInvoker() == null)
		{
			yield return null;
		}

		model = GameManager.Instance.GetEnemyInvoker();
		Debug.Log("Hud_ClanBossHealth : hp=" + model.Stats.hp + ", health=" + model.health);

		// A non-positive hp stat gives 0 rather than dividing by it.
		float value = model.Stats.hp <= 0 ? 0 : model.health / model.Stats.hp;
		if (spriteDamage)
			spriteDamage.fillAmount = value;
	}

	void FixedUpdate()
	{
		if (model != null)
		{
			float value = model.Stats.hp <= 0 ? 0 : model.health / model.Stats.hp;

			if (spriteHealth)
				spriteHealth.fillAmount = value;
		}
	}
}
