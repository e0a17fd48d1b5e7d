using UnityEngine;

/// <summary>
/// The battle camera, told which player's ship it looks from.
/// </summary>
public class ShipCamera : MonoBehaviour
{
	public long owner = -1;

	/// <summary>
	/// Forgets the ship between battles.
	/// </summary>
	public void Clear()
	{
		owner = -1;
	}
}
