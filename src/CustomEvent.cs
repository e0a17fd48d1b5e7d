/// <summary>
/// Base of every event that EventManager dispatches; a subclass sets its type in its constructor.
/// </summary>
public class CustomEvent
{
	public EventManager.EventName type;
}
