/*
 * Holds one daily mission as a sku, goal, state and step counter, and converts it to and from
 * JSON. LoadData reads the sku, state and progress, then fills the goal and total steps from the
 * mission definition looked up by sku. ToJSON writes back only the sku, state and progress, so the
 * goal and total always come from the definitions.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class DailyMission
{
	#region constants
	private const string ATT_SKU = "sku";
	private const string ATT_STATE = "status";
	private const string ATT_PROGRESS = "progress";
	#endregion

	public enum EState
	{
		running,
		completed,
		rewarded
	}

	#region attributes
	public string sku;
	public string goal;
	public EState state;
	public int progressStep;
	public int progressTotalSteps;
	#endregion

	// stuff
	static List<string> stateSkus = new List<string> { "RUNNING", "COMPLETED", "COLLECTED" };
	/// <summary>
	/// IndexOf position becomes the enum value, so stateSkus must keep EState's order; for example
	/// "COMPLETED" gives 1, which is completed, and an unknown or missing string gives rewarded.
	/// </summary>
	public static EState SkuToEState(string sku)
	{
		int index = stateSkus.IndexOf(sku);
		return (EState)((index == -1) ? (int)EState.rewarded : index);
	}
	public static string EStateToSku(EState _value)
	{
		int intState = (int)_value;
		if(intState < 0 || intState >= stateSkus.Count)
			return string.Empty;
		return stateSkus[intState];
	}

	// serialization
	public void LoadData(JSONNode json)
	{
		sku = (string)json[ATT_SKU];
		state = SkuToEState((string)json[ATT_STATE]);
		progressStep = json[ATT_PROGRESS].AsInt;

		DailyMissionDef dailyMissionDef = Rules.GetDailyMissionDef(sku);
		// With no definition, a fresh instance keeps a null goal and a progressTotalSteps of zero.
		if(dailyMissionDef == null) {
			Debug.LogError("Sku " + sku + " not defined in dailyMissionDefinitions.xml");
		} else {
			goal = dailyMissionDef.goal;
			progressTotalSteps = dailyMissionDef.goalAmount;
		}
	}

	public SimpleJSON.JSONNode ToJSON()
	{
		JSONNode jMission = new JSONClass();
		jMission.Add(ATT_SKU, sku);
		jMission.Add(ATT_STATE, EStateToSku(state));
		jMission.Add(ATT_PROGRESS, string.Empty + progressStep);
		return jMission;
	}

	public int DifficultyAsInt
	{
		get
		{
			DailyMissionDef dailyMissionDef = Rules.GetDailyMissionDef(sku);
			if(dailyMissionDef == null)
				return -1;
			return dailyMissionDef.DifficultyAsInt;
		}
	}
}
