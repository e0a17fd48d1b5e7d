/// <summary>
/// A ship slot entered the battle; the HUD gives its room a marker.
/// </summary>
public class SlotStart : CustomEvent
{
	public SlotView slot;

	public SlotStart()
	{
		type = EventManager.EventName.SlotStart;
		slot = null;
	}
}
