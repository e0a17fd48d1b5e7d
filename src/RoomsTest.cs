/*
 * Loads RoomData for the configured sku at Awake, wraps it in a RoomModel and assigns it to the
 * RoomView on the room object; Update reacts to the A and B keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomsTest : MonoBehaviour {
	
	public GameObject room;
	public string sku;
	public GameObject target;
	private RoomView rv; 
	
	private void Awake()
	{
		// room must carry a RoomView, otherwise rv is null and the model assignment throws.
		rv = room.GetComponent<RoomView>();
		RoomData data = new RoomData();
		data.LoadSkuData(sku);
		rv.model = new RoomModel(data);
	}

	// Update is called once per frame
	void Update () 
	{
		if(Input.GetKeyDown(KeyCode.A))
		{
			List<GameObject> targets = new List<GameObject>();
			List<DroneView> views = new List<DroneView>();
			for(int i =0; i < 5; ++i)
			{
				targets.Add(target);
				views.Add(null);
			}
		}
		else if(Input.GetKeyDown(KeyCode.B))
		{
		}
	}
}
