/*
 * Briefly shows the previous price with an effect and tween group 14, then restores the current
 * text once the longest tween in that group has finished.
 */
using System.Collections;
using UnityEngine;

public class ShopPriceChanged : MonoBehaviour
{
    public GameObject fx;

    public UILabel amount;

    string current;

    public void Change(string old)
    {
        current = amount.text;
        amount.text = old;
        fx.SetActive(true);
        PlayTweens.ResetAndPlay(gameObject, 14);
        var delay = PlayTweens.getLongestDuration(gameObject, 14);
        StartCoroutine(SetCorrectPrice(delay));
    }

    IEnumerator SetCorrectPrice(float delay)
    {
        yield return new WaitForSeconds(delay);
        SetCurrentPrice();
    }

    public void SetCurrentPrice()
    {
        amount.text = current;
    }

    public void HasEnoughCoin(bool b)
    {
        // When b is false, an NGUI color tag is prefixed to the existing text; when true, the text
        // is left as it is.
        amount.text = !b ? "[D51D1DFF]" + amount.text : amount.text;
    }
}
