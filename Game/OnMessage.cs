/*
 * Base component that subscribes to one Messenger event and calls the subclass's Trigger whenever
 * the payload passes a filter. Awake adds the listener whose payload type matches eventType, and
 * OnDestroy removes that same listener. The filter text is compared against the payload according
 * to filterType, and any filter type that does not apply to the payload lets it through.
 */
using System;
using UnityEngine;

public abstract class OnMessage : MonoBehaviour
{
    [Lanes.EnumByString]
    public MessengerEventsEnum message;
    public EventActionType eventType;
    bool isInitialized;

    public string filter;
    public FilterType filterType;

    public enum FilterType
    {
        None,
        StringStartsWith,
        StringDoesNotStartWith,
        Equals,
        NotEquals,
        GT,
        GE,
        LT,
        LE,
        IsTrue,
        IsFalse
    }

    protected void Awake()
    {
        // A message value of 0 counts as unset. The component then logs an error and subscribes to
        // nothing, and isInitialized stays false so OnDestroy removes nothing.
        if ((int)message != 0)
        {
            isInitialized = true;
            switch (eventType)
            {
                case EventActionType.VOID:
                    Messenger.AddListener (message, CallbackVoid);
                    break;
                case EventActionType.STRING:
                    Messenger<string>.AddListener (message, CallbackStr);
                    break;
                case EventActionType.INT:
                    Messenger<int>.AddListener (message, CallbackInt);
                    break;
                case EventActionType.BOOL:
                    Messenger<bool>.AddListener (message, CallbackBool);
                    break;
            }
        }
        else
        {
            Debug.LogError("Missing message type on object name: " + name);
        }
    }

    void OnDestroy()
    {
        if (isInitialized)
        {
            // eventType must not change after Awake, because this switch uses it to choose which
            // listener to remove.
            switch (eventType)
            {
                case EventActionType.VOID:
                    Messenger.RemoveListener (message, CallbackVoid);
                    break;
                case EventActionType.STRING:
                    Messenger<string>.RemoveListener (message, CallbackStr);
                    break;
                case EventActionType.INT:
                    Messenger<int>.RemoveListener (message, CallbackInt);
                    break;
                case EventActionType.BOOL:
                    Messenger<bool>.RemoveListener (message, CallbackBool);
                    break;
            }
        }
    }

    void CallbackBool(bool b)
    {
        if (FilterBool(b))
        {
            Trigger ();
        }
    }
    
    void CallbackInt(int i)
    {
        if (FilterInt(i))
        {
            Trigger();
        }
    }

    void CallbackStr(string s)
    {
        if(FilterString(s))
        {
            Trigger();
        }
    }

    /// <summary>
    /// Only the four string filter types test the payload. Every other filterType, including None,
    /// passes every string.
    /// </summary>
    bool FilterString(string s)
    {
        switch (filterType) {
            case FilterType.Equals:
                return s == filter;
            case FilterType.NotEquals:
                return s != filter;
            case FilterType.StringStartsWith:
                return s.StartsWith (filter);
            case FilterType.StringDoesNotStartWith:
                return !s.StartsWith (filter);
        }
        return true;
    }

    /// <summary>
    /// The filter text is parsed on each call. If it is not an integer, every value passes. For
    /// example, filter "3" with GE passes 5 and rejects 2.
    /// </summary>
    bool FilterInt(int s)
    {
        int value;

        if (int.TryParse (filter, out value))
        {
            switch (filterType)
            {
                case FilterType.Equals:
                    return s == value;
                case FilterType.NotEquals:
                    return s != value;
                case FilterType.GE:
                    return s >= value;
                case FilterType.GT:
                    return s > value;
                case FilterType.LE:
                    return s <= value;
                case FilterType.LT:
                    return s < value;
            }   
        }

        return true;
    }

    /// <summary>
    /// IsTrue and IsFalse ignore the filter text, and the ordering types always pass.
    /// </summary>
    bool FilterBool(bool b)
    {
        switch (filterType)
        {
            case FilterType.IsTrue:
                return b;
            case FilterType.IsFalse:
                return !b;
            case FilterType.LE:
                break;
            case FilterType.LT:
                break;
            case FilterType.GE:
                break;
            case FilterType.GT:
                break;
            case FilterType.Equals:
            case FilterType.NotEquals:
                // special cases
                bool value;
                // A filter that parses as an integer means true when nonzero. Otherwise only the
                // text "true", in any case, means true.
                int valueAsInt;
                if (int.TryParse(filter, out valueAsInt))
                {
                    value = valueAsInt != 0;
                } else
                {
                    value = filter.ToLowerInvariant() == "true";
                }

                // The XOR is true when the payload and filter differ. With filter "1", Equals and
                // b true, the XOR is false and negates to true. NotEquals keeps it false.
                bool result = value ^ b;
                if (filterType != FilterType.NotEquals)
                { 
                    result = !result;
                }
                return result;

            default:
                break;
        }
        return true;
    }

    /// <summary>
    /// Void events carry no payload, so no filter applies.
    /// </summary>
    void CallbackVoid()
    {
        Trigger();
    }

    protected abstract void Trigger();
}
