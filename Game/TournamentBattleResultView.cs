/*
 * Picks which result block to show after a tournament battle, based on whether the local team won
 * and whether the current battle grants a reward bundle. When it does, the view shows that
 * bundle's first box image and its gacha count.
 */
using Lanes;
using Model;
using UnityEngine;

public class TournamentBattleResultView : MonoBehaviour {
    public GameObject parentWinContinue;
    public GameObject parentWinReward;
    public GameObject parentLoseContinue;
    public GameObject parentLoseReward;
    public GameObject parentReward;
    public UISprite rewardImange;
    public UILabel rewardText;

    private void OnEnable() {
        var data = PanelTournamentManager.data;
        var currentBattle = Tournament.GetBattleToGoNow(data, PlayerProfile.Instance.data.pub.id);
        var won = GameManager.Instance.GameResult.winner == GameManager.Instance.GetPlayerTeam();
        // An empty or null bundle id means the battle gives no reward.
        var bundleId = !won ? Tournament.GetRewardBundleIdForLoser(currentBattle.index) : Tournament.GetRewardBundleIdForWinner(currentBattle.index);
        var hasReward = !string.IsNullOrEmpty(bundleId);
        // These four flags are mutually exclusive, so exactly one of the win/lose, continue/reward
        // parents is active.
        this.parentWinContinue.SetActive(won && !hasReward);
        this.parentWinReward.SetActive(won && hasReward);
        this.parentLoseContinue.SetActive(!won && !hasReward);
        this.parentLoseReward.SetActive(!won && hasReward);
        this.parentReward.SetActive(hasReward);

        if (hasReward) {
            var gachas = Content.Bundles[bundleId].gachas;
            var boxId = gachas[0].type;
            var img = Content.Boxes[boxId].image;
            this.rewardImange.spriteName = img;
            this.rewardText.text = gachas.Count.ToString();
        }
    }
}
