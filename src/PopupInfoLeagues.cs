/*
 * Builds one line per league when the popup starts. Every definition in the leagues category is
 * copied into a list, sorted by minScore ascending, and instantiated from the line prefab under
 * the grid, which is repositioned once at the end. Each widget field is optional and is filled
 * only when it is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Explains the PvP leagues: one line per league (its "leagues" definition: name, icon, minimum
/// score and win bonus), lowest first, and a close button.
/// </summary>
public class PopupInfoLeagues : Popup
{
	public UIGrid leaguesGrid;
	public GameObject leagueLinePrefab;
	public GameObject closeButton;

	protected override void Start()
	{
		base.Start();
		UIEventListener.Get(closeButton).onClick += OnCloseButton;
		PopulateLeagues();
	}

	private void PopulateLeagues()
	{
		List<DefinitionNode> leagues = new List<DefinitionNode>(DefinitionsManager.Instance.GetDefinitions(LeaguesManager.LEAGUES_CATEGORY).Values);
		// Leagues without minScore sort as 0, so they come first. Ties have no set order, since
		// List.Sort is not stable.
		leagues.Sort((a, b) => a.GetAsInt("minScore", 0).CompareTo(b.GetAsInt("minScore", 0)));

		for(int i = 0; i < leagues.Count; i++)
		{
			DefinitionNode league = leagues[i];
			GameObject line = NGUITools.AddChild(leaguesGrid.gameObject, leagueLinePrefab);
			line.SetActive(true);
			LeagueWidgetInfo widget = line.GetComponent<LeagueWidgetInfo>();
			if(widget == null)
			{
				// A line whose prefab lacks LeagueWidgetInfo stays in the grid, empty.
				continue;
			}
			if(widget.leagueName != null)
			{
				widget.leagueName.Tid = league.Get("tidName");
			}
			if(widget.leagueElo != null)
			{
				widget.leagueElo.text = league.GetAsInt("minScore", 0).ToString();
			}
			if(widget.leagueBonusValue != null)
			{
				Transaction bonus = Transaction.GetTransactionTemp();
				if(!string.IsNullOrEmpty(league.Get("battleWonBonus")))
				{
					bonus.JoinRaw(league.Get("battleWonBonus"));
				}
				// Only the soft currency part of battleWonBonus is shown.
				widget.leagueBonusValue.text = bonus.originalSoftCurrency.ToString();
			}
			if(widget.leagueIconGO != null && league.Has("iconName"))
			{
				UISprite icon = widget.leagueIconGO.GetComponent<UISprite>();
				if(icon != null)
				{
					icon.spriteName = league.Get("iconName");
				}
			}
		}
		leaguesGrid.Reposition();
	}

	private void OnCloseButton(GameObject _go)
	{
		Close();
	}
}
