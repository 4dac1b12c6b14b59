/*
 * Each frame, shows the target only while the centred object's name ends in a rank number of 3 or
 * less.
 */
using UnityEngine;
using System.Linq;

public class SeasonEndVisibility : MonoBehaviour {
	public UIScrollView scrollView;
	public GameObject target;

	void Update () {
        if (scrollView.centerOnChild.centeredObject)
        {
			int rank = 0;
			if (int.TryParse(scrollView.centerOnChild.centeredObject.name.Split(' ').LastOrDefault(), out rank))
			{
				target.SetActive(rank <= 3);
			}
        }
	}
}
