using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main stats of a room as lines under this object (icon, name, value), described by the
/// "roomProperties" definitions (variableName, variableTID, iconName, header, order), and the
/// tween of their values while a room is upgraded.
/// </summary>
public class RoomPropertiesHeader : MonoBehaviour
{
	private const string CATEGORY = "roomProperties";

	/// <summary>
	/// The header stats in order, when no definition marks any.
	/// </summary>
	private static readonly string[] DEFAULT_HEADER = { "damage", "droneDPS", "shield", "flare", "stunDuration", "repairRate", "costEnergy", "HP" };

	private struct Line
	{
		public string variable;
		public UILabel valueLabel;
	}

	private List<Line> lines = new List<Line>();
	private List<GameObject> lineObjects = new List<GameObject>();

	/// <summary>
	/// The definition describing a stat. A stat without one gets a plain description whose
	/// variableTID is TID_UI_POPUP_INFO_VARIABLE_&lt;NAME&gt;_NAME.
	/// </summary>
	public DefinitionNode GetDefForVariableName(string _variable)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionByVariable(CATEGORY, "variableName", _variable);
		if(def == null)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			values["sku"] = _variable;
			values["variableName"] = _variable;
			values["variableTID"] = "TID_UI_POPUP_INFO_VARIABLE_" + _variable.ToUpperInvariant() + "_NAME";
			values["iconName"] = string.Empty;
			def = new DefinitionNode(values);
		}
		return def;
	}

	public string GetValueFromDefAndVariable(string _variable, string _attribute)
	{
		return GetDefForVariableName(_variable).Get(_attribute);
	}

	/// <summary>
	/// One line per header stat the room has, made from the line prefab (children Icon, Name and
	/// Value or Amount).
	/// </summary>
	public void PopulateRoomProperties(GameObject _linePrefab, RoomData _room)
	{
		for(int i = 0; i < lineObjects.Count; i++)
		{
			Destroy(lineObjects[i]);
		}
		lineObjects.Clear();
		lines.Clear();

		if(_room == null || _room.definition == null || _linePrefab == null)
		{
			return;
		}

		List<string> header = GetHeaderVariables();
		for(int i = 0; i < header.Count; i++)
		{
			string variable = header[i];
			float value;
			if(!TryGetValue(_room, variable, out value))
			{
				continue;
			}
			DefinitionNode def = GetDefForVariableName(variable);

			GameObject go = NGUITools.AddChild(gameObject, _linePrefab);
			go.SetActive(true);
			lineObjects.Add(go);

			Transform icon = go.transform.FindChild("Icon");
			if(icon != null && icon.GetComponent<UISprite>() != null && !string.IsNullOrEmpty(def.Get("iconName")))
			{
				icon.GetComponent<UISprite>().spriteName = def.Get("iconName");
			}
			Transform nameLabel = go.transform.FindChild("Name");
			if(nameLabel != null && nameLabel.GetComponent<UILabel>() != null)
			{
				nameLabel.GetComponent<UILabel>().Tid = def.Get("variableTID");
			}
			Transform valueLabel = go.transform.FindChild("Value");
			if(valueLabel == null)
			{
				valueLabel = go.transform.FindChild("Amount");
			}
			Line line = new Line();
			line.variable = variable;
			line.valueLabel = (valueLabel != null) ? valueLabel.GetComponent<UILabel>() : null;
			if(line.valueLabel != null)
			{
				line.valueLabel.text = FormatValue(value);
			}
			lines.Add(line);
		}

		DistributeArea area = GetComponent<DistributeArea>();
		if(area != null)
		{
			area.Distribute();
		}
		UIGrid grid = GetComponent<UIGrid>();
		if(grid != null)
		{
			grid.Reposition();
		}
	}

	/// <summary>
	/// Shows each line's value between the old room's and the new room's, delta 0 to 1.
	/// </summary>
	public void PropertyTransition(RoomData _from, RoomData _to, float _delta)
	{
		for(int i = 0; i < lines.Count; i++)
		{
			if(lines[i].valueLabel == null)
			{
				continue;
			}
			float fromValue;
			float toValue;
			TryGetValue(_from, lines[i].variable, out fromValue);
			TryGetValue(_to, lines[i].variable, out toValue);
			lines[i].valueLabel.text = FormatValue(Mathf.Lerp(fromValue, toValue, _delta));
		}
	}

	private List<string> GetHeaderVariables()
	{
		List<DefinitionNode> defs = new List<DefinitionNode>();
		foreach(DefinitionNode def in DefinitionsManager.Instance.GetDefinitions(CATEGORY).Values)
		{
			if(def.GetAsBool("header", false))
			{
				defs.Add(def);
			}
		}
		List<string> result = new List<string>();
		if(defs.Count == 0)
		{
			result.AddRange(DEFAULT_HEADER);
			return result;
		}
		defs.Sort((a, b) => a.GetAsInt("order", 0).CompareTo(b.GetAsInt("order", 0)));
		for(int i = 0; i < defs.Count; i++)
		{
			result.Add(defs[i].Get("variableName"));
		}
		return result;
	}

	/// <summary>
	/// A stat of a room: damage for weapons through RulesManager, any other stat from the room's
	/// definition when it has it.
	/// </summary>
	private static bool TryGetValue(RoomData _room, string _variable, out float _value)
	{
		_value = 0f;
		if(_room == null || _room.definition == null)
		{
			return false;
		}
		if(_variable == "damage")
		{
			if(_room.category == RoomData.ERoomCategory.ATTACK && _room.type == RoomData.ERoomType.WEAPON)
			{
				_value = RulesManager.Instance.Rooms_GetDamageAsInt(_room.definition);
				return true;
			}
			return false;
		}
		if(_room.definition.Has(_variable))
		{
			_value = _room.definition.GetAsFloat(_variable, 0f);
			return true;
		}
		return false;
	}

	private static string FormatValue(float _value)
	{
		return Mathf.RoundToInt(_value).ToString();
	}
}
