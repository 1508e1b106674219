/*
 * Builds EventTrigger entries, pairing an event type with a listener so callers can add them to an
 * EventTrigger's trigger list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


public static class UIUtils
{
    static public EventTrigger.Entry CreateTrigger(EventTriggerType type, UnityAction<BaseEventData> callback)
    {
        EventTrigger.Entry eventTrigger = new EventTrigger.Entry();
        eventTrigger.eventID = type;
        eventTrigger.callback.AddListener(callback);

        return eventTrigger;
    }
}
