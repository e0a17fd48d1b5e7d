/// <summary>
/// The 3D model of the current ship has been loaded in the hangar; sv is its view.
/// </summary>
public class ShipSlotLoaded : CustomEvent
{
	public ShipView sv;

	public ShipSlotLoaded()
	{
		type = EventManager.EventName.ShipSlotLoaded;
		sv = null;
	}
}
