/*
 * Holds a count per sku and keeps an entry only while its count is above zero. Counts are written
 * to a JSON object as strings. LoadData sends each entry through AddAmount, so loaded data follows
 * the same set limit and removal rules as later changes.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class ItemManager
{
    Dictionary<string, long> items;
    bool isSet; //if this is a set, only one unit per sku is allowed.

    public ItemManager(bool _isSet)
    {
        items = new Dictionary<string, long>();
        isSet = _isSet;
    }

    public void Clear()
    {
        items.Clear();
    }

    /// <summary>
    /// Adds onto the current counts rather than replacing them; null or non-object input changes
    /// nothing.
    /// </summary>
    public void LoadData(JSONNode _data)
    {
        if (_data != null)
        {
            JSONClass data = _data.AsObject;
            if (data != null)
            {
                foreach (KeyValuePair<string, JSONNode> pair in data.m_Dict)
                {
                    string auxSku = pair.Key;
                    long auxAmount = pair.Value.AsLong;

                    AddAmount(auxSku, auxAmount);
                }
            }
        }
    }

    public JSONNode ToJSON()
    {
        JSONNode ret = null;

        ret = new JSONClass();
        
        foreach (KeyValuePair<string, long> pair in items)
        {
            // Amounts are stored as strings; LoadData reads them back with AsLong.
            ret[pair.Key] = pair.Value.ToString();
        }        

        return ret;
    }

    public long GetAmount(string _sku)
    {
        long amount = 0L;
        if (items.ContainsKey(_sku))
            amount = items[_sku];

        return amount;
    }

    public bool HasItem(string _sku)
    {
        return items.ContainsKey(_sku);
    }

    /// <summary>
    /// In set mode, a change that would take a sku above 1 is logged and ignored. Example: a set
    /// holding x at 1 rejects +1 but accepts -1, which brings x to 0 and removes it. An absent sku
    /// with a negative off is ignored, and holding 5 with off -7 gives -2, which also removes the
    /// entry.
    /// </summary>
    public void AddAmount(string _sku, long _off)
    {
        if(isSet)
        {
            long current = this.GetAmount(_sku);
            if (current + _off > 1)
            {
                Debug.LogError("This item manager has been configured as a set, only one unit per sku is allowed");
                return;
            }
        }

        if (!items.ContainsKey(_sku))
        {
            if(_off > 0)
                items.Add(_sku, _off);
        }
        else
        {
            long current = items[_sku];
            current += _off;
            if (current <= 0)
            {
                items.Remove(_sku);
            }
            else
            {
                items[_sku] = current;
            }
        }
    }

    public long GetTotalAmount()
    {
        long ret = 0;

        foreach (KeyValuePair<string, long> pair in items)
        {
            ret += pair.Value;
        }

        return ret;
    }


    /// <summary>
    /// Returns a copy, so callers can change it without affecting the store.
    /// </summary>
    public Dictionary<string, long> GetAllItems()
    {
        Dictionary<string, long> ret = new Dictionary<string, long>();

        foreach (KeyValuePair<string, long> pair in items)
        {
            ret.Add(pair.Key, pair.Value);
        }

        return ret;
    }
}
