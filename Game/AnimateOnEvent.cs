/*
 * Sets an animator trigger each time a messenger event fires, listening only while the component
 * is enabled. Awake checks once that the controller has a trigger with this name; without one,
 * every event is ignored.
 */
using UnityEngine;
using System.Linq;

public class AnimateOnEvent : MonoBehaviour
{
    public Animator animator;
    [Lanes.EnumByString]
    public MessengerEventsEnum eventName;
    public string trigger;
    bool has;

    void Awake()
    {
        if (!animator)
        {
            animator = GetComponent<Animator>();
        }
        if (animator)
        {
            // Names are compared exactly, and only Trigger-type parameters count.
            has = animator.parameters.Any(p => p.type == AnimatorControllerParameterType.Trigger && p.name == trigger);
        }
    }

    void OnEnable()
    {
        Messenger.AddListener(eventName, Action);
    }
    void OnDisable()
    {
        Messenger.RemoveListener(eventName, Action);
    }
    void Action()
    {
        if (has)
        {
            animator.SetTrigger(trigger);
        }
    }
}
