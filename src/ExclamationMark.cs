using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "new" marks of one area (inventory rooms, shop items, tuning): which skus are new, in which
/// category, and the mark objects shown for them. Badge views are refreshed on every change.
/// </summary>
public class ExclamationMark
{
	/// <summary>
	/// Seconds a mark stays after RemoveItemAfterDelay.
	/// </summary>
	private const float REMOVE_DELAY = 2f;

	private Dictionary<string, string> newItems = new Dictionary<string, string>();
	private Dictionary<GameObject, string> registeredMarks = new Dictionary<GameObject, string>();
	private Dictionary<string, float> pendingRemovals = new Dictionary<string, float>();

	/// <summary>
	/// Marks a sku as new under a category (attack, defense, ship, front, skin, …).
	/// </summary>
	public void AddedNewItem(string _sku, string _category)
	{
		if(string.IsNullOrEmpty(_sku))
		{
			return;
		}
		newItems[_sku] = _category ?? string.Empty;
		pendingRemovals.Remove(_sku);
		RefreshMarks(_sku);
		ExclamationMarkController.UpdateAllExclamationsMarkViews();
	}

	public bool HasNewItems()
	{
		return newItems.Count > 0;
	}

	public bool HasNewItemsOfCategory(string _category)
	{
		foreach(KeyValuePair<string, string> pair in newItems)
		{
			if(pair.Value == _category)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether the mark of this sku is to be shown.
	/// </summary>
	public bool ShowNewItemExclamationMark(string _sku)
	{
		return _sku != null && newItems.ContainsKey(_sku);
	}

	/// <summary>
	/// The mark object is shown while the sku is new; one object follows one sku at a time.
	/// </summary>
	public void RegisterSkuWithExclamationMarkGO(GameObject _mark, string _sku)
	{
		if(_mark == null)
		{
			return;
		}
		registeredMarks[_mark] = _sku;
		_mark.SetActive(ShowNewItemExclamationMark(_sku));
	}

	public void UnRegisterSkuWithExclamationMarkGO(GameObject _mark)
	{
		if(_mark != null)
		{
			registeredMarks.Remove(_mark);
		}
	}

	public void RemoveItem(string _sku)
	{
		if(_sku == null)
		{
			return;
		}
		pendingRemovals.Remove(_sku);
		if(newItems.Remove(_sku))
		{
			RefreshMarks(_sku);
			ExclamationMarkController.UpdateAllExclamationsMarkViews();
		}
	}

	/// <summary>
	/// The mark goes after REMOVE_DELAY seconds (real time), once LogicUpdate sees it due, so the
	/// player notices it first.
	/// </summary>
	public void RemoveItemAfterDelay(string _sku)
	{
		if(_sku != null && newItems.ContainsKey(_sku) && !pendingRemovals.ContainsKey(_sku))
		{
			pendingRemovals[_sku] = Time.realtimeSinceStartup + REMOVE_DELAY;
		}
	}

	/// <summary>
	/// Removes the delayed marks that are due.
	/// </summary>
	public void LogicUpdate()
	{
		if(pendingRemovals.Count == 0)
		{
			return;
		}
		float now = Time.realtimeSinceStartup;
		List<string> due = null;
		foreach(KeyValuePair<string, float> pair in pendingRemovals)
		{
			if(pair.Value <= now)
			{
				if(due == null)
				{
					due = new List<string>();
				}
				due.Add(pair.Key);
			}
		}
		if(due != null)
		{
			for(int i = 0; i < due.Count; i++)
			{
				RemoveItem(due[i]);
			}
		}
	}

	/// <summary>
	/// Forgets every new sku and hides every mark.
	/// </summary>
	public void ResetNewItemsList()
	{
		newItems.Clear();
		pendingRemovals.Clear();
		RefreshMarks(null);
		ExclamationMarkController.UpdateAllExclamationsMarkViews();
	}

	/// <summary>
	/// Shows or hides the registered marks of a sku (of all skus for null); destroyed ones are
	/// dropped.
	/// </summary>
	private void RefreshMarks(string _sku)
	{
		List<GameObject> destroyed = null;
		foreach(KeyValuePair<GameObject, string> pair in registeredMarks)
		{
			if(pair.Key == null)
			{
				if(destroyed == null)
				{
					destroyed = new List<GameObject>();
				}
				destroyed.Add(pair.Key);
			}
			else if(_sku == null || pair.Value == _sku)
			{
				pair.Key.SetActive(ShowNewItemExclamationMark(pair.Value));
			}
		}
		if(destroyed != null)
		{
			for(int i = 0; i < destroyed.Count; i++)
			{
				registeredMarks.Remove(destroyed[i]);
			}
		}
	}
}
