/*
 * Adds the prefab as an NGUI child of this object when the chosen Messenger event fires, and
 * listens only while enabled. With once set, the done flag limits it to a single instance, and the
 * flag keeps its value across disable and enable.
 */
using UnityEngine;
using Lanes;

public class InstantiateOnEvent : MonoBehaviour
{
    public GameObject prefab;
    [EnumByString]
    public MessengerEventsEnum eventName;
    bool done;
    public bool setParentLayer = true;
    public bool once = true;
    
    void OnEnable() {
        Messenger.AddListener(eventName, Action);
    }

    void OnDisable() {
        Messenger.RemoveListener(eventName, Action);   
    }

    void Action() {
        if (once == false || done == false) {
            var instance = NGUITools.AddChild(gameObject, prefab);
            if (setParentLayer == false) {
                instance.layer = prefab.layer;
            }
            done = true;
        }
    }
}
