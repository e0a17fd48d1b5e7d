using System.Collections.Generic;

/// <summary>
/// What a mission asks for: reach its destination, kill an amount of enemies with a label, or carry
/// a baton (a cargo got on the way) to its destination.
/// </summary>
public class MissionGoal
{
	public enum EType
	{
		None = 0,
		Reach,
		AccumKill,
		Deliver
	}

	// A sku's index equals its enum value.
	private static List<string> typeSkus = new List<string>() { "none", "reach", "accumKill", "deliver" };

	private EType type;
	private string label;
	private int targetAmount;
	private int currentAmount;
	private bool hasBaton;

	public MissionGoal()
	{
		Clear();
	}

	public void Clear()
	{
		type = EType.None;
		label = null;
		targetAmount = 0;
		currentAmount = 0;
		hasBaton = false;
	}

	/// <summary>
	/// From a mission definition: goal, label and amount.
	/// </summary>
	public void Setup(DefinitionNode _missionDef)
	{
		Clear();
		if(_missionDef != null)
		{
			type = SkuToEType(_missionDef.Get("goal"));
			label = _missionDef.Get("label");
			targetAmount = _missionDef.GetAsInt("amount", 0);
		}
	}

	public static EType SkuToEType(string _value)
	{
		int index = typeSkus.IndexOf(_value);
		// A mission without a goal only has to reach its destination.
		return (index <= 0) ? EType.Reach : (EType)index;
	}

	public EType Type { get { return type; } }

	/// <summary>
	/// The enemy label an AccumKill goal counts (see "enemyShips" labels).
	/// </summary>
	public string Label { get { return label; } }

	public int TargetAmount { get { return targetAmount; } }

	public int CurrentAmount { get { return currentAmount; } set { currentAmount = value; } }

	/// <summary>
	/// Whether the baton of a Deliver goal is carried; a "baton" transaction sets it.
	/// </summary>
	public bool HasBaton { get { return hasBaton; } set { hasBaton = value; } }

	public bool NeedsDestination()
	{
		return type == EType.Reach || type == EType.Deliver;
	}

	public bool IsAccumDone()
	{
		return type == EType.AccumKill && currentAmount >= targetAmount;
	}
}
