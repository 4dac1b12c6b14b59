/*
 * Once content is downloaded, decides at random whether this session tracks UI clicks. If it does,
 * it reports each clicked object's path and normalized screen position to the tracking client.
 */
using System.Collections;
using InGame.Utils;
using UnityEngine;

public class TutorialClickTracking : MonoBehaviour
{
    bool mustTrack = false;
    bool onlyTutorial;

    private IEnumerator Start()
    {
        while (!Lanes.Content.Downloaded)
        {
            yield return new WaitForEndOfFrame();
        }
        // Clicks are tracked when a random value exceeds the setting, so a setting of 0.8 tracks
        // about one session in five.
        mustTrack = Random.value > Lanes.Content.Globals.GetFloat("TUTORIAL_CLICK_TRACKING");
        onlyTutorial = Lanes.Content.Globals.GetInt("CLICK_TRACK_ONLY_TUTORIAL") > 0;
        if (mustTrack)
        {
            UICamera.onClick += OnClick;
        }
        enabled = mustTrack;
    }

    void OnDestroy()
    {
        if (mustTrack)
        {
            UICamera.onClick -= OnClick;
        }
    }

    void OnClick(GameObject go)
    {
        try {
            if (onlyTutorial && !Tutorial.Running)
            {
                return;
            }
            string path     = UnityUtils.GameObjectPath(go.transform, ".");
            float  screenX = UICamera.lastEventPosition.x / Screen.width;
            // Y is flipped so the top edge is 0: a y of 200 on an 800-pixel screen gives 0.75.
            float  screenY= (1f - UICamera.lastEventPosition.y / Screen.height);
            TrackingClient.trackUIClick(path, screenX, screenY);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Oops, something wrong tracking click: " + e);
        }
    }
}
