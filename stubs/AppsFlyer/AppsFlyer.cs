// Stand-in for AppsFlyer (AppsFlyer attribution SDK): keeps the customer user id and the events it is handed in a list; nothing is sent.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static string CustomerUserID { get; private set; }

    public static void setCustomerUserID(string id)
    {
        CustomerUserID = id;
    }

    /// <summary>The events tracked this run, in order: name and values.</summary>
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues));
    }

    /// <summary>A new run of the engine: no user id, nothing tracked.</summary>
    internal static void Reset()
    {
        CustomerUserID = null;
        Events.Clear();
    }
}
