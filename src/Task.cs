/// <summary>
/// A unit of work that something waits for: Perform starts it and calls back once when it is
/// done. Subclasses start their work in ExtendedPerform and end it with NotifyDone.
/// </summary>
public class Task
{
	private EventDelegate.Callback onDone;
	private bool isPerforming;

	public bool IsPerforming { get { return isPerforming; } }

	public void Perform(EventDelegate.Callback _onDone)
	{
		onDone = _onDone;
		isPerforming = true;
		ExtendedPerform();
	}

	protected virtual void ExtendedPerform()
	{
		NotifyDone();
	}

	/// <summary>
	/// Called every frame by whoever holds the task while it performs.
	/// </summary>
	public virtual void Update()
	{
	}

	/// <summary>
	/// Ends the task. The callback is released before it runs, so it may perform or return this
	/// task again.
	/// </summary>
	protected void NotifyDone()
	{
		if(isPerforming)
		{
			isPerforming = false;
			EventDelegate.Callback callback = onDone;
			onDone = null;
			if(callback != null)
			{
				callback();
			}
		}
	}

	/// <summary>
	/// Drops any pending work without calling back; TaskManager.ReturnTask calls it.
	/// </summary>
	public virtual void Clear()
	{
		onDone = null;
		isPerforming = false;
	}
}
