using System.Collections.Generic;

/// <summary>
/// The changes one battle action made to one player's ship: hull, shield and flares, plus the HP
/// change of each room and drone by id (a new drone appears with its full HP).
/// </summary>
public class UserDelta
{
	public int shipHP;
	public int shield;
	public int flare;
	public Dictionary<int, int> roomsHP = new Dictionary<int, int>();
	public Dictionary<int, int> dronesHP = new Dictionary<int, int>();

	public void AddRoomHP(int roomId, int amount)
	{
		int current = 0;
		roomsHP.TryGetValue(roomId, out current);
		roomsHP[roomId] = current + amount;
	}

	public void AddDroneHP(int droneId, int amount)
	{
		int current = 0;
		dronesHP.TryGetValue(droneId, out current);
		dronesHP[droneId] = current + amount;
	}
}
