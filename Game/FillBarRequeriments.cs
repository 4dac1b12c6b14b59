using UnityEngine;

/// <summary>
/// How far the player is towards a hero's next upgrade, as the fill of a bar (0 to 1): the tokens
/// held against the tokens the next level costs (Type.Unit), or the materials held against the
/// materials the next ability or minion level costs (Type.Powerup). A cost of nothing reads as a
/// full bar.
/// </summary>
public static class FillBarRequeriments
{
	public enum Type
	{
		Unit,
		Powerup
	}

	/// <summary>
	/// isTotem: the hero is an invoker, whose powerup raises its minions; their level-up is paid
	/// with the same powerup_cost, so the bar reads the same bundle.
	/// </summary>
	public static float fillBar(string heroId, Type type, bool isTotem)
	{
		var profile = PlayerProfile.Instance.data;
		var content = Lanes.Content.Parser;
		var upgrade = Model.Unit.FindUpgrade(heroId, profile, content);
		if (upgrade == null)
		{
			return 0f;
		}

		int have = 0;
		int needed = 0;
		if (type == Type.Unit)
		{
			if (upgrade.cost.tokens.Count != 0)
			{
				have = Lanes.UnitExtensions.GetNumTokens(profile, content, heroId);
				needed = upgrade.cost.tokens[0].quantity;
			}
		}
		else
		{
			var bundle = upgrade.powerup_cost;
			if (bundle != null && bundle.materials.Count != 0)
			{
				have = Lanes.UnitExtensions.GetNumMaterials(profile, content, bundle.materials[0].id);
				needed = bundle.materials[0].quantity;
			}
		}

		if (needed <= 0)
		{
			return 1f;
		}
		return Mathf.Clamp01((float)have / needed);
	}
}
