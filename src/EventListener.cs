/// <summary>
/// Anything that EventManager can call back for the event types it registered for.
/// </summary>
public interface EventListener
{
	void OnCustomEvent(EventManager.EventName eventName, CustomEvent customEvent);
}
