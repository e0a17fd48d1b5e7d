using UnityEngine;

public class Rotate : MonoBehaviour {
	public Vector3 speed = Vector3.zero;
	public bool local = true;

	// Update is called once per frame
	void Update () {
		if(local){
			// speed is in degrees per second, scaled by frame time so the spin does not depend on
			// the frame rate.
			transform.Rotate(speed * Time.deltaTime, Space.Self);
		} else {
			transform.Rotate(speed * Time.deltaTime, Space.World);
		}
	}
}
