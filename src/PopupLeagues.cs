/*
 * Shows one league panel at a time. Each Populate_ method switches pages through ShowPage, which
 * also sets the fight and continue buttons, and then fills that page's widgets from league and
 * season definitions. The page fetches no data itself: its owner calls the Populate_ methods, sets
 * the fight callback, and watches forceReload, which the continue button raises. The static
 * EnableConditions can be called without an instance.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The leagues page of the rankings popup, one panel at a time: the leagues info, joining a league,
/// the league ranking, a promotion or demotion, the end of a season, or maintenance. It also builds
/// the season conditions shown with the arena.
/// </summary>
public class PopupLeagues : MonoBehaviour
{
	public GameObject infoPage;
	public GameObject joinPage;
	public GameObject rankingPage;
	public GameObject promotionPage;
	public GameObject sessionEndPage;
	public GameObject maintenancePage;

	public UBIButton fightButton;
	public GameObject infoButton;
	/// <summary>
	/// Leaves the join, promotion or season-end page for the ranking.
	/// </summary>
	public GameObject continueButton;
	public UILabel timeLeftLabel;

	public LeagueWidgetInfo joinLeagueWidget;
	public UILabel joinScoreLabel;

	public LeagueWidgetInfo rankingLeagueWidget;
	public UIGrid rankingGrid;
	public GameObject rankingLinePrefab;
	public UILabel myPositionLabel;

	public LeagueWidgetInfo promotionLeagueWidget;
	public UILabel promotionTitleLabel;

	public LeagueWidgetInfo sessionEndLeagueWidget;
	public UILabel sessionEndSeasonLabel;
	public UILabel sessionEndPositionLabel;
	public UILabel sessionEndScoreLabel;

	/// <summary>
	/// Set when the page needs fresh league info; LeaguesBody clears it and asks again.
	/// </summary>
	[HideInInspector]
	public bool forceReload = false;

	private EventDelegate.Callback onFightBtn;
	private List<GameObject> rankingLines = new List<GameObject>();

	void Start()
	{
		UIEventListener.Get(fightButton.gameObject).onClick += OnFightButton;
		UIEventListener.Get(infoButton).onClick += OnInfoButton;
		UIEventListener.Get(continueButton).onClick += OnContinueButton;
	}

	/// <summary>
	/// Builds (or hides) the current season's conditions under the anchor: its description in the
	/// anchor's label. True when there are conditions to show.
	/// </summary>
	public static bool EnableConditions(GameObject _anchor, bool _enable)
	{
		if(_anchor == null)
		{
			return false;
		}

		DefinitionNode season = null;
		// Conditions need all three: the caller's _enable, leagues turned on in Config, and league
		// info already received. Otherwise season stays null and the anchor is hidden.
		if(_enable && InstanceManager.Config.UseLeagues() && InstanceManager.LeaguesManager.IsInfoAvailable())
		{
			string seasonSku = InstanceManager.LeaguesManager.GetLeagueData().seasonSku;
			if(!string.IsNullOrEmpty(seasonSku))
			{
				season = DefinitionsManager.Instance.GetDefinitionFromCategory("seasons", seasonSku);
			}
		}

		// A season without tidDesc counts as having no conditions.
		bool present = season != null && !string.IsNullOrEmpty(season.Get("tidDesc"));
		if(present)
		{
			UILabel label = _anchor.GetComponentInChildren<UILabel>(true);
			if(label != null)
			{
				label.Tid = season.Get("tidDesc");
			}
		}
		// Every false result except a null anchor also hides the anchor.
		_anchor.SetActive(present);
		return present;
	}

	/// <summary>
	/// Stored until a fight tap; a null callback makes the button do nothing.
	/// </summary>
	public void SetOnFightBtn(EventDelegate.Callback _callback)
	{
		onFightBtn = _callback;
	}

	public UBIButton GetFightButton()
	{
		return fightButton;
	}

	public void Populate_LeaguesInfo()
	{
		ShowPage(infoPage);
	}

	public void Populate_JoinLeague(string _leagueSku, int _score)
	{
		ShowPage(joinPage);
		FillLeagueWidget(joinLeagueWidget, _leagueSku);
		joinScoreLabel.text = _score.ToString();
	}

	public void Populate_Ranking(LeaguesManager.LeagueData _data)
	{
		ShowPage(rankingPage);
		FillLeagueWidget(rankingLeagueWidget, _data.leagueSku);
		// A position of 0 or less means unranked and shows --.
		myPositionLabel.text = (_data.myPosition > 0) ? _data.myPosition.ToString() : "--";

		// Lines from the previous ranking are destroyed before the new ones are built, so a
		// refresh does not stack entries.
		for(int i = 0; i < rankingLines.Count; i++)
		{
			Destroy(rankingLines[i]);
		}
		rankingLines.Clear();

		// The player's own row is found by comparing each entry's uid with this network uid.
		string myUid = (InstanceManager.RequestNetwork != null) ? InstanceManager.RequestNetwork.uid : null;
		for(int i = 0; i < _data.ranking.Count; i++)
		{
			LeaguesManager.RankingEntry entry = _data.ranking[i];
			GameObject line = NGUITools.AddChild(rankingGrid.gameObject, rankingLinePrefab);
			line.SetActive(true);
			rankingLines.Add(line);

			LeaguesLineWidget widget = line.GetComponent<LeaguesLineWidget>();
			if(widget != null)
			{
				FillRankingLine(widget, entry, entry.uid == myUid);
			}
		}
		rankingGrid.Reposition();
	}

	/// <summary>
	/// A promotion (_up) or a demotion into the league.
	/// </summary>
	public void Populate_PromotionUp(string _leagueSku, bool _up)
	{
		ShowPage(promotionPage);
		FillLeagueWidget(promotionLeagueWidget, _leagueSku);
		promotionTitleLabel.Tid = _up ? "TID_PVP_LEAGUE_PROMOTED" : "TID_PVP_LEAGUE_DEMOTED";
	}

	public void Populate_SessionEnd(string _leagueSku, string _seasonSku, int _position, int _score)
	{
		ShowPage(sessionEndPage);
		FillLeagueWidget(sessionEndLeagueWidget, _leagueSku);
		DefinitionNode season = DefinitionsManager.Instance.GetDefinitionFromCategory("seasons", _seasonSku);
		// An unknown season sku is used itself as the text id.
		sessionEndSeasonLabel.Tid = (season != null) ? season.Get("tidName") : _seasonSku;
		sessionEndPositionLabel.text = _position.ToString();
		sessionEndScoreLabel.text = _score.ToString();
	}

	public void Populate_MaintenancePage()
	{
		ShowPage(maintenancePage);
	}

	/// <summary>
	/// Time left of the current season (empty when there is none).
	/// </summary>
	public void UpdateLeagueTimeLeft()
	{
		LeaguesManager.LeagueData data = InstanceManager.LeaguesManager.GetLeagueData();
		// With no season end time (timeOver 0 or less) or no network object, the label is left
		// empty.
		if(data.timeOver > 0 && InstanceManager.RequestNetwork != null)
		{
			// timeOver is compared with GetServerTime, so it is in the same seconds. For example,
			// 1000 minus 400 formats 600 seconds, and an end already past is clamped to 0 rather
			// than shown negative.
			double left = data.timeOver - InstanceManager.RequestNetwork.GetServerTime();
			timeLeftLabel.text = MyUtils.formatTime((float)System.Math.Max(0.0, left), 3, false);
		}
		else
		{
			timeLeftLabel.text = string.Empty;
		}
	}

	private void ShowPage(GameObject _page)
	{
		// All six page objects must be assigned, since each one is toggled.
		infoPage.SetActive(_page == infoPage);
		joinPage.SetActive(_page == joinPage);
		rankingPage.SetActive(_page == rankingPage);
		promotionPage.SetActive(_page == promotionPage);
		sessionEndPage.SetActive(_page == sessionEndPage);
		maintenancePage.SetActive(_page == maintenancePage);
		// Fighting is possible from every page but maintenance.
		fightButton.gameObject.SetActive(_page != maintenancePage);
		continueButton.SetActive(_page == joinPage || _page == promotionPage || _page == sessionEndPage);
	}

	/// <summary>
	/// Header of a league from its "leagues" definition: name, icon, minimum score and win bonus.
	/// </summary>
	private void FillLeagueWidget(LeagueWidgetInfo _widget, string _leagueSku)
	{
		if(_widget == null)
		{
			return;
		}
		// A missing definition still fills the widget: the name falls back to the sku, the score
		// is blank, and the icon is left as it was.
		DefinitionNode league = DefinitionsManager.Instance.GetDefinitionFromCategory(LeaguesManager.LEAGUES_CATEGORY, _leagueSku);
		if(_widget.leagueName != null)
		{
			_widget.leagueName.Tid = (league != null) ? league.Get("tidName") : _leagueSku;
		}
		if(_widget.leagueElo != null)
		{
			_widget.leagueElo.text = (league != null) ? league.GetAsInt("minScore", 0).ToString() : string.Empty;
		}
		if(_widget.leagueBonusValue != null)
		{
			Transaction bonus = Transaction.GetTransactionTemp();
			if(league != null && !string.IsNullOrEmpty(league.Get("battleWonBonus")))
			{
				bonus.JoinRaw(league.Get("battleWonBonus"));
			}
			_widget.leagueBonusValue.text = bonus.originalSoftCurrency.ToString();
		}
		if(_widget.leagueIconGO != null && league != null && league.Has("iconName"))
		{
			UISprite icon = _widget.leagueIconGO.GetComponent<UISprite>();
			if(icon != null)
			{
				icon.spriteName = league.Get("iconName");
			}
		}
	}

	private void FillRankingLine(LeaguesLineWidget _widget, LeaguesManager.RankingEntry _entry, bool _isMe)
	{
		_widget.positionLabel.text = _entry.position.ToString();
		// previousPosition minus position, so positive means the player climbed. From 7 to 4 gives
		// 3, shown as 3 with the arrow upright; from 4 to 7 gives -3, shown as 3 with the arrow
		// turned 180 degrees. No change hides both the number and the arrow.
		int delta = _entry.previousPosition - _entry.position;
		_widget.positionDeltaLabel.text = (delta != 0) ? Mathf.Abs(delta).ToString() : string.Empty;
		_widget.positionArrowSprite.enabled = delta != 0;
		_widget.positionArrowSprite.transform.localEulerAngles = new Vector3(0f, 0f, (delta >= 0) ? 0f : 180f);

		_widget.nameLabel.text = _entry.name;
		_widget.mostUsedShipLabel.Tid = GetShipTypeTid(_entry.mostUsedShip);

		// Entries with an unknown country hide the flag instead of showing a previous texture.
		Texture2D flag = MyUtils.GetFlagTexture(_entry.countryCode);
		_widget.countryFlagTexture.enabled = flag != null;
		if(flag != null)
		{
			_widget.countryFlagTexture.mainTexture = flag;
		}

		int battles = _entry.totalWins + _entry.totalLosses;
		_widget.battleWinsLabel.text = _entry.totalWins.ToString();
		// Integer division floors the ratio: 2 wins in 3 battles shows 66%. No battles shows 0%
		// rather than dividing by zero.
		_widget.battleWinsRatioLabel.text = ((battles > 0) ? (_entry.totalWins * 100 / battles) : 0) + "%";
		_widget.rankingPointsLabel.text = _entry.score.ToString();
		// The player's row is tinted, and every other row is set to white explicitly.
		_widget.backgroundSprite.color = _isMe ? new Color(1f, 0.85f, 0.4f) : Color.white;
	}

	private static string GetShipTypeTid(string _shipType)
	{
		// The first ship definition of that type gives the name; an unknown type gives an empty
		// text id.
		List<DefinitionNode> ships = DefinitionsManager.Instance.GetDefinitionsWithType("ships", _shipType);
		return (ships.Count > 0) ? ships[0].Get("tidName") : string.Empty;
	}

	private void OnFightButton(GameObject _go)
	{
		if(onFightBtn != null)
		{
			onFightBtn();
		}
	}

	private void OnInfoButton(GameObject _go)
	{
		InstanceManager.PopupManager.OpenPopupInfoLeagues();
	}

	private void OnContinueButton(GameObject _go)
	{
		// The page itself does not change here; it waits for the reload to call a Populate_
		// method.
		forceReload = true;
	}
}
