/*
 * Opens the league view scrolled to the current hero's rank. A click starts a coroutine that looks
 * for the LeagueController under the UIRoot-tagged object and retries once after two end-of-frame
 * waits. It stops quietly if the controller is still missing, and otherwise waits one second
 * before scrolling.
 */
using System.Collections;
using UnityEngine;

namespace Lanes.ProfileHero
{
    internal class ScrollToRankOnClick : MonoBehaviour
    {
        public void OnClick()
        {
            StartCoroutine(ScrollToRank());
        }

        private IEnumerator ScrollToRank()
        {
            var controller = GameObject.FindGameObjectWithTag ("UIRoot").GetComponentInChildren<LeagueController>();

            // Controller is null on first load. Needs to wait an extra few frames.
            if (!controller)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                controller = GameObject.FindGameObjectWithTag("UIRoot").GetComponentInChildren<LeagueController>();
            }

            if (controller == null)
                yield break;

            yield return new WaitForSeconds(1.0f);

            controller.ScrollTo (Content.UnitsData [CurrentHero.id].rank);
        }

    }
}
