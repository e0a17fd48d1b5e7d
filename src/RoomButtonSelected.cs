/// <summary>
/// A room button was selected in battle; room is the room it controls, null when the selection is
/// cleared.
/// </summary>
public class RoomButtonSelected : CustomEvent
{
	public RoomView room;

	public RoomButtonSelected()
	{
		type = EventManager.EventName.RoomButtonSelected;
		room = null;
	}
}
