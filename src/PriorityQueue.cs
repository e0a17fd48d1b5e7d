using System.Collections.Generic;

/// <summary>
/// A list kept sorted by priority, lowest first; items of equal priority keep their order of
/// arrival. The rooms inventory pages through it by index.
/// </summary>
public class PriorityQueue<T>
{
	private List<float> priorities = new List<float>();
	private List<T> items = new List<T>();

	public void Enqueue(float priority, T item)
	{
		int index = priorities.Count;
		while(index > 0 && priorities[index - 1] > priority)
		{
			index--;
		}
		priorities.Insert(index, priority);
		items.Insert(index, item);
	}

	public bool Remove(T item)
	{
		int index = items.IndexOf(item);
		if(index < 0)
		{
			return false;
		}
		priorities.RemoveAt(index);
		items.RemoveAt(index);
		return true;
	}

	public T GetAt(int index)
	{
		return items[index];
	}

	public int size()
	{
		return items.Count;
	}

	public void Clear()
	{
		priorities.Clear();
		items.Clear();
	}
}
