// Stand-in for AppsFlyer (AppsFlyer attribution SDK): keeps the customer user id; events are dropped, nothing is sent.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static string CustomerUserID { get; private set; }

    public static void setCustomerUserID(string id)
    {
        CustomerUserID = id;
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }
}
