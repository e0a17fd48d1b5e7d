/*
 * Turns this object every frame to face its camera. At start it uses the main camera. After two
 * frames it picks a camera from the object's layer: the first-camera, second-camera and HUD layers
 * map to cameras found by tag, and any other layer uses the main camera. If the tagged camera is
 * missing, cam becomes null and Update stops turning the object.
 */
using UnityEngine;
using System.Collections;

public class FaceCamera : MonoBehaviour {

	public Camera	cam;
	/// <summary>
	/// Scales the facing direction per axis; the default (1,1,1) changes nothing, while (1,0,1)
	/// removes the vertical part of the direction.
	/// </summary>
	public Vector3	correctionRotation = Vector3.one;

	// Use this for initialization
	void Start () 
	{
		cam = Camera.main;

		StartCoroutine(WaitToSetCamera());
	}

	private IEnumerator WaitToSetCamera()
	{
		// The camera is chosen only after two frames; until then Update uses Camera.main from
		// Start.
		yield return null;
		yield return null;
		
		selectCameraByLayer();
	}

	private void selectCameraByLayer()
	{
		// Cleared first, so a layer whose tagged camera is absent ends with no camera instead of
		// keeping the old one.
		cam = null;
		
		int layer = gameObject.layer;
		
		if (layer == LayerMask.NameToLayer("First Camera Objs"))
		{
			if (GameObject.FindWithTag("MainCamera") != null)
				cam = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
		}
		else if (layer == LayerMask.NameToLayer("Second Camera Objs"))
		{
			if (GameObject.FindWithTag("SecondCamera") != null)
				cam = GameObject.FindWithTag("SecondCamera").GetComponent<Camera>();
		}
		else if (layer == LayerMask.NameToLayer("HUD"))
		{
			if (GameObject.FindWithTag("HUDCamera") != null)
				cam = GameObject.FindWithTag("HUDCamera").GetComponent<Camera>();
		}
		else
		{
			cam = Camera.main;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (cam != null)
		{
			// The camera's backward direction; looking along it gives the object the same forward
			// direction as the camera's back, so it faces the camera plane.
			Vector3 rot = cam.transform.rotation * Vector3.back;
			rot = new Vector3( correctionRotation.x * rot.x, correctionRotation.y * rot.y, correctionRotation.z * rot.z );

			// Passing the camera's up keeps the object's roll matched to the camera.
			transform.LookAt( transform.position + rot, cam.transform.rotation * Vector3.up );
		}
	}
}
