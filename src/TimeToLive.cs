/*
 * Holds a destructionTime setting, 1 second by default; its Start and Update methods have empty
 * bodies.
 */
using UnityEngine;

public class TimeToLive : MonoBehaviour 
{
    public float destructionTime = 1f;

    private void Start () 
	{
	}

    private void Update () 
	{
	}
}
