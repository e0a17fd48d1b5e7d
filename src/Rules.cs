/// <summary>
/// Typed views of some definitions categories: daily missions, fleet rewards and languages. Each call
/// builds the small def object from the current definition; null when the sku is unknown.
/// </summary>
public static class Rules
{
	public const string DAILY_MISSIONS_CATEGORY = "dailyMissionDefinitions";
	public const string FLEET_REWARDS_CATEGORY = "fleetRewardDefinitions";
	public const string LOCALIZATION_CATEGORY = "localizationDefinitions";

	public static DailyMissionDef GetDailyMissionDef(string _sku)
	{
		DefinitionNode node = DefinitionsManager.Instance.GetDefinitionFromCategory(DAILY_MISSIONS_CATEGORY, _sku);
		return (node == null) ? null : new DailyMissionDef(node);
	}

	public static FleetRewardsDef GetFleetRewardDef(string _sku)
	{
		DefinitionNode node = DefinitionsManager.Instance.GetDefinitionFromCategory(FLEET_REWARDS_CATEGORY, _sku);
		return (node == null) ? null : new FleetRewardsDef(node);
	}

	public static LocalizationDef GetLocalizationDef(string _sku)
	{
		DefinitionNode node = DefinitionsManager.Instance.GetDefinitionFromCategory(LOCALIZATION_CATEGORY, _sku);
		return (node == null) ? null : new LocalizationDef(node);
	}
}
