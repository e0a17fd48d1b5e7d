using UnityEngine;

/// <summary>
/// The game's object cache, a singleton object kept across scenes; nothing is cached in it yet.
/// </summary>
public class GameObjectsCache : MonoBehaviour
{
}
