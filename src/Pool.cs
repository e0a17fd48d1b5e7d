using System.Collections.Generic;

/// <summary>
/// Keeps returned objects for reuse; GetFromPool hands one back or makes a new one. Objects come
/// back as they were returned, so callers reset what they need.
/// </summary>
public class Pool<T> where T : new()
{
	private Stack<T> items = new Stack<T>();

	public T GetFromPool()
	{
		if (items.Count > 0)
		{
			return items.Pop();
		}
		return new T();
	}

	public void ReturnToPool(T item)
	{
		if (item != null)
		{
			items.Push(item);
		}
	}
}
