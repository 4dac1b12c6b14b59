/*
 * Drives the skull box UI from SkullBoxController. After the controller initializes, it reads the
 * current, maximum and pending skulls. When feature sequence 0 is broadcast, it shows the filling,
 * ready or countdown state that matches the status. In the filling state with pending skulls, the
 * controller commits them and FillBox counts up one skull per step. Reaching the maximum switches
 * the status to READY and waits for the server's readyToCollect before showing the collect button.
 * Every path ends by broadcasting END_FEATURE_SEQUENCE 0.
 */
using UnityEngine;
using System.Collections;

using InGame.Utils;

public class SkullBoxPrefab : MonoBehaviour {

    public UISprite bar_fill;
    public GameObject box;
    public CollectableItem collectable_item;
    public UILabel timer;
    public GameObject button_collect;
    public GameObject skull_counter;
    public ParticleBurst particles_skull;
    public UILabel n_skulls;
    public UILabel n_max_skulls;
    public GameObject particles_ready;
    public UILabel tooltip_label; // just to update text when box is ready

    /// <summary>
    /// Kept as floats so FillBars divides without integer truncation: 15 of 30 gives 0.5.
    /// </summary>
    private float current_skulls;
    private float max_skulls;
    bool bFinish;
    /// <summary>
    /// Local copy of the pending skulls, counted down by FillBox and used for the particle count.
    /// </summary>
    int skulls_earnt = 0;

    private bool initialized = false;

    private void OnEnable() {
        // Reset so that InitAnimation waits for a fresh PrepareBox after each enable.
        initialized = false;
        Messenger<int>.AddListener(MessengerEventsEnum.FEATURE_SEQUENCE, StartFeature);
        StartCoroutine(InitBox());
    }

    private void OnDisable() {
        Messenger<int>.RemoveListener(MessengerEventsEnum.FEATURE_SEQUENCE, StartFeature);
        // Stops fill, particle and wait loops while the object is disabled.
        StopAllCoroutines();
    }

    IEnumerator InitBox() {
        while(!Lanes.ClientSession.IsConnected || 
            PlayerProfile.Instance == null||
            PlayerProfile.Instance.data == null ||
            !Lanes.Content.Downloaded)
            yield return null;

        while(!SkullBoxController.Instance.Initialized)
            yield return null;

        Debug.Log("SkullBoxPrefab.InitBox");

        PrepareBox();
    }

    /// <summary>
    /// Reads the controller's values. If this runs before ShowBoxToFill calls UpdateSkullBox,
    /// current_skulls is still the count before the game, and FillBox counts up from it.
    /// </summary>
    private void PrepareBox() {
        current_skulls = SkullBoxController.Instance.GetCurrentSkulls();
        max_skulls = SkullBoxController.Instance.GetMaxSkulls();
        skulls_earnt = SkullBoxController.Instance.skulls_earnt;

        n_max_skulls.text = "/" + max_skulls.ToString();
        n_skulls.text = current_skulls.ToString();

        FillBars(current_skulls, max_skulls);

        initialized = true;
    }

    void Update() {
        if(SkullBoxController.Instance.Initialized) {
            // Runs each frame once the controller is initialized and shows the time left to
            // expiration.
            System.TimeSpan diff = SkullBoxController.Instance.GetTimer() - CurrentServerTime.Instance.now();

            if(diff >= System.TimeSpan.Zero) {
                string countdownTime = DateTimeTools.countDownDHMS(diff);
                timer.text = countdownTime;
            } else {
                // Once expiration has passed, asks the controller to check with the server and
                // rebuilds the display after 0.1 s.
                SkullBoxController.Instance.HasExpired();
                StartCoroutine(PrepareNextBox(0.1f));
            }
        }
    }

    /// <summary>
    /// Each step shows the current count, then adds one and takes one from the pending count. It
    /// repeats after 0.1 s until a step begins with nothing pending. Current 5, pending 2 and max
    /// 30 shows 5, 6 and 7. Current 28 and pending 3 shows 28 and 29, then stops at 30 because the
    /// maximum clears the pending count.
    /// </summary>
    IEnumerator FillBox(float delay) {
        yield return new WaitForSeconds(delay);
        bFinish = false;

        if(current_skulls >= max_skulls) {
            Debug.Log("SkullBoxPrefab.FillBox -> current_skulls >= max_skulls");
            skulls_earnt = 0;
			SkullBoxController.Instance.Status = SkullBoxController.SkullBoxStatus.READY;
                StartCoroutine(BoxIsReady());
        }

        bFinish = (skulls_earnt == 0);

        n_skulls.text = current_skulls.ToString();
        FillBars(current_skulls, max_skulls);

        current_skulls++;
		skulls_earnt --;
        PlayTweens.ResetAndPlay(box, 75);

        if(!bFinish) {
            StartCoroutine(FillBox(0.1f));
		}
		else {
            StartCoroutine(EndAnimation(0.5f));
		}
	}

    /// <summary>
    /// Enables the skull particles q times, 0.1 s apart.
    /// </summary>
    IEnumerator skullParticles(float delay, int q) {
        yield return new WaitForSeconds(delay);
        if(q > 0) {
            particles_skull.enabled = true;
            q--;
            StartCoroutine(skullParticles(0.1f, q));
        }
    }

    /// <summary>
    /// After 1 s, waits each frame until the controller's server reply sets readyToCollect.
    /// </summary>
    IEnumerator BoxIsReady() {
        yield return new WaitForSeconds(1f);
        Debug.Log("SkullBoxPrefab.BoxIsReady -> " + SkullBoxController.Instance.readyToCollect);
        while(!SkullBoxController.Instance.readyToCollect) {
            yield return null;
        }

        particles_ready.SetActive(true);
        ShowBoxIsReady();
    }

    private void ShowBoxToFill() {
        box.SetActive(true);
        skull_counter.SetActive(true);
        timer.gameObject.SetActive(false);
        button_collect.SetActive(false);
        particles_ready.SetActive(false);

        PlayTweens.ResetTweens(box, 74);
        PlayTweens.ResetTweens(box, 73);

        tooltip_label.text = LocUtils.Localize("TID_TOOLTIP_UNLOCK_SKULL_CHEST");

        // Pending skulls are committed to the controller before the fill animation starts after 1
        // s; with none pending, the sequence ends almost at once.
        if (SkullBoxController.Instance.skulls_earnt != 0)
        {
            Debug.Log("SkullBoxPrefab.ShowBoxToFill with skulls: " + SkullBoxController.Instance.skulls_earnt);
            bFinish = false;
            SkullBoxController.Instance.UpdateSkullBox();

            StartCoroutine(skullParticles(0, skulls_earnt));
            StartCoroutine(FillBox(1f));
        }else
        {
             StartCoroutine(EndAnimation(0.01f));
        }
    }

    private void ShowBoxIsReady() {
        box.SetActive(true);
        skull_counter.SetActive(false);
        button_collect.SetActive(true);

        PlayTweens.ResetTweens(box, 73);
        PlayTweens.ResetAndPlay(box, 74);

        tooltip_label.text = LocUtils.Localize("TID_READY");

        Debug.Log("SkullBoxPrefab.ShowBoxIsReady");
    }

    /// <summary>
    /// Hides the counter and collect button; FillBars(0, 1) empties the bar.
    /// </summary>
    private void ShowCountDown() {
        box.SetActive(true);
        skull_counter.SetActive(false);
        button_collect.SetActive(false);
        timer.gameObject.SetActive(true);
        particles_ready.SetActive(false);

        PlayTweens.ResetAndPlay(box, 73);
        PlayTweens.ResetTweens(box, 74);
        FillBars(0, 1);

        tooltip_label.text = LocUtils.Localize("TID_TOOLTIP_UNLOCK_SKULL_CHEST_LOCKED");
    }

    private void FillBars(float current_skulls, float max_skulls) {
        bar_fill.fillDirection = UIBasicSprite.FillDirection.Vertical;
        bar_fill.fillAmount = current_skulls / max_skulls;
	}

	/// <summary>
	/// Collects through the controller, plays the item flying to the altar, and rebuilds once its
	/// longest tween has finished.
	/// </summary>
	public void Collect() {
		SkullBoxController.Instance.CollectBox();
		
		collectable_item.init(GetWorldPosition.Objects.Altar, CollectableItem.Type.None);
		collectable_item.gameObject.SetActive(true);
		
		float delay = PlayTweens.getLongestDuration(collectable_item.gameObject);
		
		StartCoroutine(PrepareNextBox(delay));
	}

	/// <summary>
	/// Recomputes the status from the re-initialized copy, then reloads the values and shows the
	/// matching state.
	/// </summary>
	IEnumerator PrepareNextBox(float delay) {
		yield return new WaitForSeconds(delay);
		SkullBoxController.Instance.SetStatus();
        PrepareBox();
        SkullBoxLogic();
	}

	private void SkullBoxLogic() {
		switch(SkullBoxController.Instance.Status) {
		case SkullBoxController.SkullBoxStatus.EMPTY:
			ShowBoxToFill();
			break;
		case SkullBoxController.SkullBoxStatus.READY:
			ShowBoxIsReady();
			break;
		case SkullBoxController.SkullBoxStatus.WAIT:
			ShowCountDown();
			break;
		}
	}

    /// <summary>
    /// Only feature 0 belongs to the skull box.
    /// </summary>
    void StartFeature( int feature ) {
        if(feature != 0)
            return;

        StartCoroutine(InitAnimation());
    }

    /// <summary>
    /// Waits for PrepareBox. READY and WAIT end the sequence here; EMPTY ends it through FillBox or
    /// ShowBoxToFill.
    /// </summary>
    IEnumerator InitAnimation() {
        while(!initialized) {
            yield return null;
        }

        SkullBoxLogic();
        if(SkullBoxController.Instance.Status == SkullBoxController.SkullBoxStatus.READY || 
            SkullBoxController.Instance.Status == SkullBoxController.SkullBoxStatus.WAIT)
            StartCoroutine(EndAnimation(0.01f));
    }

    IEnumerator EndAnimation(float delay) {
        yield return new WaitForSeconds(delay);
        Messenger<int>.Broadcast(MessengerEventsEnum.END_FEATURE_SEQUENCE, 0);
    }
}
