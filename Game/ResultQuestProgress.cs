using InGame.Utils;
using Lanes;
using Messages;
using ServiceMessages;
using UnityEngine;

public class ResultQuestProgress : MonoBehaviour
{
    public int quest;
    public UILabel title;
    public GameObject check;

    void Awake()
    {
        if (title == null)
        {
            Debug.LogError("ResultQuestProgress: 'title' can't be null");
        }
        if (check == null)
        {
            Debug.LogError("ResultQuestProgress: 'check' can't be null");
        }
        // Always pretend the prefab has the right quest in case the result doesn't contain quest data or whatever
        quest = Mathf.Clamp(quest, 0, 2);
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
    }

    void OnGameFinished()
    {
        PopulateWithUpdatedProfile(GameManager.Instance.GameResult.profile);
    }

    void PopulateWithUpdatedProfile(PlayerProfileData profile)
    {
        // Is there any stage in `profile[quest]` which is uncompleted in `PlayerProfile.Instance.data[quest]` ...
        PlayerProfileData oldProfile = PlayerProfile.Instance.data.Copy();
        bool completized = false;
		string titleText = null;
        // Stage lists are indexed in parallel, so the old profile must have at least as many
        // stages as the new one.
        for (int s = 0; s < profile.quests[quest].stages.Count; s++)
        {
            if (!oldProfile.quests[quest].stages[s].completed && profile.quests[quest].stages[s].completed)
            {
                completized = true;
				titleText = LocUtils.Localize(Content.Quests[profile.quests[quest].id].name);
            }
        }

        // ... if so update and keep the object, if not destroy the object
        if (completized)
        {
			title.text = titleText;
            check.SetActive(completized);
        }
        else
        {
            // No stage newly completed in this match, so this entry is removed from the result
            // screen.
            NGUITools.Destroy(gameObject);
        }
    }
}
