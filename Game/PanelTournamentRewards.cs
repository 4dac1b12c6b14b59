/*
 * Fills the tournament reward panel from downloaded content bundles. Each placement tier (top 0,
 * 1, 2 and default) shows its gacha count and the image of its first gacha's box. Where present,
 * the two amount labels show a material range summed over all non-null slots of the top-0 box and
 * the default box.
 */
using InGame.Utils;
using Lanes;
using System;
using System.Linq;
using UnityEngine;

public class PanelTournamentRewards : MonoBehaviour
{
    public UISprite resultsRewardImageTop0;
    public UISprite resultsRewardImageTop1;
    public UISprite resultsRewardImageTop2;
    public UISprite resultsRewardImageBelow;
    public UILabel resultsRewardTextTop0;
    public UILabel resultsRewardTextTop1;
    public UILabel resultsRewardTextTop2;
    public UILabel resultsRewardTextBelow;

    public UILabel  box1Amount;
    public UILabel  box2Amount;

    private void OnEnable()
    {
        var boxes = Lanes.Content.Parser;
        var rewardTop0 = boxes.bundles["tournamentRewardTop0"];
        var rewardTop1 = boxes.bundles["tournamentRewardTop1"];
        var rewardTop2 = boxes.bundles["tournamentRewardTop2"];
        var rewardDef = boxes.bundles["tournamentRewardDefault"];

        // The label shows how many gachas the bundle holds, not a material total.
        var countTop0 = rewardTop0.gachas.Count;
        var countTop1 = rewardTop1.gachas.Count;
        var countTop2 = rewardTop2.gachas.Count;
        var countD = rewardDef.gachas.Count;

        this.resultsRewardTextTop0.text = countTop0.ToString();
        this.resultsRewardTextTop1.text = countTop1.ToString();
        this.resultsRewardTextTop2.text = countTop2.ToString();
        this.resultsRewardTextBelow.text = countD.ToString();

        string img;
        string img1;
        string img2;
        string img3;

        // Each bundle must hold at least one gacha, because only gachas[0] is read to pick the box
        // image.
        img = boxes.boxes[rewardTop0.gachas[0].type].image;
        img1 = boxes.boxes[rewardTop1.gachas[0].type].image;
        img2 = boxes.boxes[rewardTop2.gachas[0].type].image;
        img3 = boxes.boxes[rewardDef.gachas[0].type].image;

        this.resultsRewardImageTop0.spriteName = img;
        this.resultsRewardImageTop1.spriteName = img1;
        this.resultsRewardImageTop2.spriteName = img2;
        this.resultsRewardImageBelow.spriteName = img3;

        if (box1Amount)
        {
            var box1 = boxes.boxes[rewardTop0.gachas[0].type];
            // The lambda adds the materials and materials_r of two slots, starting from a zero
            // slot. For example, slots (10, r 2) and (20, r 5) give materials 30 and materials_r
            // 7.
            var slot1 = box1.slots.Where(s => s != null).Reduce(
                (a, b) => new Box.Slot
                {
                    materials = a.materials + b.materials,
                    materials_p = 1.0f,
                    materials_r = a.materials_r + b.materials_r,
                }, new Box.Slot { materials = 0, materials_r = 0 });

            // Continuing the example, the label reads "23-37", the summed materials minus and plus
            // the summed range.
            box1Amount.text = String.Format("{0}-{1}", slot1.materials - slot1.materials_r, slot1.materials + slot1.materials_r);
        }

        if (box2Amount)
        {
            // Uses the default bundle's box, which is the reward for places below the top three.
            var box2 = boxes.boxes[rewardDef.gachas[0].type];
            var slot2 = box2.slots.Where(s => s != null).Reduce(
                (a, b) => new Box.Slot
                {
                    materials = a.materials + b.materials,
                    materials_p = 1.0f,
                    materials_r = a.materials_r + b.materials_r,
                }, new Box.Slot { materials = 0, materials_r = 0 });

            box2Amount.text = String.Format("{0}-{1}", slot2.materials - slot2.materials_r, slot2.materials + slot2.materials_r);
        }
    }
}
