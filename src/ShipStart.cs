/// <summary>
/// A ship entered the battle; the HUD gives it a target marker.
/// </summary>
public class ShipStart : CustomEvent
{
	public ShipView ship;

	public ShipStart()
	{
		type = EventManager.EventName.ShipStart;
		ship = null;
	}
}
