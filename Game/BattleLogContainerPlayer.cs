/*
 * Fills one side of a battle log entry with a player's flag, name, rank, avatar and border. In
 * detailed mode it also builds a grid of hero portraits from the player's army. Portraits load
 * from Resources by hero id; a tutorial unit id falls back to its unit's prefab id.
 */
using System.Linq;
using Lanes;
using ServiceMessages;
using UnityEngine;

public class BattleLogContainerPlayer : MonoBehaviour
{
	public GameObject flag;
	public UILabel ply_name;
	public RankVisual rank;
	public GameObject avatar;
	public UISprite avatarBorder;
	public UIGrid gridTeam;
	public GameObject slotbattlelogteam_prefab;
	
	public void Initialize(BattleLogTeam team, bool detailed)
	{
		// Only teams with exactly one player are drawn; any other team leaves the container
		// untouched.
		if (team.players.Count == 1)
		{
			showPlayer(team.players[0], detailed);
		}
	}
	
	void showPlayer (BattleLogPlayer player, bool detailed)
	{
		flag.GetComponent<PlayerCountryDisplay>().SetFlag(player.flag);
		ply_name.text = player.name;
		rank.init(player.rank, false, "0", false);
		AvatarManager.Instance.Show(avatar,player.avatar, AvatarManager.Type.sprite);
		AvatarBorderSetter.Set(avatarBorder, player.avatar_border);
		if (detailed)
			setTeam(player);
		
	}
	
	void setTeam (BattleLogPlayer player)
	{
		NGUITools.DestroyChildren(gridTeam.transform);
		foreach (var item in player.army.heroes)
		{
			GameObject instance = NGUITools.AddChild (gridTeam.gameObject, slotbattlelogteam_prefab);
			instance.GetComponentInChildren<UI2DSprite> ().sprite2D = GetAvatar (item);
		}
		gridTeam.repositionNow = true;
	}

	private Sprite GetAvatar(string image)
	{
		// For id X this loads all sprites at Avatars/avatar/X_avatar and picks the one named
		// X_avatar_cardlong, which may be null.
		var list = Resources.LoadAll<Sprite>("Avatars/avatar/" + image + "_avatar");
		if (list.Count() != 0)
		{
			return list.FirstOrDefault(o => o.name == image + "_avatar_cardlong");
		}
		if(image.StartsWith("Tuto") && Content.UnitsData.ContainsKey(image))
		{
			var baseId = Content.UnitsData[image].prefab;
			Debug.Log("BattleLogContainerPlayer.GetAvatar : " + image + " -> " + baseId);
			
			var tutoAvatar = GetAvatar(baseId);
			if(tutoAvatar != null)
				return tutoAvatar;
		}

		return null;
	}
	
}
