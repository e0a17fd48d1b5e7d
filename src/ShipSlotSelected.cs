/// <summary>
/// A ship was chosen in the hangar (or re-sent so listeners refresh); setShipToUserData also makes it
/// the user's current ship, forceReload makes listeners rebuild even for the same ship.
/// </summary>
public class ShipSlotSelected : CustomEvent
{
	public ShipData ship;
	public bool setShipToUserData;
	public bool forceReload;

	public ShipSlotSelected()
	{
		type = EventManager.EventName.ShipSlotSelected;
		ship = null;
		setShipToUserData = false;
		forceReload = false;
	}
}
