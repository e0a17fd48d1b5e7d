using UnityEngine;

/// <summary>
/// A shot flying from its room to the target over travelTime. The hit itself is already decided;
/// on arrival it reports how it ended (hit, blocked by the shield or intercepted by a flare) and
/// goes away.
/// </summary>
public class Missile : MonoBehaviour
{
	public float travelTime = 0.5f;
	[HideInInspector]
	public Transform target;
	public MissileCommand.ECommand endCommand = MissileCommand.ECommand.DESTROY;

	private Vector3 startPosition;
	private Vector3 endPosition;
	private float elapsed = 0;
	private bool finished = false;

	/// <summary>
	/// Creates a missile at from that flies to target and ends with endCommand.
	/// </summary>
	public static Missile Launch(Vector3 from, Transform target, float travelTime, MissileCommand.ECommand endCommand, GameObject parent)
	{
		GameObject go = new GameObject("Missile");
		if (parent != null)
		{
			go.transform.parent = parent.transform;
		}
		go.transform.position = from;
		Missile missile = go.AddComponent<Missile>();
		missile.startPosition = from;
		missile.target = target;
		missile.endPosition = target != null ? target.position : from;
		missile.travelTime = travelTime;
		missile.endCommand = endCommand;

		MissileCommand start = new MissileCommand();
		start.missile = missile;
		start.command = MissileCommand.ECommand.START;
		EventManager.Instance.DispatchEvent(start);
		return missile;
	}

	/// <summary>
	/// Share of the trip done, from 0 at launch to 1 on arrival.
	/// </summary>
	public float GetTravelDelta()
	{
		return travelTime > 0 ? Mathf.Clamp01(elapsed / travelTime) : 1.0f;
	}

	/// <summary>
	/// Where the missile is at that share of its trip, on its current course.
	/// </summary>
	public Vector3 GetMovementPosition(float delta)
	{
		if (target != null)
		{
			endPosition = target.position;
		}
		return Vector3.Lerp(startPosition, endPosition, delta);
	}

	void Update()
	{
		if (finished)
		{
			return;
		}
		elapsed += Time.deltaTime;
		transform.position = GetMovementPosition(GetTravelDelta());
		if (elapsed >= travelTime)
		{
			finished = true;
			MissileCommand end = new MissileCommand();
			end.missile = this;
			end.command = endCommand;
			EventManager.Instance.DispatchEvent(end);
			Destroy(gameObject);
		}
	}
}
