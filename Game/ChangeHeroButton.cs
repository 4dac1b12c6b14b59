/*
 * Lets a profile button step to the next or previous hero card, or open the hero info view. The
 * step walks one combined list of card names, built in team, invoker, hero, titan order, with each
 * grid sorted by the card's session sibling index. Switching writes the new name into
 * CurrentHero.id first, then loads the model and broadcasts the navigation and unit-changed
 * events, so listeners read the new hero.
 */
using UnityEngine;
using InGame.Utils;
using System.Linq;

public class ChangeHeroButton : MonoBehaviour {
	public enum button_types { NEXT, PREV, INFO	};
	public button_types button_type;
	private string hero_to_load;
	/// <summary>
	/// NEXT and PREV change the hero and then broadcast UNIT_CHANGED. INFO leaves CurrentHero.id
	/// alone and only asks the profile navigation to show info.
	/// </summary>
	void OnClick() {
		// do the action
		if (button_type == button_types.NEXT) {
			LoadHero(1);
			Messenger.Broadcast(MessengerEventsEnum.UNIT_CHANGED);
		} else if (button_type == button_types.PREV) {
			LoadHero(-1);
			Messenger.Broadcast(MessengerEventsEnum.UNIT_CHANGED);
		} else if (button_type == button_types.INFO) {
			Common.Parameters parameters = new Common.Parameters();
			parameters.Add("action", "info");
			Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, parameters);
		}
	}

	/// <summary>
	/// CurrentHero.id is set before the model load and the "show" broadcast, because the listeners
	/// of those steps read the shared id.
	/// </summary>
	private void LoadHero(int offset) {
		hero_to_load = GetName(offset);
		CurrentHero.id = hero_to_load;
		MainMenuCamera.instance.LoadProfileHeroObj(hero_to_load);
		
		// do the UI
		Common.Parameters parameters = new Common.Parameters();
		parameters.Add("action", "show");
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, parameters);
	}

	/// <summary>
	/// For example, if the current hero is at index 2 of the combined list, an offset of 1 picks
	/// index 3 and -1 picks index 1. The four grids are concatenated, so stepping past the last
	/// team card moves on to the first invoker card.
	/// </summary>
	private string GetName(int offset) {
		var editTeamPanel = PanelEditTeam.Instance;
		var teamCards = UnityUtils.GetChildList(editTeamPanel.grid_team, true)
							.OrderBy(CardIndex);
		var invokerCards = UnityUtils.GetChildList(editTeamPanel.grid_invokers, true)
			.OrderBy(CardIndex);
		var heroCards = UnityUtils.GetChildList(editTeamPanel.grid_heroes, true)
			.OrderBy(CardIndex);
		var titanCards = UnityUtils.GetChildList(editTeamPanel.grid_titans, true)
			.OrderBy(CardIndex);

		var all = LinqEx.Concat(teamCards, invokerCards, heroCards, titanCards);

		var names = all.Select(t => t.name);

		// The position is the first name equal to the current id. The offset is then added to that
		// position.
		var index = names.IndexOf(n => n == CurrentHero.id) + offset;
		return names.ElementAtChecked(index);
	}

	/// <summary>
	/// Children without a HeroCardManager get -1, so they sort ahead of every real card in their
	/// grid.
	/// </summary>
	private static int CardIndex(Transform t)
	{
		var cardComp = t.GetComponent<HeroCardManager>();
		return cardComp ? cardComp.SessionSiblingIndex : -1;
	}
}
