/*
 * Animates rewards flowing into gem and box counters. A caller queues amounts with gemsRewarded
 * and boxesRewarded, then startAnim does three things: it shows the receptors that have something
 * queued, sets each counter to the profile total minus everything queued, and plays the opening
 * tweens. Each GEMS_COLLECTED or GATCHA_BOX_COLLECTED event adds the next queued amount in order.
 * OnEnable resets the read positions and OnDisable clears the queues.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReceptorRewardController : MonoBehaviour {

	public GameObject receptor_box;
	public GameObject receptor_gems;
	public UILabel boxCounter;
	public UILabel gemsCounter;
	int gems;
	int boxes;
	/// <summary>
	/// Queued amounts, read in order by receivedGems and receivedBox through ngemsreceived and
	/// nboxesreceived.
	/// </summary>
	List<int> listGems = new List<int>();
	List<int> listBoxes = new List<int>();

	int ngemsreceived = 0;
	int nboxesreceived = 0;

	void OnEnable() {
		Messenger.AddListener(MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
		Messenger.AddListener(MessengerEventsEnum.GEMS_COLLECTED, receivedGems);
		receptor_box.SetActive(false);
		receptor_gems.SetActive(false);
		nboxesreceived = 0;
		ngemsreceived = 0;
	}

	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
		Messenger.RemoveListener(MessengerEventsEnum.GEMS_COLLECTED, receivedGems);
		listGems.Clear();
		listBoxes.Clear();
	}

	public void gemsRewarded(int n) {
		listGems.Add(n);
	}

	public void boxesRewarded(int n) {
		listBoxes.Add(n);
	}

	public void startAnim() {
		receptor_box.SetActive(listBoxes.Count != 0);
		receptor_gems.SetActive(listGems.Count != 0);
		setupCounters();
		PlayTweens.ResetAndPlay(base.gameObject, 100);
		PlayTweens.ResetAndPlay(base.gameObject, 103);
	}

	public void finishAnim() {
		PlayTweens.ResetAndPlay(base.gameObject, 102);
		PlayTweens.ResetAndPlay(base.gameObject, 105);
	}

	void receivedGems() {
		gems+= listGems[ngemsreceived];
		ngemsreceived++;
		gemsCounter.text = gems.ToString();
		PlayTweens.ResetAndPlay(base.gameObject, 104);
	}

	void receivedBox() {
		boxes+= listBoxes[nboxesreceived];
		nboxesreceived++;
		boxCounter.text = boxes.ToString();
		// The box counter stays hidden while it reads zero.
		boxCounter.gameObject.SetActive(boxes != 0);
		PlayTweens.ResetAndPlay(base.gameObject, 101);
	}

	void setupCounters() {
		int val = 0;
		for(int i = 0; i < listGems.Count; i++)
		{
			val += listGems[i];
		}

		// Starts from the total before the queued rewards: 500 gems in the profile with 50 and 30
		// queued starts at 420 and reaches 470, then 500 as the events arrive; a negative start is
		// clamped to 0.
		gems = PlayerProfile.Instance.data.gems - val;
		if(gems < 0) {
			gems = 0;
		}
		gemsCounter.text = gems.ToString();


		val = 0;
		for(int i = 0; i < listBoxes.Count; i++)
		{
			val += listBoxes[i];
		}

		// Boxes are counted as entries in the profile's gacha list.
		boxes = PlayerProfile.Instance.data.gachas.Count - val;


		if (boxes <= 0) {
			boxes = 0;
		}

		boxCounter.text = boxes.ToString();
		boxCounter.gameObject.SetActive(boxes != 0);
	}

	public void closeThis() {
		this.gameObject.SetActive(false);	
	}
}
