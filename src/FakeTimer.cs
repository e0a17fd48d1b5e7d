/// <summary>
/// A timer advanced by hand with the frame time: Start sets the duration, GetDelta runs from 0 to 1.
/// </summary>
public class FakeTimer
{
	private float duration;
	private float elapsed;

	public void Start(float _duration)
	{
		duration = _duration;
		elapsed = 0f;
	}

	public void Update(float _deltaTime)
	{
		elapsed += _deltaTime;
		if(elapsed > duration)
		{
			elapsed = duration;
		}
	}

	/// <summary>
	/// Elapsed over duration, 0 to 1; 1 for a zero duration.
	/// </summary>
	public float GetDelta()
	{
		return (duration > 0f) ? elapsed / duration : 1f;
	}

	public bool HasFinished()
	{
		return elapsed >= duration;
	}
}
