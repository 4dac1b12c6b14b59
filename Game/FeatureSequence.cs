/*
 * Waits until the session is connected, the profile and content are loaded, and the rank, skull
 * box and slot boxes controllers are initialized. Then it broadcasts a feature index through
 * FEATURE_SEQUENCE, starting at 0, or at 1 while the tutorial runs. Each END_FEATURE_SEQUENCE
 * message carrying index n makes it broadcast n + 1, so listeners advance the sequence by
 * reporting the index they finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FeatureSequence : MonoBehaviour
{
    public enum Feature
    {
        SKULL_BOX,
        SLOT_BOXES,
        RANK_ELO,
        NEWS_FEEDS
    };

    int current_feature;

    void OnEnable()
    {
        Messenger<int>.AddListener(MessengerEventsEnum.END_FEATURE_SEQUENCE, PlayNextFeature);
        current_feature = 0;
        StartCoroutine(StartSequence());
    }

    void OnDisable()
    {
        Messenger<int>.RemoveListener(MessengerEventsEnum.END_FEATURE_SEQUENCE, PlayNextFeature);
        // This also stops a StartSequence that is still waiting, so disabling before the checks
        // pass broadcasts nothing.
        StopAllCoroutines();
    }

    private IEnumerator StartSequence()
    {
        while (!Lanes.ClientSession.IsConnected || PlayerProfile.Instance.data == null || PlayerProfile.Instance.data.pub == null || !Lanes.Content.Downloaded)
            yield return null;

        while (!RankController.Instance.Initialized || !SkullBoxController.Instance.Initialized || !SlotBoxesController.Instance.Initialized)
            yield return null;
        
        yield return new WaitForSeconds(0.5f);
        PlayFeature(Tutorial.Running ? 1 : 0);
    }
    void PlayFeature(int feature)
    {
        Messenger<int>.Broadcast(MessengerEventsEnum.FEATURE_SEQUENCE, feature);
    }

    void PlayNextFeature(int next)
    {
        current_feature = next + 1;
        PlayFeature(current_feature);
    }
}
