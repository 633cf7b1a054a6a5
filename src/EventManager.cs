/// <summary>
/// Named game events. Nothing in this program listens to one, so a triggered event has no effect.
/// </summary>
public static class EventManager
{
    public static void TriggerEvent(string eventName)
    {
    }
}
