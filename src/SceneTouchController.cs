using UnityEngine;

/// <summary>
/// Turns touches on the 3D scene into taps and swipes: a press released close to where it
/// started is a tap at the release point, one released farther away is a swipe with its start and
/// normalized direction.
/// </summary>
public class SceneTouchController : MonoBehaviour
{
	public delegate void OnTapDelegate(int _fingerId, Vector2 _position);
	public delegate void OnSwipeDelegate(int _fingerId, Vector2 _startPosition, Vector2 _direction);

	public OnTapDelegate onTap;
	public OnSwipeDelegate onSwipe;

	/// <summary>
	/// Screen pixels a press has to travel to be a swipe.
	/// </summary>
	public float swipeMinDistance = 40f;

	private MyTouchClasses.MyFingerInfo finger = new MyTouchClasses.MyFingerInfo();
	private bool pressed;
	private Vector2 lastPosition;

	void OnDisable()
	{
		pressed = false;
	}

	void Update()
	{
		bool down = Input.GetMouseButton(0);
		Vector2 position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

		if(down)
		{
			if(!pressed)
			{
				pressed = true;
				finger.startPosition = position;
				finger.startTime = Time.realtimeSinceStartup;
				finger.checkSwipe = true;
			}
			lastPosition = position;
		}
		else if(pressed)
		{
			pressed = false;
			Vector2 delta = lastPosition - finger.startPosition;
			if(finger.checkSwipe && delta.magnitude >= swipeMinDistance)
			{
				if(onSwipe != null)
				{
					onSwipe(0, finger.startPosition, delta.normalized);
				}
			}
			else if(onTap != null)
			{
				onTap(0, lastPosition);
			}
		}
	}
}
