/// <summary>
/// A ship was chosen in the hangar (or re-sent so listeners refresh). Unless a sender turns them
/// off, setShipToUserData also makes it the user's current ship and forceReload makes listeners
/// rebuild even for the same ship.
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
		setShipToUserData = true;
		forceReload = true;
	}
}
