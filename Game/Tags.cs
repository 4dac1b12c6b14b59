/*
 * Holds string tags on a GameObject and reports whether any given value matches any tag, either
 * ignoring case or respecting it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Tags : MonoBehaviour
{
    public List<string> tags = new List<string>();
    
    internal bool CheckCaseInsensitive(params string[] values)
    {
        return values.Select(a=>a.ToLowerInvariant()).ToArray().Join(
            tags.Select(a=>a.ToLowerInvariant()).ToArray(), a=>a, b=>b, (a,b)=>a).Any();
    }
    
    internal bool Check(params string[] values)
    {
        // Uses default string equality, so case matters; passing no values gives false.
        return values.Join(tags, a=>a, b=>b, (a,b)=>a).Any();
    }
}
