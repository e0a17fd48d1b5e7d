/// <summary>
/// A ship controller was created for a battle ship (sent under ShipBehaviourStart).
/// </summary>
public class ShipControllerStart : CustomEvent
{
	public ShipControllerStart()
	{
		type = EventManager.EventName.ShipBehaviourStart;
	}
}
