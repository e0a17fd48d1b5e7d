using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// Fleet explorations: idle ships sent away for a reward tier's duration (server time), bringing back
/// that tier's loot to collect. The slots are kept in PlayerPrefs between sessions.
/// </summary>
public class FleetManager
{
	public enum EExplorationState
	{
		READY,
		RUNNING,
		COMPLETED
	}

	/// <summary>
	/// One exploration slot. The loot stays readable after it is collected, until the slot is used
	/// again.
	/// </summary>
	public class ExplorationData
	{
		public EExplorationState state = EExplorationState.READY;
		public string shipSku = string.Empty;
		public int shipSid = -1;
		public string rewardSku = string.Empty;
		public double startTime;
		public double endTime;
		public int lootSC;
		public int lootR1;
		public int lootR2;
		public int lootR3;
	}

	private const string PREFS_KEY = "FleetManager.explorations";

	private ExplorationData[] explorations = new ExplorationData[0];
	private bool loaded = false;
	private bool explorationsUpdated = false;
	private bool exclamationMarkNeeded = false;

	/// <summary>
	/// Runs every frame: running explorations whose time is up become completed.
	/// </summary>
	public void LogicUpdate()
	{
		if(!IsReady())
		{
			return;
		}
		EnsureLoaded();

		double now = InstanceManager.RequestNetwork.GetServerTime();
		bool changed = false;
		for(int i = 0; i < explorations.Length; i++)
		{
			if(explorations[i].state == EExplorationState.RUNNING && now >= explorations[i].endTime)
			{
				explorations[i].state = EExplorationState.COMPLETED;
				changed = true;
				exclamationMarkNeeded = true;
				EventManager.Instance.DispatchEvent(EventManager.EventName.FleetExplorationCompleted);
			}
		}
		if(changed)
		{
			explorationsUpdated = true;
			Save();
			ExclamationMarkController.UpdateAllExclamationsMarkViews();
		}
	}

	/// <summary>
	/// Sends a ship on a READY slot for the reward tier's duration; the loot is fixed now.
	/// </summary>
	public void AcceptExploration(int _index, string _rewardSku, string _shipSku, int _shipSid)
	{
		EnsureLoaded();
		if(!IsValidIndex(_index) || explorations[_index].state != EExplorationState.READY)
		{
			return;
		}
		FleetRewardsDef reward = Rules.GetFleetRewardDef(_rewardSku);
		if(reward == null)
		{
			Debug.LogError("FleetManager: unknown fleet reward " + _rewardSku);
			return;
		}

		double now = InstanceManager.RequestNetwork.GetServerTime();
		ExplorationData data = explorations[_index];
		data.state = EExplorationState.RUNNING;
		data.shipSku = _shipSku;
		data.shipSid = _shipSid;
		data.rewardSku = _rewardSku;
		data.startTime = now;
		data.endTime = now + reward.duration;
		data.lootSC = reward.lootSC;
		data.lootR1 = reward.lootR1;
		data.lootR2 = reward.lootR2;
		data.lootR3 = reward.lootR3;

		explorationsUpdated = true;
		Save();
		EventManager.Instance.DispatchEvent(EventManager.EventName.FleetExplorationStart);
	}

	/// <summary>
	/// Brings a running ship back without loot; the slot is ready again.
	/// </summary>
	public void CancelExploration(int _index)
	{
		EnsureLoaded();
		if(!IsValidIndex(_index) || explorations[_index].state != EExplorationState.RUNNING)
		{
			return;
		}
		explorations[_index] = new ExplorationData();
		explorationsUpdated = true;
		Save();
		EventManager.Instance.DispatchEvent(EventManager.EventName.FleetExplorationCancelled);
	}

	/// <summary>
	/// Gives the loot of a completed exploration (soft currency and R1-R3), tells the server and frees
	/// the slot.
	/// </summary>
	public void CollectExplorationReward(int _index)
	{
		EnsureLoaded();
		if(!IsValidIndex(_index) || explorations[_index].state != EExplorationState.COMPLETED)
		{
			return;
		}
		ExplorationData data = explorations[_index];

		Transaction tr = Transaction.GetSoftCurrencyTransaction(data.lootSC);
		string raw = string.Empty;
		if(data.lootR1 > 0)
		{
			raw += Transaction.CURRENCY_R1 + ":" + data.lootR1;
		}
		if(data.lootR2 > 0)
		{
			raw += ((raw.Length > 0) ? "," : string.Empty) + Transaction.CURRENCY_R2 + ":" + data.lootR2;
		}
		if(data.lootR3 > 0)
		{
			raw += ((raw.Length > 0) ? "," : string.Empty) + Transaction.CURRENCY_R3 + ":" + data.lootR3;
		}
		if(raw.Length > 0)
		{
			tr.JoinRaw(raw);
		}
		tr.Perform();
		InstanceManager.RequestNetwork.CollectFleetReward(data.rewardSku, tr);

		data.state = EExplorationState.READY;
		explorationsUpdated = true;
		Save();
	}

	public EExplorationState GetExplorationState(int _index)
	{
		EnsureLoaded();
		return IsValidIndex(_index) ? explorations[_index].state : EExplorationState.READY;
	}

	/// <summary>
	/// Seconds until a running exploration ends; 0 otherwise.
	/// </summary>
	public float GetExplorationTimeLeft(int _index)
	{
		EnsureLoaded();
		if(!IsValidIndex(_index) || explorations[_index].state != EExplorationState.RUNNING || !IsReady())
		{
			return 0f;
		}
		double left = explorations[_index].endTime - InstanceManager.RequestNetwork.GetServerTime();
		return (float)System.Math.Max(0.0, left);
	}

	public ExplorationData GetExplorationData(int _index)
	{
		EnsureLoaded();
		return IsValidIndex(_index) ? explorations[_index] : null;
	}

	public ExplorationData[] GetAllExplorationsDatas()
	{
		EnsureLoaded();
		return explorations;
	}

	/// <summary>
	/// The slot where the ship of that sku is exploring, or -1.
	/// </summary>
	public int GetExploringIndex(string _shipSku)
	{
		EnsureLoaded();
		for(int i = 0; i < explorations.Length; i++)
		{
			if(explorations[i].state == EExplorationState.RUNNING && explorations[i].shipSku == _shipSku)
			{
				return i;
			}
		}
		return -1;
	}

	public bool IsShipExploring(string _shipSku)
	{
		return GetExploringIndex(_shipSku) >= 0;
	}

	/// <summary>
	/// Owned ships that are idle and not away; the hangar keeps one, so sending needs two.
	/// </summary>
	public int GetShipsAvailableForExploring()
	{
		int count = 0;
		UserData userData = InstanceManager.MyUserData;
		if(userData != null)
		{
			for(int i = 0; i < userData.availableShips.Count; i++)
			{
				ShipData ship = userData.availableShips[i];
				if(ship.CurrentState == ShipData.EState.IDLE && !IsShipExploring(ship.sku))
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Slots in use: running, or completed and not collected.
	/// </summary>
	public int GetNumOfCurrentExplorations()
	{
		EnsureLoaded();
		int count = 0;
		for(int i = 0; i < explorations.Length; i++)
		{
			if(explorations[i].state != EExplorationState.READY)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// True once after any slot changed.
	/// </summary>
	public bool WereExplorationsUpdated()
	{
		bool result = explorationsUpdated;
		explorationsUpdated = false;
		return result;
	}

	/// <summary>
	/// A finished exploration has not been seen in the fleet popup yet.
	/// </summary>
	public bool IsExclamationMarkNeeded()
	{
		return exclamationMarkNeeded;
	}

	public void ResetExclamationMark()
	{
		if(exclamationMarkNeeded)
		{
			exclamationMarkNeeded = false;
			ExclamationMarkController.UpdateAllExclamationsMarkViews();
		}
	}

	private bool IsReady()
	{
		return InstanceManager.RequestNetwork != null && DefinitionsManager.Instance.IsReady();
	}

	private bool IsValidIndex(int _index)
	{
		return _index >= 0 && _index < explorations.Length;
	}

	/// <summary>
	/// Reads the slots once; their number follows FleetRewardsDef.totalExplorations.
	/// </summary>
	private void EnsureLoaded()
	{
		if(loaded || !DefinitionsManager.Instance.IsReady())
		{
			return;
		}
		loaded = true;

		int total = Mathf.Max(0, FleetRewardsDef.totalExplorations);
		explorations = new ExplorationData[total];
		for(int i = 0; i < total; i++)
		{
			explorations[i] = new ExplorationData();
		}

		string saved = PlayerPrefs.GetString(PREFS_KEY, string.Empty);
		if(string.IsNullOrEmpty(saved))
		{
			return;
		}
		JSONNode json = JSON.Parse(saved);
		JSONArray list = (json != null) ? json.AsArray : null;
		for(int i = 0; list != null && i < list.Count && i < total; i++)
		{
			JSONNode node = list[i];
			ExplorationData data = explorations[i];
			data.state = ParseState(node["state"].Value);
			data.shipSku = node["shipSku"].Value;
			data.shipSid = node["shipSid"].AsInt;
			data.rewardSku = node["rewardSku"].Value;
			data.startTime = node["startTime"].AsDouble;
			data.endTime = node["endTime"].AsDouble;
			data.lootSC = node["lootSC"].AsInt;
			data.lootR1 = node["lootR1"].AsInt;
			data.lootR2 = node["lootR2"].AsInt;
			data.lootR3 = node["lootR3"].AsInt;
			if(data.state == EExplorationState.COMPLETED)
			{
				exclamationMarkNeeded = true;
			}
		}
		explorationsUpdated = true;
	}

	private void Save()
	{
		JSONArray list = new JSONArray();
		for(int i = 0; i < explorations.Length; i++)
		{
			ExplorationData data = explorations[i];
			JSONClass node = new JSONClass();
			node["state"] = data.state.ToString();
			node["shipSku"] = data.shipSku ?? string.Empty;
			node["shipSid"] = data.shipSid.ToString();
			node["rewardSku"] = data.rewardSku ?? string.Empty;
			node["startTime"] = data.startTime.ToString("R", CultureInfo.InvariantCulture);
			node["endTime"] = data.endTime.ToString("R", CultureInfo.InvariantCulture);
			node["lootSC"] = data.lootSC.ToString();
			node["lootR1"] = data.lootR1.ToString();
			node["lootR2"] = data.lootR2.ToString();
			node["lootR3"] = data.lootR3.ToString();
			list.Add(node);
		}
		PlayerPrefs.SetString(PREFS_KEY, list.ToString());
		PlayerPrefs.Save();
	}

	private static EExplorationState ParseState(string _value)
	{
		switch(_value)
		{
		case "RUNNING":
			return EExplorationState.RUNNING;
		case "COMPLETED":
			return EExplorationState.COMPLETED;
		default:
			return EExplorationState.READY;
		}
	}
}
