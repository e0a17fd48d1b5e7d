/// <summary>
/// The room inventory of the ship editor switched category; flipped tells whether the room buttons
/// show their stats side.
/// </summary>
public class RoomsInventoryCategory : CustomEvent
{
	public RoomData.ERoomCategory selectedCategory;
	public bool flipped;

	public RoomsInventoryCategory()
	{
		type = EventManager.EventName.RoomsInventoryCategory;
		selectedCategory = RoomData.ERoomCategory.ATTACK;
		flipped = false;
	}
}
