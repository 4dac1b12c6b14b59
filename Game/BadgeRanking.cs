/*
 * Shows exactly one of five badge state objects at a time, with optional burn and sparkle effects
 * played on demand. Awake hides every state object and both effects once. Setting Type then
 * activates only the object that matches the new state. Because the Type setter runs that hide
 * step itself when needed, callers may set Type before Unity has called Awake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BadgeRanking : MonoBehaviour
{
    public enum TypeEnum
    {
        Shadow,
        Current,        
        Lost,
        Won,
        New,
    }

    public GameObject shadow;
    public GameObject current;
    public GameObject lost;
    public GameObject won;
    public GameObject earned;
    public GameObject burnFx;
    public UIPlayTween playTweenBurn;
    public GameObject sparkleFx;
    public UIPlayTween playTweenSparkle;
    

    TypeEnum type = TypeEnum.Shadow;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset. It fills each slot
    /// from a child named black, white, red, green or new, and keeps the current value when that
    /// child is missing.
    /// </summary>
    public void Reset()
    {
        Transform s = this.transform.FindChild("black");
        Transform c = this.transform.FindChild("white");
        Transform l = this.transform.FindChild("red");
        Transform w = this.transform.FindChild("green");
        Transform e = this.transform.FindChild("new");

        if(s)
        {
            shadow = s.gameObject;
        }

        if(c)
        {
            current = c.gameObject;
        }

        if(l)
        {
            lost = l.gameObject;
        }

        if( w)
        {
            won = w.gameObject;
        }

        if(e)
        {
            earned = e.gameObject;
        }
        
    }

    /// <summary>
    /// Yields the five slots in a fixed order and may yield unassigned ones, so callers filter with
    /// Where(o =&gt; o) before touching them.
    /// </summary>
    public IEnumerable<GameObject> All
    {
        get
        {
            yield return shadow;
            yield return current;
            yield return lost;
            yield return won;
            yield return earned;
        }
    }

    public TypeEnum Type
    {
        get
        {
            return type;
        }
        set
        {
            // The awoken guard makes the hide step run once, so a later Unity Awake cannot hide
            // the state chosen here.
            if(!awoken)
            {
                Awake();
            }

            type = value;
            GameObject target = null;
            switch (type)
            {
                case TypeEnum.Shadow:
                    target = shadow;
                    break;
                case TypeEnum.Current:
                    target = current;
                    break;
                case TypeEnum.Lost:
                    target = lost;
                    break;
                case TypeEnum.Won:
                    target = won;
                    break;
                case TypeEnum.New:
                    target = earned;
                    break;

            }
            // For example, Won activates only won and deactivates the other four. If the target
            // slot is unassigned, all of them end up hidden.
            foreach (GameObject o in All.Where(o => o))
            {
                o.SetActive(o == target);
            }
        }
    }

    bool awoken;
    void Awake()
    {
        if(!awoken)
        {
            if(burnFx)
            {
                burnFx.SetActive(false);
            }
            if(sparkleFx)
            {
                sparkleFx.SetActive(false);
            }
            foreach (GameObject o in All.Where(o => o))
            {
                o.SetActive(false);
            }
            awoken = true;
        }
    }

    /// <summary>
    /// Turns the effect on and plays its tween forward. Nothing here turns the effect back off.
    /// </summary>
    internal void Burn()
    {
        if(burnFx)
        {
            burnFx.SetActive(true);
        }
        if(playTweenBurn)
        {
            playTweenBurn.Play(true);
        }
    }

    internal void Sparkle()
    {
        if(sparkleFx)
        {
            sparkleFx.SetActive(true);
        }
        if(playTweenSparkle)
        {
            playTweenSparkle.Play(true);
        }
    }
}
