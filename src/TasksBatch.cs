using System.Collections.Generic;

/// <summary>
/// A task made of tasks performed one after another, in the order they were enqueued.
/// </summary>
public class TasksBatch : Task
{
	private Queue<Task> tasks = new Queue<Task>();
	private Task currentTask;

	public void EnqueueTask(Task _task)
	{
		// A null entry (a flow task with nothing to do) is skipped.
		if(_task != null)
		{
			tasks.Enqueue(_task);
		}
	}

	protected override void ExtendedPerform()
	{
		PerformNextTask();
	}

	private void PerformNextTask()
	{
		ReturnCurrentTask();

		if(tasks.Count > 0)
		{
			currentTask = tasks.Dequeue();
			currentTask.Perform(OnCurrentTaskDone);
		}
		else
		{
			NotifyDone();
		}
	}

	private void OnCurrentTaskDone()
	{
		if(IsPerforming)
		{
			PerformNextTask();
		}
	}

	public override void Update()
	{
		if(currentTask != null)
		{
			currentTask.Update();
		}
	}

	private void ReturnCurrentTask()
	{
		if(currentTask != null)
		{
			Task task = currentTask;
			currentTask = null;
			ReturnToManager(task);
		}
	}

	private static void ReturnToManager(Task _task)
	{
		if(InstanceManager.TaskManager != null)
		{
			InstanceManager.TaskManager.ReturnTask(_task);
		}
		else
		{
			_task.Clear();
		}
	}

	public override void Clear()
	{
		base.Clear();
		ReturnCurrentTask();
		while(tasks.Count > 0)
		{
			ReturnToManager(tasks.Dequeue());
		}
	}
}
