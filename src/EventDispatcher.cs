using UnityEngine;

/// <summary>
/// Sends named game events; none has a listener, so an event is only logged.
/// </summary>
public class EventDispatcher : Singleton<EventDispatcher>
{
    public void InvokeEvent(string eventName, object data)
    {
        Debug.Log("Event " + eventName + ": " + data);
    }
}
