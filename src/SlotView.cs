using UnityEngine;

/// <summary>
/// One room place on a ship: its kind (attack, defense or the special room), where the room object
/// and its battle marker sit, and the room object itself. Damage and repair shown on the room come
/// through here and raise the battle events.
/// </summary>
public class SlotView : MonoBehaviour
{
	public enum ESlotType
	{
		NONE,
		ATTACK,
		DEFENSE,
		SPECIAL
	}

	public ESlotType slotType = ESlotType.NONE;
	public Transform roomAnchor;
	/// <summary>
	/// Distance from the ship at which the slot's battle marker is drawn.
	/// </summary>
	public int contextDistance = 0;
	[HideInInspector]
	public RoomView roomView;
	[HideInInspector]
	public ShipView parentShip;

	/// <summary>
	/// Damage worked out on this side (a negative value heals): the room takes it, and stun and
	/// burning when given.
	/// </summary>
	public void SlotDamage(int damage, float stunDuration, float burningDuration, int burningDPS)
	{
		if (roomView == null || roomView.model == null)
		{
			return;
		}
		RoomModel room = roomView.model;
		int last = room.currentHP;
		if (damage > 0)
		{
			room.Damage(damage, null);
		}
		else if (damage < 0)
		{
			room.Repair(-damage, null);
		}
		room.Stun(stunDuration);
		room.Burn(burningDuration, burningDPS);
		NotifyChange(room.currentHP - last, last, false);
	}

	/// <summary>
	/// An HP change the authority reported for the room.
	/// </summary>
	public void ApplyRoomDelta(int change, bool critical)
	{
		if (roomView == null || roomView.model == null || change == 0)
		{
			return;
		}
		RoomModel room = roomView.model;
		int last = room.currentHP;
		room.ApplyHP(change);
		NotifyChange(room.currentHP - last, last, critical);
	}

	private void NotifyChange(int change, int lastHP, bool critical)
	{
		if (change < 0)
		{
			ShipDamageImpact impact = new ShipDamageImpact();
			impact.to = this;
			impact.isCritical = critical;
			impact.position = transform.position;
			EventManager.Instance.DispatchEvent(impact);

			if (lastHP > 0 && roomView.model.currentHP <= 0)
			{
				RoomDestroyed destroyed = new RoomDestroyed();
				destroyed.room = roomView;
				EventManager.Instance.DispatchEvent(destroyed);
			}
		}
		else if (change > 0)
		{
			RepairRoom repair = new RepairRoom();
			repair.rv = roomView;
			repair.repairValue = change;
			EventManager.Instance.DispatchEvent(repair);
		}
	}
}
