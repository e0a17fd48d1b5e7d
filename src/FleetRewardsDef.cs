using System.Collections.Generic;

/// <summary>
/// A fleet exploration reward tier (fleetRewardDefinitions): the ship power it needs, how long an
/// exploration lasts and what it can loot.
/// </summary>
public class FleetRewardsDef
{
	public string sku;
	public int powerRequirement;
	// Seconds an exploration takes.
	public int duration;
	public int lootSC;
	public int lootR1;
	public int lootR2;
	public int lootR3;

	public FleetRewardsDef(DefinitionNode _node)
	{
		sku = _node.Get("sku");
		powerRequirement = _node.GetAsInt("powerRequirement", 0);
		duration = _node.GetAsInt("duration", 0);
		lootSC = _node.GetAsInt("lootSC", 0);
		lootR1 = _node.GetAsInt("lootR1", 0);
		lootR2 = _node.GetAsInt("lootR2", 0);
		lootR3 = _node.GetAsInt("lootR3", 0);
	}

	/// <summary>
	/// How many explorations can run at once (settings fleetTotalExplorations).
	/// </summary>
	public static int totalExplorations
	{
		get
		{
			return RulesManager.Instance.settings.GetAsInt("fleetTotalExplorations", 3);
		}
	}

	/// <summary>
	/// The soft currency a finished exploration brings.
	/// </summary>
	public int GetFullLootableSC()
	{
		return lootSC;
	}

	/// <summary>
	/// The tier skus, lowest power requirement first.
	/// </summary>
	public static List<string> GetSkuList()
	{
		List<FleetRewardsDef> defs = GetSortedDefs();
		List<string> result = new List<string>();
		for(int i = 0; i < defs.Count; i++)
		{
			result.Add(defs[i].sku);
		}
		return result;
	}

	/// <summary>
	/// The highest tier whose power requirement the power meets; the lowest tier when it meets none.
	/// </summary>
	public static FleetRewardsDef FindFleetRewardDef(int _power)
	{
		List<FleetRewardsDef> defs = GetSortedDefs();
		FleetRewardsDef result = (defs.Count > 0) ? defs[0] : null;
		for(int i = 0; i < defs.Count; i++)
		{
			if(defs[i].powerRequirement <= _power)
			{
				result = defs[i];
			}
		}
		return result;
	}

	private static List<FleetRewardsDef> GetSortedDefs()
	{
		List<FleetRewardsDef> defs = new List<FleetRewardsDef>();
		foreach(DefinitionNode node in DefinitionsManager.Instance.GetDefinitions(Rules.FLEET_REWARDS_CATEGORY).Values)
		{
			defs.Add(new FleetRewardsDef(node));
		}
		// Insertion sort keeps tiers of equal power in file order.
		for(int i = 1; i < defs.Count; i++)
		{
			FleetRewardsDef current = defs[i];
			int j = i - 1;
			while(j >= 0 && defs[j].powerRequirement > current.powerRequirement)
			{
				defs[j + 1] = defs[j];
				j--;
			}
			defs[j + 1] = current;
		}
		return defs;
	}
}
