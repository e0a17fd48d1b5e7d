using UnityEngine;

/// <summary>
/// The world map's small overview shown in the battle scene.
/// </summary>
public class WorldMinimapController : MonoBehaviour
{
}
