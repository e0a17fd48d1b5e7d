using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the tips shown while loading or searching for a rival, from the "loadingTips"
/// definitions (their tidName), never the same one twice in a row.
/// </summary>
public class LoadingTipsManager
{
	private const string CATEGORY = "loadingTips";

	private int lastTipIndex = -1;

	/// <summary>
	/// A tip's text id, or an empty string when the content has no tips.
	/// </summary>
	public string GetTip()
	{
		List<DefinitionNode> tips = new List<DefinitionNode>(DefinitionsManager.Instance.GetDefinitions(CATEGORY).Values);
		if(tips.Count == 0)
		{
			return string.Empty;
		}

		int index = Random.Range(0, tips.Count);
		if(tips.Count > 1 && index == lastTipIndex)
		{
			index = (index + 1) % tips.Count;
		}
		lastTipIndex = index;

		return tips[index].Get("tidName");
	}
}
