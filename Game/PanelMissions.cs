using GameObject = UnityEngine.GameObject;
using System.Collections;
using System.Collections.Generic;
using Common;
using InGame.Utils;
using UnityEngine;

public class PanelMissions : MonoBehaviour {

    public UIGrid grid;
    public GameObject mission_prefab;
    public GameObject popupSkipMission;
    public GameObject newMissionLabel;
    int missionToSkip;
    /// <summary>
    /// Rebuilds every mission card each time the panel is enabled.
    /// </summary>
    void OnEnable() {
        initialize();
        Messenger<int>.AddListener(MessengerEventsEnum.SKIP_MISSION, skipMissionConfirmation);
        Messenger<bool>.AddListener(MessengerEventsEnum.LOAD_NEW_MISSION, loadingNewMission);
        Messenger<bool>.Broadcast(MessengerEventsEnum.HEADER_AVATAR_NOTIFICATION, false);
    }

    void OnDisable() {
        Messenger<int>.RemoveListener(MessengerEventsEnum.SKIP_MISSION, skipMissionConfirmation);
        Messenger<bool>.RemoveListener(MessengerEventsEnum.LOAD_NEW_MISSION, loadingNewMission);
        Messenger<bool>.Broadcast(MessengerEventsEnum.HEADER_AVATAR_NOTIFICATION, true);
    }

    void initialize() {
        NGUITools.DestroyChildren(grid.transform);
        newMissionLabel.SetActive(false);
        PlayTweens.ResetTweens(newMissionLabel, 81);
        // Each card is initialized while active, then hidden, then revealed 0.25 seconds after the
        // previous one. Six quests, for example, finish appearing after 1.25 seconds.
        for (int missionId = 0; missionId < Lanes.Content.Parser.Globals.GetInt("NUM_QUESTS"); missionId++) {
            GameObject mission = NGUITools.AddChild(grid.gameObject, mission_prefab);

            mission.GetComponent<ContainerMissionController>().initialize(missionId);
            ( mission).SetActive(false);
            StartCoroutine(showMission(mission, missionId * 0.25f));
        }
        grid.repositionNow = true;
    }

    /// <summary>
    /// Only the most recent request is remembered. The confirmation broadcast carries that id, and
    /// only the matching card acts on it.
    /// </summary>
    void skipMissionConfirmation(int missionID) {
        missionToSkip = missionID;
        popupSkipMission.SetActive(true);
    }
    public void ProceedSkip() {
        popupSkipMission.SetActive(false);
        Messenger<int>.Broadcast(MessengerEventsEnum.SKIP_MISSION_CONFIRMATED, missionToSkip);
    }

    IEnumerator showMission(GameObject mission, float delay) {
        yield return new WaitForSeconds(delay);
        mission.SetActive(true);
        mission.GetComponent<ContainerMissionController>().verifyMissionIsSeen();
        PlayTweens.ResetAndPlay(mission, 80);
    }
    /// <summary>
    /// Shows the "new mission" label only when loading starts. The end-of-load broadcast is
    /// ignored.
    /// </summary>
    void loadingNewMission(bool b) {
        if (!b) {
            return;
        }
        newMissionLabel.SetActive(true);
        PlayTweens.ResetAndPlay(newMissionLabel, 81);
    }
}
