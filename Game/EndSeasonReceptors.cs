/*
 * Animates season reward counters. gemsRewarded and boxesRewarded queue amounts, and startAnim
 * seeds the counters from the profile's current gems and gacha count, then plays tween groups 100
 * and 103. Each GEMS_COLLECTED or GATCHA_BOX_COLLECTED event adds the next queued amount and
 * replays group 104 or 101. The listeners are registered only while the object is enabled.
 */
using UnityEngine;
using ServiceMessages;
using System.Collections.Generic;
using Model;

public class EndSeasonReceptors : MonoBehaviour
{
    public GameObject receptor_box;
    public GameObject receptor_gems;

    public UILabel boxCounter;
    public UILabel gemsCounter;

    List<int> listGems = new List<int>();
    List<int> listBoxes = new List<int>();
    int gems = 0;
    int boxes = 0;
    /// <summary>
    /// Cursors into listGems and listBoxes. OnEnable resets them to zero but doesn't clear the
    /// lists, so after re-enabling the counting restarts from the first queued amount.
    /// </summary>
    int ngemsreceived = 0;
    int nboxesreceived = 0;

    void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
        Messenger.AddListener(MessengerEventsEnum.GEMS_COLLECTED, receivedGems);
        receptor_box.SetActive(false);
        receptor_gems.SetActive(false);
        nboxesreceived = 0;
        ngemsreceived = 0;
    }

    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
        Messenger.RemoveListener(MessengerEventsEnum.GEMS_COLLECTED, receivedGems);
    }

    public void gemsRewarded(int n)
    {
        listGems.Add(n);
    }

    public void boxesRewarded(int n)
    {
        listBoxes.Add(n);
    }

    public void startAnim()
    {
        receptor_box.SetActive(true);
        receptor_gems.SetActive(true);
        setupCounters();
        PlayTweens.ResetAndPlay(this.gameObject, 100);
        PlayTweens.ResetAndPlay(this.gameObject, 103);
    }

    /// <summary>
    /// Events beyond the queued amounts still replay the tween but leave the total unchanged. For
    /// example, a total of 100 with 50 and 20 queued reads 150, then 170, then stays at 170.
    /// </summary>
    private void receivedGems()
    {
        if (ngemsreceived < listGems.Count)
        {
            this.gems += listGems[ngemsreceived];
            ngemsreceived++;
            gemsCounter.text = this.gems.ToString();
        }
        PlayTweens.ResetAndPlay(this.gameObject, 104);
    }

    private void receivedBox()
    {
        if (nboxesreceived < listBoxes.Count)
        {
            this.boxes += listBoxes[nboxesreceived];
            nboxesreceived++;
            boxCounter.text = this.boxes.ToString();
            // The box label stays hidden while the total is zero.
            boxCounter.gameObject.SetActive(boxes == 0 ? false : true);
        }  
        PlayTweens.ResetAndPlay(this.gameObject, 101);
    }

    void setupCounters()
    {
        this.gems = PlayerProfile.Instance.data.gems;
        // A negative profile value shows as 0.
        if (this.gems < 0) this.gems = 0;
        gemsCounter.text = this.gems.ToString();

        this.boxes = PlayerProfile.Instance.data.gachas.Count;
        if (this.boxes <= 0) this.boxes = 0;
        boxCounter.text = this.boxes.ToString();
        boxCounter.gameObject.SetActive(boxes == 0 ? false : true);
    } 
}
