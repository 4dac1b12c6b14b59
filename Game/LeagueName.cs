/*
 * Each frame, takes the last space-separated word of the centred object's name. When that word is
 * a number, it shows the name of that rank.
 */
using UnityEngine;
using System.Linq;
using Lanes;
using Model;

public class LeagueName : MonoBehaviour {
	public UILabel label;
	public UIScrollView scrollView;

	// Update is called once per frame
	void Update () {
        if (scrollView.centerOnChild.centeredObject)
        {
			int rank = 0;
			if (int.TryParse(scrollView.centerOnChild.centeredObject.name.Split(' ').LastOrDefault(), out rank))
			{
				label.text = Model.Rank.GetName(rank);
			}
        }
	}
}
