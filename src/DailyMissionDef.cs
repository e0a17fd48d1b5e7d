/// <summary>
/// A daily mission definition (dailyMissionDefinitions): its goal, how many times it must be done,
/// its texts and its reward, a raw transaction such as "sc:100".
/// </summary>
public class DailyMissionDef
{
	public string sku;
	public string goal;
	public int goalAmount;
	public string tidName;
	public string iconName;
	public string rawReward;
	public string rewardCurrency;
	public long rewardAmount;
	private int difficulty;

	public DailyMissionDef(DefinitionNode _node)
	{
		sku = _node.Get("sku");
		goal = _node.Get("goal");
		goalAmount = _node.GetAsInt("goalAmount", 0);
		tidName = _node.Get("tidName");
		iconName = _node.Get("iconName");
		rawReward = _node.Get("rawReward");
		// The currency and amount shown are those of the reward's first entry.
		string firstReward = string.IsNullOrEmpty(rawReward) ? null : rawReward.Split(',')[0];
		rewardCurrency = Transaction.GetCurrencyInRawTransaction(firstReward);
		rewardAmount = Transaction.GetAmountInRawTransactionAsLong(firstReward);
		difficulty = _node.GetAsInt("difficulty", 0);
	}

	/// <summary>
	/// 0 (easiest) to 4.
	/// </summary>
	public int DifficultyAsInt
	{
		get
		{
			return difficulty;
		}
	}
}
