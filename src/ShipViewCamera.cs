using UnityEngine;

/// <summary>
/// The orbit camera of the ship view: it circles target, offset by upDisplacement, at
/// targetDistance, easing to the angles set by SetPosition or by dragging while entered.
/// </summary>
public class ShipViewCamera : MonoBehaviour
{
	/// <summary>
	/// What the camera circles, set by the hangar.
	/// </summary>
	[HideInInspector]
	public Transform target;
	public float targetDistance = 10f;
	public Vector3 upDisplacement = Vector3.zero;
	public float movementSpeed = 10f;
	/// <summary>
	/// Degrees turned per pixel dragged.
	/// </summary>
	public float dragSpeed = 0.3f;
	public float minPitch = -60f;
	public float maxPitch = 60f;
	public float defaultYaw = 0f;
	public float defaultPitch = 15f;

	private float defaultDistance;
	private Vector3 defaultUpDisplacement;
	private float yaw;
	private float pitch;
	private float targetYaw;
	private float targetPitch;
	private bool entered;
	private Vector3 lastMousePosition;

	void Awake()
	{
		defaultDistance = targetDistance;
		defaultUpDisplacement = upDisplacement;
		ResetCamera();
	}

	/// <summary>
	/// Back to the default angles, distance and height, at once.
	/// </summary>
	public void ResetCamera()
	{
		targetDistance = defaultDistance;
		upDisplacement = defaultUpDisplacement;
		targetYaw = yaw = defaultYaw;
		targetPitch = pitch = defaultPitch;
		Place();
	}

	/// <summary>
	/// The angles to ease to: x is the turn around the ship, y the height angle, in degrees.
	/// </summary>
	public void SetPosition(int _x, int _y)
	{
		targetYaw = _x;
		targetPitch = Mathf.Clamp(_y, minPitch, maxPitch);
	}

	public void OnEnter()
	{
		entered = true;
		lastMousePosition = Input.mousePosition;
	}

	public void OnExit()
	{
		entered = false;
	}

	void LateUpdate()
	{
		if(entered)
		{
			if(Input.GetMouseButton(0))
			{
				Vector3 delta = Input.mousePosition - lastMousePosition;
				targetYaw += delta.x * dragSpeed;
				targetPitch = Mathf.Clamp(targetPitch - delta.y * dragSpeed, minPitch, maxPitch);
			}
			lastMousePosition = Input.mousePosition;
		}

		float t = Mathf.Clamp01(movementSpeed * Time.deltaTime);
		yaw = Mathf.LerpAngle(yaw, targetYaw, t);
		pitch = Mathf.Lerp(pitch, targetPitch, t);
		Place();
	}

	private void Place()
	{
		if(target == null)
		{
			return;
		}
		Vector3 center = target.position + upDisplacement;
		Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
		transform.position = center + rotation * new Vector3(0f, 0f, -targetDistance);
		transform.LookAt(center);
	}
}
