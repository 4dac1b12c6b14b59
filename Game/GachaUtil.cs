/*
 * Groups a list of gacha results by type, counting how many entries share each type.
 */
using ServiceMessages;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SingleGacha
{
    public string type;
    public int quantity;

    public SingleGacha(string type, int quantity)
    {
        this.type = type;
        this.quantity = quantity;
    }
}

public class GachaUtils : MonoBehaviour
{
    /// <summary>
    /// Counts entries, not their amounts. For example, types [box, gem, box] give (box, 2) and
    /// (gem, 1). Each distinct type rescans the whole list.
    /// </summary>
    public static List<SingleGacha> GetSingleGachas(List<Gacha> gachas)
    {
        List<SingleGacha> singleGacha = new List<SingleGacha>();
        
        List<string> types = gachas.Select(o => o.type).Distinct().ToList();
        foreach(var type in types)
        {
            int quantity = gachas.Count(o => o.type == type);
            SingleGacha sg = new SingleGacha(type, quantity);
            singleGacha.Add(sg);
        }
        
        return singleGacha;
    }
}
