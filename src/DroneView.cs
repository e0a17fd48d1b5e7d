using UnityEngine;

/// <summary>
/// A drone flying next to its ship in battle. It shows the shots the authority reports for it
/// (and the kamikaze blast of the special room) and follows the room a repair drone works on.
/// </summary>
public class DroneView : MonoBehaviour
{
	public DroneModel model;
	[HideInInspector]
	public ShipView ship;
	public float followSpeed = 2.0f;
	public Vector3 offset = new Vector3(0, 1.0f, 0);

	void Update()
	{
		if (model == null || ship == null || model.assignedRoom < 0)
		{
			return;
		}
		SlotView slot = ship.GetSlotFromRoomId(model.assignedRoom);
		if (slot != null)
		{
			Vector3 goal = slot.transform.position + offset;
			transform.position = Vector3.Lerp(transform.position, goal, Mathf.Clamp01(Time.deltaTime * followSpeed));
		}
	}

	/// <summary>
	/// A reported action of this drone: a shot (WEAPON_INIT or WEAPON_SHOOT) or its kamikaze blast
	/// (SPECIAL_BOMB). The changes are applied to the scene's models.
	/// </summary>
	public void DelayedAction(GameMessage.Delayed.DelayedOrigin origin, DeltaState deltaState, GameObject target)
	{
		if (model == null)
		{
			return;
		}
		if (origin == GameMessage.Delayed.DelayedOrigin.SPECIAL_BOMB)
		{
			if (deltaState != null)
			{
				ShipController.ApplyDelta(deltaState);
			}
			return;
		}
		RoomView.ShowShot(model.weapon, model.owner, transform, target, deltaState);
	}
}
