using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lifts objects out of their place to a holder (the tutorial highlight or the unlock layer), so
/// they show and take touches above a curtain, and puts them back where they were.
/// </summary>
public class ClipboardGOs
{
	private class Entry
	{
		public GameObject go;
		public Transform originalParent;
		public bool markParentAsChanged;
	}

	private GameObject holder;
	private List<Entry> entries = new List<Entry>();

	public void Setup(GameObject _holder)
	{
		holder = _holder;
	}

	public void AddGO(GameObject _go)
	{
		AddGO(_go, true);
	}

	/// <summary>
	/// Moves the object under the holder, keeping its world position; with the mark, its widgets
	/// are told their parent changed.
	/// </summary>
	public void AddGO(GameObject _go, bool _markParentAsChanged)
	{
		if(_go == null || holder == null || IndexOf(_go) > -1)
		{
			return;
		}

		Entry entry = new Entry();
		entry.go = _go;
		entry.originalParent = _go.transform.parent;
		entry.markParentAsChanged = _markParentAsChanged;
		entries.Add(entry);

		_go.transform.parent = holder.transform;
		MarkParentAsChanged(entry);
	}

	public void RemoveGO(GameObject _go)
	{
		int index = IndexOf(_go);
		if(index > -1)
		{
			Restore(entries[index]);
			entries.RemoveAt(index);
		}
	}

	public void RemoveAllGOs()
	{
		for(int i = 0; i < entries.Count; i++)
		{
			Restore(entries[i]);
		}
		entries.Clear();
	}

	private int IndexOf(GameObject _go)
	{
		for(int i = 0; i < entries.Count; i++)
		{
			if(entries[i].go == _go)
			{
				return i;
			}
		}
		return -1;
	}

	private void Restore(Entry _entry)
	{
		// An object destroyed meanwhile has nothing to put back.
		if(_entry.go != null)
		{
			_entry.go.transform.parent = _entry.originalParent;
			MarkParentAsChanged(_entry);
		}
	}

	private static void MarkParentAsChanged(Entry _entry)
	{
		if(_entry.markParentAsChanged)
		{
			UIWidget[] widgets = _entry.go.GetComponentsInChildren<UIWidget>(true);
			for(int i = 0; i < widgets.Length; i++)
			{
				widgets[i].ParentHasChanged();
			}
		}
	}
}
