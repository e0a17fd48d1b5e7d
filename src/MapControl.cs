using UnityEngine;

public class MapControl : MonoBehaviour {
	public SceneTouchController touchController;
	public Transform ship;

	Vector3 groundPos;

	// Use this for initialization
	void Start () {
		touchController.onTap+=onTap;
		// The target starts at the ship's own position, so the ship stays put until the first tap.
		groundPos = ship.transform.position;
	}
	void OnDestroy(){
		touchController.onTap-=onTap;
	}
	// Update is called once per frame
	void Update () {
		var dir = groundPos - ship.transform.position;

		// The 0.1 margin stops the ship once it is close enough, so it does not jitter around the
		// target.
		if(dir.magnitude>0.1f ){

			dir.Normalize();
			ship.transform.position += dir* 10 * Time.deltaTime;

			Quaternion futureRot = Quaternion.identity;
			futureRot.SetLookRotation(dir);
		
			ship.rotation = Quaternion.Slerp(ship.rotation, futureRot, Time.deltaTime * 10);
		}
	}
	void onTap(int id, Vector2 pos){
		Ray ray = Camera.main.ScreenPointToRay(pos);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 1000))
		{
			if(hit.collider.tag=="ship"){

			}
			else if(hit.collider.tag=="city"){

			}

		} else {
			// When nothing is hit, take the point where the ray crosses the ground plane at y 0.
			Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
			float enter;
			if (groundPlane.Raycast(ray, out enter))
			{
				groundPos = ray.GetPoint(enter);
				groundPos.y = 0;
			}
		}

	}
}
