/// <summary>
/// A ship's repair was finished at once (paid speed-up); ship is the repaired ship.
/// </summary>
public class ShipRepaired : CustomEvent
{
	public ShipData ship;

	public ShipRepaired()
	{
		type = EventManager.EventName.ShipRepaired;
		ship = null;
	}
}
