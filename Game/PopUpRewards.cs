/*
 * Fills a grid with one animated card per reward in a gacha answer. Hero unlocks come first, then
 * the packed token and material totals, then a single gem total. The grid is cleared first, and
 * each card's TweenScale delay grows by 0.3 s, so the cards appear one after another. The grid is
 * repositioned and the scroll view reset only after all cards exist.
 */
using ServiceMessages;
using UnityEngine;
using InGame.Utils;
using Lanes;
using Model;
using Token = ServiceMessages.Token;

public class PopUpRewards : MonoBehaviour
{

    public GameObject reward_gems_prefab;
    public GameObject reward_unit_unlocked_prefab;
    public GameObject reward_tokens_prefab;
    public GameObject reward_materials_prefab;
    public UIGrid grid_rewards;
    public UIScrollView scrollView;

    GachaAnswer ListOfRewards;
    
    public void SetReward(GachaAnswer reward, PlayerProfile profile)
    {
        // Replaces any previous cards, because FillGrid destroys the grid's children before adding
        // new ones.
        ListOfRewards = reward;
        FillGrid();
    }

    private void FillGrid()
    {
        if (ListOfRewards == null)
        {
            Debug.Log("Error: Bundle is null");
            return;
        }

        if (scrollView)
        {
            scrollView.ResetPosition(false);
        }

        float delayBase = 0.3f;
        // Delays start at slot 5, so the first card waits 1.5 s, the second 1.8 s, and so on.
        int count = 5;
                
        NGUITools.DestroyChildren(grid_rewards.transform);

        foreach (Bundle bundle in ListOfRewards.rewards)
        {
            // Hero unlocks are not merged: each entry in each bundle gets its own card, repeats
            // included.
            foreach(string unit in bundle.heroUnlocks)
            {                
                GameObject gameObject = NGUITools.AddChild(grid_rewards.gameObject, reward_unit_unlocked_prefab);
                gameObject.transform.FindChild("name_label").gameObject.GetComponent<UILabel>().text = LocUtils.Localize(Content.UnitsData[unit].name);
                var avatar = gameObject.transform.FindChild("avatar").gameObject;
                var myUnit = Model.Unit.FindUnit(unit, PlayerProfile.Instance.data, false);
                avatar.GetComponent<UI2DSprite>().sprite2D = myUnit.GetAvatarS(Lanes.Avatar.Button);

                gameObject.GetComponent<TweenScale>().delay = delayBase * count;
                count++;
            }            
        }

        // Tokens and materials come from Bundle.Pack over all bundles, and entries with a quantity
        // of zero get no card.
        var result = Bundle.Pack(ListOfRewards.rewards);

        foreach (Token currency in result.tokens)
        {
            if (currency.quantity == 0)
                continue;

            GameObject gameObject = NGUITools.AddChild(grid_rewards.gameObject, reward_tokens_prefab);
            gameObject.transform.FindChild("tokens_label").gameObject.GetComponent<UILabel>().text = LocUtils.Localize(Content.Tokens[currency.id].name);
            gameObject.transform.FindChild("tokens_value").gameObject.GetComponent<UILabel>().text = "+" + currency.quantity;

            GameObject icon = gameObject.transform.FindChild("token/token_icon").gameObject;
            icon.GetComponent<UISprite>().spriteName = currency.id + "_token2d";

            gameObject.GetComponent<TweenScale>().delay = delayBase * count;

            count++;
        }


        foreach (ServiceMessages.Material material in result.materials)
        {
            if (material.quantity == 0)
                continue;

            GameObject gameObject = NGUITools.AddChild(grid_rewards.gameObject, reward_materials_prefab);
            gameObject.transform.FindChild("Materials_value").gameObject.GetComponent<UILabel>().text = "+" + material.quantity;
            gameObject.transform.FindChild("Materials_label").gameObject.GetComponent<UILabel>().text = LocUtils.Localize(material.tid_name);
            
            UISprite sprite = gameObject.transform.FindChild("icon").GetComponent<UISprite>();
            sprite.spriteName = Content.Materials[material.id].icon;

            gameObject.GetComponent<TweenScale>().delay = delayBase * count;

            count++;
        }

        
        int sumGem = 0;
        // Gems are added up straight from the bundles, for example 50, 0 and 20 give "+70"; a sum
        // of zero gets no card.
        foreach (Bundle bundle in ListOfRewards.rewards)
        {
            if (bundle.gems != 0)
                sumGem += bundle.gems;
        }

        if (sumGem != 0)
        {
            GameObject gameObject = NGUITools.AddChild(grid_rewards.gameObject, reward_gems_prefab);
            gameObject.transform.FindChild("gems_value").gameObject.GetComponent<UILabel>().text = "+" + sumGem.ToString();

            gameObject.GetComponent<TweenScale>().delay = delayBase * count;

            count++;
        }

        // Repositioned after every card is added, so the layout covers them all.
        grid_rewards.Reposition();

        if (scrollView)
        {
            // Reset again because the content bounds changed after the cards were added.
            scrollView.ResetPosition(false);
        }
    }
}
