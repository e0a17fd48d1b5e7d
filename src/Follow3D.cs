using UnityEngine;

/// <summary>
/// Keeps a UI element over a 3D object: each frame the followed transform is projected through the
/// world camera and placed through the UI camera, plus offset (world units of the UI).
/// </summary>
public class Follow3D : MonoBehaviour
{
	[HideInInspector]
	public Transform follow;
	public Vector3 offset = Vector3.zero;
	/// <summary>
	/// The UI camera; the one drawing this layer when not set.
	/// </summary>
	[HideInInspector]
	public Camera uiCam;
	/// <summary>
	/// The camera looking at the followed object; the main camera when not set.
	/// </summary>
	[HideInInspector]
	public Camera worldCam;

	void LateUpdate()
	{
		if(follow == null)
		{
			return;
		}
		if(uiCam == null)
		{
			uiCam = NGUITools.FindCameraForLayer(gameObject.layer);
		}
		Camera cam = (worldCam != null) ? worldCam : Camera.main;
		if(uiCam == null || cam == null)
		{
			return;
		}

		Vector3 viewportPos = cam.WorldToViewportPoint(follow.position);
		Vector3 uiPos = uiCam.ViewportToWorldPoint(viewportPos);
		uiPos.z = transform.position.z;
		transform.position = uiPos + offset;
	}
}
