using UnityEngine;

/// <summary>
/// Sways the camera around a pivot pose as the device tilts: the tilt since the last reset moves
/// and turns the camera a little, smoothed over time.
/// </summary>
public class CameraAccelerometer : MonoBehaviour
{
	public Vector3 pivotPosition;
	public Quaternion pivotRotation = Quaternion.identity;
	/// <summary>
	/// World units moved, and degrees turned, per unit of tilt.
	/// </summary>
	public float positionAmount = 0.5f;
	public float rotationAmount = 3f;
	public float smoothing = 4f;

	private Vector3 referenceAcceleration;
	private Vector3 smoothedTilt;

	void OnEnable()
	{
		ResetAccelerometer();
	}

	/// <summary>
	/// The current tilt becomes the rest position, so the camera starts at the pivot pose.
	/// </summary>
	public void ResetAccelerometer()
	{
		referenceAcceleration = Input.acceleration;
		smoothedTilt = Vector3.zero;
	}

	void LateUpdate()
	{
		Vector3 tilt = Input.acceleration - referenceAcceleration;
		smoothedTilt = Vector3.Lerp(smoothedTilt, tilt, Mathf.Clamp01(smoothing * Time.deltaTime));

		Quaternion sway = Quaternion.Euler(-smoothedTilt.y * rotationAmount, smoothedTilt.x * rotationAmount, 0f);
		transform.rotation = pivotRotation * sway;
		transform.position = pivotPosition + pivotRotation * new Vector3(smoothedTilt.x, smoothedTilt.y, 0f) * positionAmount;
	}
}
