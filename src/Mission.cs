using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A main mission ("missions" definitions) or a side mission ("sideMissions"): its goal, its
/// destination node, the jumps made towards it and the events it brings on them. Instances are
/// pooled.
/// </summary>
public class Mission
{
	public enum EType
	{
		Main,
		Side
	}

	/// <summary>
	/// Values are the indexes of difficultySkus.
	/// </summary>
	public enum EDifficulty
	{
		Easy = 0,
		Mid,
		Hard
	}

	/// <summary>
	/// The jump a mission is at: the first jump towards its destination, the second...
	/// </summary>
	public enum EStep
	{
		None = 0,
		FirstJump,
		SecondJump,
		ThirdJump,
		FourthJump,
		FifthJump
	}

	public enum EState
	{
		None = 0,
		Offered,
		Running,
		Completed
	}

	public const string MAIN_CATEGORY = "missions";
	public const string SIDE_CATEGORY = "sideMissions";

	// Tags a mission fills in its speeches.
	private const string TAG_DESTINATION = "[destination]";
	private const string TAG_AMOUNT = "[amount]";
	private const string TAG_PROGRESS = "[progress]";

	private const string ATT_SKU = "sku";
	private const string ATT_STATE = "state";
	private const string ATT_STEPS = "steps";
	private const string ATT_DESTINATION = "destination";
	private const string ATT_KILLS = "kills";
	private const string ATT_BATON = "baton";
	private const string ATT_PRESENTED = "presented";
	private const string ATT_SERVER_ID = "serverId";

	/// <summary>
	/// The difficulties' skus, in EDifficulty order.
	/// </summary>
	public static List<string> difficultySkus = new List<string>() { "easy", "mid", "hard" };

	private static List<string> stateSkus = new List<string>() { "none", "offered", "running", "completed" };

	private static Stack<Mission> pool = new Stack<Mission>();

	private long id;
	private string sku;
	private EType type;
	private EDifficulty difficulty;
	private EState state;
	private MissionGoal goal = new MissionGoal();
	private string nodeDestinationSku;
	private List<string> stepEventSkus = new List<string>();
	private int eventChance;
	private int stepsTotal;
	private int stepsDone;
	private bool destinationPresented;
	private int serverId;
	private bool isInPool;

	private Mission()
	{
		Clear();
	}

	private void Clear()
	{
		id = -1;
		sku = null;
		type = EType.Main;
		difficulty = EDifficulty.Easy;
		state = EState.None;
		goal.Clear();
		nodeDestinationSku = null;
		stepEventSkus.Clear();
		eventChance = 100;
		stepsTotal = 1;
		stepsDone = 0;
		destinationPresented = false;
		serverId = -1;
	}

	// Pool -----------------------------------------------------------------------------------

	/// <summary>
	/// A mission of the definition with this sku ("missions" for main, "sideMissions" for side),
	/// offered and not accepted yet. Null when there is no such definition.
	/// </summary>
	public static Mission GetMission(string _sku, EType _type)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory((_type == EType.Main) ? MAIN_CATEGORY : SIDE_CATEGORY, _sku);
		if(def == null)
		{
			return null;
		}

		Mission mission = (pool.Count > 0) ? pool.Pop() : new Mission();
		mission.isInPool = false;
		mission.Clear();
		mission.sku = _sku;
		mission.type = _type;
		mission.difficulty = RulesManager.Instance.GetMissionDifficulty(def);
		mission.goal.Setup(def);
		mission.nodeDestinationSku = def.Get("destination");
		mission.eventChance = def.GetAsInt("eventChance", 100);
		mission.stepsTotal = def.GetAsInt("steps", 1);
		string events = def.Get((_type == EType.Main) ? "stepEvents" : "event");
		if(!string.IsNullOrEmpty(events))
		{
			string[] skus = events.Split(',');
			for(int i = 0; i < skus.Length; i++)
			{
				mission.stepEventSkus.Add(skus[i].Trim());
			}
		}
		mission.state = EState.Offered;
		return mission;
	}

	public static void ReturnMission(Mission _mission)
	{
		if(_mission != null && !_mission.isInPool)
		{
			_mission.Clear();
			_mission.isInPool = true;
			pool.Push(_mission);
		}
	}

	// Skus -----------------------------------------------------------------------------------

	public static EDifficulty SkuToEDifficulty(string _value)
	{
		int index = difficultySkus.IndexOf(_value);
		return (index == -1) ? EDifficulty.Easy : (EDifficulty)index;
	}

	public static string EDifficultyToSku(EDifficulty _value)
	{
		int index = (int)_value;
		return (index < 0 || index >= difficultySkus.Count) ? difficultySkus[0] : difficultySkus[index];
	}

	// Save -----------------------------------------------------------------------------------

	/// <summary>
	/// Reads the progress kept in pveData over a mission got from its definition.
	/// </summary>
	public void LoadData(JSONNode _data)
	{
		if(_data == null)
		{
			return;
		}

		int stateIndex = stateSkus.IndexOf((string)_data[ATT_STATE]);
		if(stateIndex > 0)
		{
			state = (EState)stateIndex;
		}
		stepsDone = _data[ATT_STEPS].AsInt;
		string destination = _data[ATT_DESTINATION];
		if(!string.IsNullOrEmpty(destination))
		{
			nodeDestinationSku = destination;
		}
		goal.CurrentAmount = _data[ATT_KILLS].AsInt;
		goal.HasBaton = _data[ATT_BATON].AsBool;
		destinationPresented = _data[ATT_PRESENTED].AsBool;
		if(_data[ATT_SERVER_ID] != null)
		{
			serverId = _data[ATT_SERVER_ID].AsInt;
		}
	}

	public JSONNode ToJSON()
	{
		JSONClass json = new JSONClass();
		json[ATT_SKU] = sku;
		json[ATT_STATE] = stateSkus[(int)state];
		json[ATT_STEPS] = stepsDone.ToString();
		json[ATT_DESTINATION] = nodeDestinationSku ?? string.Empty;
		json[ATT_KILLS] = goal.CurrentAmount.ToString();
		json[ATT_BATON] = goal.HasBaton ? "true" : "false";
		json[ATT_PRESENTED] = destinationPresented ? "true" : "false";
		if(type == EType.Side)
		{
			json[ATT_SERVER_ID] = serverId.ToString();
		}
		return json;
	}

	// Properties -----------------------------------------------------------------------------

	public long Id { get { return id; } set { id = value; } }
	public string Sku { get { return sku; } }
	public EType Type { get { return type; } }
	public EDifficulty Difficulty { get { return difficulty; } }
	public MissionGoal Goal { get { return goal; } }
	public EState State { get { return state; } set { state = value; } }

	/// <summary>
	/// The node the mission ends in; null when it ends elsewhere (AccumKill).
	/// </summary>
	public string NodeDestinationSku { get { return nodeDestinationSku; } set { nodeDestinationSku = value; } }

	/// <summary>
	/// Id the server knows a running side mission by; -1 for a main mission.
	/// </summary>
	public int ServerId { get { return serverId; } set { serverId = value; } }

	public int AccumCurrentAmount { get { return goal.CurrentAmount; } set { goal.CurrentAmount = value; } }
	public int AccumTargetAmount { get { return goal.TargetAmount; } }

	public int StepsDone { get { return stepsDone; } set { stepsDone = value; } }

	/// <summary>
	/// Jumps from where a side mission was taken to its destination ("steps" of its definition).
	/// </summary>
	public int StepsTotal { get { return stepsTotal; } }

	public bool DestinationPresented { get { return destinationPresented; } set { destinationPresented = value; } }

	/// <summary>
	/// Accepted and not completed yet.
	/// </summary>
	public bool IsActive()
	{
		return state == EState.Running;
	}

	public bool NeedsToBeCompletedInNode()
	{
		return goal.NeedsDestination() && !string.IsNullOrEmpty(nodeDestinationSku);
	}

	/// <summary>
	/// Whether jumping from _nodeFromSku to _nodeToSku brings the ship closer to the destination.
	/// </summary>
	public bool IsEdgeTowardsDestination(string _nodeFromSku, string _nodeToSku)
	{
		if(!NeedsToBeCompletedInNode())
		{
			return false;
		}

		Graph graph = InstanceManager.WorldMapManager.GetGraphWholeMap();
		if(graph == null)
		{
			return false;
		}
		int distanceFrom = graph.GetDistance(_nodeFromSku, nodeDestinationSku, true);
		int distanceTo = graph.GetDistance(_nodeToSku, nodeDestinationSku, true);
		return distanceFrom > 0 && distanceTo >= 0 && distanceTo < distanceFrom;
	}

	/// <summary>
	/// A new pooled event the running mission brings on that jump, or null: the event of the leg
	/// sailed on a jump towards its destination. A side mission's event fires by its eventChance,
	/// except on the last jump, which always brings one so the mission can end.
	/// </summary>
	public WorldMapEventType GetWorldMapEventTypeForEdge(string _nodeFromSku, string _nodeToSku)
	{
		if(!IsActive() || !IsEdgeTowardsDestination(_nodeFromSku, _nodeToSku))
		{
			return null;
		}

		bool isLastJump = _nodeToSku == nodeDestinationSku;
		WorldMapEventType eventType = null;
		if(stepEventSkus.Count > 0)
		{
			eventType = WorldMapEventType.GetEventTypeFromSku(stepEventSkus[(int)GetStepForEdge(_nodeToSku) - 1], id);
		}

		if(eventType == null && isLastJump)
		{
			eventType = WorldMapEventType.GetNoneEventType(100);
			eventType.MissionId = id;
		}

		if(eventType != null)
		{
			eventType.Weight = (type == EType.Side && !isLastJump) ? eventChance : 100;
		}
		return eventType;
	}

	/// <summary>
	/// The step of the leg that ends at _nodeToSku: the step events are those of the last legs into
	/// the destination, the legs before them all have the first one.
	/// </summary>
	public EStep GetStepForEdge(string _nodeToSku)
	{
		int step = stepEventSkus.Count - InstanceManager.WorldMapManager.GetGraphWholeMap().GetDistance(_nodeToSku, nodeDestinationSku, true);
		return (EStep)((step < 1) ? 1 : step);
	}

	/// <summary>
	/// Whether the event of the jump into the destination is a boss fight.
	/// </summary>
	public bool IsBossMission()
	{
		if(stepEventSkus.Count == 0)
		{
			return false;
		}
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(WorldMapEventType.CATEGORY, stepEventSkus[stepEventSkus.Count - 1]);
		return def != null && def.GetAsBool("boss", false);
	}

	/// <summary>
	/// Fills the speech's tags: [destination] (the node's name), [amount] (the goal's amount) and
	/// [progress] (e.g. 1/3).
	/// </summary>
	public void ProcessTags(SpeechTask _speechTask)
	{
		if(_speechTask == null)
		{
			return;
		}

		string destinationTid = null;
		if(!string.IsNullOrEmpty(nodeDestinationSku))
		{
			destinationTid = InstanceManager.WorldMapManager.GetNodeTidName(nodeDestinationSku);
		}

		List<SSString> texts = _speechTask.Descriptions;
		for(int i = 0; i < texts.Count; i++)
		{
			if(destinationTid != null)
			{
				texts[i].SetTagParamTid(TAG_DESTINATION, destinationTid);
			}
			texts[i].SetTagParamText(TAG_AMOUNT, goal.TargetAmount.ToString());
			texts[i].SetTagParamText(TAG_PROGRESS, goal.CurrentAmount + "/" + goal.TargetAmount);
		}
	}
}
