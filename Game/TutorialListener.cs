/*
 * Waits for one Messenger event named in a tutorial step's parameters, then jumps the tutorial to
 * the step's goto id. StartListening picks the plain or the parameterized Messenger from the
 * event's numeric value. The handler checks any extra parameters against the event's own; on a
 * match it stores the event parameters on the tutorial, jumps, and unsubscribes.
 */
using Common;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialListener
{
    MessengerEventsEnum eventType;
    string gotoId;    
    List<string> parameters;

    public MessengerEventsEnum EventType
    {
        get {
            return eventType;
        }
    }
    
    public void StartListening(List<string> parameters)
    {
        // Copied, so the later matching in OnParameterizedEvent still works if the caller changes
        // its list.
        this.parameters = new List<string>(parameters);
        string eventName  = Parameter.ParseString(parameters, Input.Event, string.Empty);
        eventType = (MessengerEventsEnum)Enum.Parse(typeof(MessengerEventsEnum), eventName);
        gotoId    = Parameter.ParseString(parameters, Input.GoTo, string.Empty);
        // Values below 10000 are parameterless events; the same split decides which removal
        // StopListening uses.
        if ((int)eventType < 10000) {
            Messenger.AddListener(eventType, OnSimpleEvent);
        }
        else {
            Messenger<Parameters>.AddListener(eventType, OnParameterizedEvent);
        }
    }

    public void StopListening()
    {
        try {
            if ((int)eventType < 10000)
            {
                Messenger.RemoveListener(eventType, OnSimpleEvent);
            }
            else {
                Messenger<Parameters>.RemoveListener(eventType, OnParameterizedEvent);
            }
        }
        catch (Exception e) {
            Debug.LogWarning("Stop Listening didn't end up well: " + e);
        }
    }

    void OnParameterizedEvent(Parameters eventParams)
    {
        // Every parameter other than event and goto must equal the event's value of the same name;
        // otherwise the event is ignored and listening goes on.
        if (parameters.Count > 1) {
            var names = Parameter.GetNames(parameters);
            foreach (var name in names)
            {
                if (name == Input.Event || name == Input.GoTo)
                {
                    continue;
                }
                var expectedParamValue = Parameter.ParseString(parameters, name, string.Empty);
                if (eventParams.ParseString(name, string.Empty) != expectedParamValue)
                {
                    return;
                }
            }
        }
        Tutorial.Instance.LastEventParams = eventParams;
        OnSimpleEvent();
    }

    void OnSimpleEvent()
    {
        Tutorial.Instance.GoTo(gotoId, true);
        this.StopListening();
    }

    /**
     * Class to have all the contexts variables that you can use in the script
     */
    private class Input
    {
        public const string Event = "event";
        public const string GoTo = "goto";
    }
}
