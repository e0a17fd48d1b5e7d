using UnityEngine;

/// <summary>
/// The player's saved battle command changed: the selected room and the target it waits to fire
/// at, both possibly null.
/// </summary>
public class BattleSavedCommand : CustomEvent
{
	public RoomView savedRoom;
	public GameObject savedTarget;
	public RoomModel.ETargetType savedTargetType;

	public BattleSavedCommand()
	{
		type = EventManager.EventName.BattleSavedCommand;
		savedRoom = null;
		savedTarget = null;
		savedTargetType = RoomModel.ETargetType.UNDEFINED;
	}
}
