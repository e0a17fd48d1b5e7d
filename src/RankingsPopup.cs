/*
 * Tabbed popup with leaderboard, friends, daily-missions and leagues bodies, where only the body
 * of the current tab is shown. Tab toggle clicks and fight-button presses only record a request;
 * Input_Update acts on it during the next Update, and a fight press overrides a pending tab click.
 * Leaderboard responses from RequestNetwork fill a pooled list of RankingLineWidget rows. The
 * local player is inserted by score when the server list lacks them, and the view scrolls toward
 * that row. SetMode locks the UI or runs a fight tutorial, and closing restores the main camera
 * and the top UI that opening hid.
 */
using System;
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class RankingsPopup : Popup, PopupTabsContainer
{
	const bool DAILY_MISSIONS_ENABLED = true;

	public enum EMode
	{
		None,
		Normal,
		TeachFight,
		Locked,
	};

	private enum ETab
	{
		NONE,
		FRIENDS,
		PLAYERS,
		DAILY_MISSIONS,
		LEAGUES
	};

	#region ui
	private RequestNetwork requestNetwork;

	public GameObject	anchor;

	public GameObject	loadingSprite;

	public GameObject	playersGrid;
	private UIGrid		grid;
	public UIScrollView	scroll;

	public GameObject rankingLinePrefab;
	public float rankingLineDistances =1;
	private List<RankingLineWidget> rankingLines = new List<RankingLineWidget>();
	public GameObject topPlayerTab;
	public GameObject friendsTab;
	public GameObject roomsScrollPanelBack;
	public VALLARAButton closeBtn;
	private int leaderboardSize;

	public LeaderboardBody leaderboardBody;
	public GameObject leagueConditionsAnchorGO;

	public FriendsBody friendsBody;
	EMode mode = EMode.Normal;
	private CityUI cityUI;
	private UIPanel panel;

	private TopUI topUI;
	private Camera camera3D;

	#region  Daily Missions
	ETab tab = ETab.NONE;
	public GameObject dailyMissionsTab;
	public DailyMissionsBody dailyMissionsBody;
	#endregion

	#region leagues
	public GameObject leaguesTab;
	public LeaguesBody leaguesBody;
	#endregion

	#region Input
	private bool fightBtnClicked = false;
	private Dictionary<UIToggle, ETab> toggles = null;
	private UIToggle toggleClicked = null;
	#endregion

	#endregion

	protected override void Awake()
	{
		// OnFightBtn is a static delegate on RankingsPopupTabBody, so it holds the handler of
		// whichever popup woke last.
		RankingsPopupTabBody.OnFightBtn = OnFightBtn;
		
		closeBtn.gameObject.SetActive(false);
		// The prefab is an inactive scene object; RefreshRankingLines enables it only while
		// cloning rows, so the clones start active.
		rankingLinePrefab.SetActive(false);

		requestNetwork = InstanceManager.RequestNetwork;
		requestNetwork.onLeaderboardResponse      += OnLeaderboardResponse;
		requestNetwork.onLeaderboardResponseError += OnLeaderboardResponseError;

		grid = playersGrid.GetComponent<UIGrid>();
		if( grid != null)
		{
			// Lets the grid order rows by rank index through CompareLines.
			grid.onCustomSort += CompareLines;
		}

		cityUI = FindObjectOfType(typeof(CityUI)) as CityUI;

		loadingSprite.SetActive(false);

		// Daily missions feature
		if (dailyMissionsTab != null) {
			// The daily-missions tab is shown unless the controller reports the feature as
			// disabled.
			NGUITools.SetActiveSelf(dailyMissionsTab, InstanceManager.DailyMissionsController.GetStatus () != DailyMissionsEngine.EStatus.disabled);
		}

		leaderboardBody.Setup(this);
		leaderboardBody.Hide();
		friendsBody.Setup(this);
		friendsBody.Hide();

		if (dailyMissionsBody != null) {
			dailyMissionsBody.Setup(this);
			dailyMissionsBody.Hide();
		}

		base.Awake();

		minDepth = 4;
		panel = GetComponent<UIPanel>();

		topUI = FindObjectOfType<TopUI>();
		// The top currency bar stays hidden while the popup is open. Input_Update shows it again
		// only on the daily-missions tab, and ExtendedClose restores it.
		if (topUI != null)
		{
			topUI.gameObject.SetActive(false);
			topUI.SetDangerLevelIsVisible(false);
		}


		Input_AddTab(ETab.PLAYERS, topPlayerTab);
		Input_AddTab(ETab.FRIENDS, friendsTab);
		Input_AddTab(ETab.DAILY_MISSIONS, dailyMissionsTab);
		Input_AddTab(ETab.LEAGUES, leaguesTab);

        // With tab set to NONE, the first SetTab has no old body to hide.
        tab = ETab.NONE;
        // With leagues on, the leagues toggle starts active and the leagues body is shown.
        // Otherwise the leagues tab and body are deactivated and the players tab is shown.
        if (InstanceManager.Config.UseLeagues())
		{
			UIToggle _toggle = topPlayerTab.GetComponent<UIToggle>();
			if (_toggle != null)
			{
				_toggle.startsActive = false;
			}
			_toggle = leaguesTab.GetComponent<UIToggle>();
			if (_toggle != null)
			{
				_toggle.startsActive = true;
			}
            
            SetTab(ETab.LEAGUES);
		}
		else
		{
			LeaguesCancelFeature();
			
			UIToggle _toggle = topPlayerTab.GetComponent<UIToggle>();
			if (_toggle != null)
			{
				_toggle.startsActive = true;
			}
			_toggle = leaguesTab.GetComponent<UIToggle>();
			if (_toggle != null)
			{
				_toggle.startsActive = false;
			}

            SetTab(ETab.PLAYERS);
		}
	}


	/// <summary>
	/// Switches the body at once instead of going through the deferred toggle path in Input_Update.
	/// Only the daily-missions toggle's startsActive is touched.
	/// </summary>
	public void PutTabDailyMissions(){
		UIToggle _toggle = dailyMissionsTab.GetComponent<UIToggle>();
		if (_toggle != null) {
			_toggle.startsActive = true;
		}

        SetTab(ETab.DAILY_MISSIONS);
	}


	protected override void OnOpenAnimationDone()
	{
		// The close button appears only after the open animation.
		closeBtn.gameObject.SetActive(true);

		// The main camera is turned off while the popup is up, and the reference is kept so
		// OnCloseBtn or ExtendedClose can turn it back on.
		camera3D = Camera.main;
		if (camera3D != null)
		{
			camera3D.enabled = false;
		}

		base.OnOpenAnimationDone();
	}


	public override void OnDestroy()
	{
		base.OnDestroy();
		
		// Stops the shared RequestNetwork from calling back into a destroyed popup.
		requestNetwork.onLeaderboardResponse       -= OnLeaderboardResponse;
		requestNetwork.onLeaderboardResponseError  -= OnLeaderboardResponseError;
		requestNetwork = null;

		anchor = null;
		loadingSprite = null;

		playersGrid = null;
		grid = null;

		scroll = null;

		rankingLinePrefab = null;

		roomsScrollPanelBack = null;

		closeBtn = null;
		rankingLines = null;

		dailyMissionsTab = null;
		dailyMissionsBody = null;
		panel = null;

		topPlayerTab = null;
		friendsTab = null;

        camera3D = null;
    }


	protected override void Update()
	{
		base.Update();
		Input_Update();
	}
	
	private int GetPanelDepth()
	{
		return (panel == null) ? 0 : panel.depth;
	}

	/// <summary>
	/// Returns the rank-index difference, which is negative when the left row ranks first; e.g. 3
	/// against 7 gives -4.
	/// </summary>
	private int CompareLines(Transform _left, Transform _right)
	{
		RankingLineWidget leftWidget = _left.GetComponent<RankingLineWidget>();
		RankingLineWidget rightWidget = _right.GetComponent<RankingLineWidget>();

		return leftWidget.GetRankIndex() - rightWidget.GetRankIndex();
	}

	/// <summary>
	/// Hides the body of the old tab before storing and showing the new one. NONE hides and shows
	/// nothing.
	/// </summary>
	private void SetTab(ETab value)
	{
		switch(tab)
		{
		case ETab.FRIENDS: friendsBody.Hide(); break;
		case ETab.PLAYERS: leaderboardBody.Hide(); break;
		case ETab.DAILY_MISSIONS: DailyMissionsHideBody(); break;
		case ETab.LEAGUES: LeaguesHideBody(); break;
		}

		tab = value;

		switch(tab)
		{
		case ETab.FRIENDS: 
			friendsBody.Show(GetPanelDepth()); 
			break;
		case ETab.PLAYERS: 
			leaderboardBody.Show(GetPanelDepth());
			// The players tab also turns off the league conditions under leagueConditionsAnchorGO.
			PopupLeagues.EnableConditions(leagueConditionsAnchorGO, false);
			break;
		case ETab.DAILY_MISSIONS: DailyMissionsShowBody(); break;
		case ETab.LEAGUES: LeaguesShowBody(); break;
		}
		
	}
	
	private bool AreCurrencyVisibleInTab(ETab tab)
	{
		return tab == ETab.DAILY_MISSIONS;
	}

	/// <summary>
	/// Returns null for NONE, and also when the optional daily-missions or leagues body is
	/// unassigned.
	/// </summary>
	private RankingsPopupTabBody GetTabBody(ETab tab)
	{
		RankingsPopupTabBody result = null;

		switch(tab)
		{
		case ETab.FRIENDS: result = friendsBody; break;
		case ETab.PLAYERS: result = leaderboardBody;  break;
		case ETab.DAILY_MISSIONS: result = dailyMissionsBody; break;
		case ETab.LEAGUES: result = leaguesBody; break;
		}

		return result;
	}



	/// <summary>
	/// A response is applied only if the matching tab, and for the players tab the matching
	/// sub-tab, is still showing. A late reply for a tab the user has left therefore leaves the
	/// current rows alone.
	/// </summary>
	private void OnLeaderboardResponse(string action, JSONNode result)
	{	
		switch(action)
		{
		case "/api/leaderboard/global":
			if(tab == ETab.PLAYERS && leaderboardBody.GetSubTab() == LeaderboardBody.ESubTab.GLOBAL)
			{
				loadingSprite.SetActive(false);
				RefreshRankingLines(result);
				leaderboardBody.SetRank((string)result["rank"]);
			}
			break;
			
		case "/api/leaderboard/local":
			if(tab == ETab.PLAYERS && leaderboardBody.GetSubTab() == LeaderboardBody.ESubTab.REGION)
			{
				loadingSprite.SetActive(false);
				RefreshRankingLines(result);
				leaderboardBody.SetRank((string)result["rank"]);
			}
			break;

		case "/api/leaderboard/friends":
			if(tab == ETab.FRIENDS)
			{
				Debug.Log(result.ToString());
				RefreshRankingLines(result);
				HideLoading();
			}
			break;
		}
	}

	private void OnLeaderboardResponseError(string action, JSONNode result)
	{	
		// Every error hides the spinner, whatever the endpoint.
		loadingSprite.SetActive(false);

		switch(action)
		{
		case "/api/leaderboard/global":

			break;
		}
	}

	public void HideAllRankingLines()
	{
		foreach(RankingLineWidget line in rankingLines)
		{
			line.gameObject.SetActive(false);
		}
		
		// With the size at zero, UpdateRankingLinesVisibility touches no rows.
		leaderboardSize = 0;
	}

	/// <summary>
	/// Builds the rows from the response's "current" array. Each player is looked up in the
	/// "starting" array to pass their earlier position to the row.
	/// </summary>
	void RefreshRankingLines(JSONNode result)
		{  
				Debug.Log("RefreshRankingLines");
		rankingLinePrefab.SetActive(true);

		Debug.Log(result.ToString());
		
		JSONArray	updatedLeaderboard = result["current"].AsArray;
		JSONArray	startingLeaderboard = result["starting"].AsArray;
        
        
		int leaderboardCount = updatedLeaderboard.Count;
		leaderboardSize = leaderboardCount;
		int startingLeaderboardCount = startingLeaderboard.Count;

		// Ends up as the local player's row index, which drives the scroll below; it stays -1 if
		// that player is never found.
		int currentUserIndex = -1; 

		string current_uid = InstanceManager.RequestNetwork.i_uid.ToString();

		List<JSONNode> players = new List<JSONNode>();

		for(int index = 0; index < leaderboardCount; ++index)
		{
			string recovered_uid = updatedLeaderboard[index]["uid"];
			if(recovered_uid == current_uid)
			{
				currentUserIndex = index;
			}
			players.Add(updatedLeaderboard[index]);
		}

		// if I'm not in the direct leaderboard, i'll insert my own player in the proper position of my elo value
		if(currentUserIndex == -1)
		{
			long currentElo = InstanceManager.MyUserData.elo;
			// Makes a synthetic entry from local user data, using elo as the score.
			JSONClass	currentUserJSON = new JSONClass();
			currentUserJSON["uid"]          = InstanceManager.RequestNetwork.i_uid.ToString();
			currentUserJSON["totalLoss"]    = InstanceManager.MyUserData.totalLosses.ToString();
			currentUserJSON["name"]         = InstanceManager.MyUserData.userName;
			currentUserJSON["score"]        = currentElo.ToString();
			currentUserJSON["mostUsedShip"] = InstanceManager.MyUserData.currentShip.type;
			currentUserJSON["startingElo"]  = "0";
			currentUserJSON["totalWin"]     = InstanceManager.MyUserData.totalWins.ToString();
			currentUserJSON["countryCode"]  = InstanceManager.MyUserData.country;

			if(leaderboardCount > 0)
			{
				// Inserts the entry before the first one whose score is at or below the player's
				// elo. E.g. with scores 900, 800, 700 and an elo of 800, the player goes in at
				// index 1, ahead of the tied entry.
				for(int insertIndex = 0; insertIndex < leaderboardCount; ++insertIndex)
				{
					JSONNode current = updatedLeaderboard[insertIndex];
					long elo = current["score"].AsLong;
					if(elo <= currentElo)
					{
						players.Insert(insertIndex, currentUserJSON);
						break;
					}
				}
			}
			// The count is unchanged when the list is empty or every score is higher, so the
			// player is appended last.
			if(players.Count == leaderboardCount)
			{
				players.Add(currentUserJSON);
			}
		}

		leaderboardCount = players.Count;

		for(int index = 0; index < leaderboardCount; ++index)
		{
			// Creating and updating the line.
			RankingLineWidget line = null;

			// Rows are pooled: existing widgets are reused and reactivated, and new ones are
			// cloned under playersGrid only when this list is longer than any before.
			if(index < rankingLines.Count)
			{
				line = rankingLines[index];
				line.gameObject.SetActive(true);
			}
			else
			{
				GameObject	newGO = NGUITools.AddChild(playersGrid, rankingLinePrefab);

				if( newGO != null)
				{
					line = newGO.GetComponent<RankingLineWidget>();
					rankingLines.Add(line);
				}
			}

			if( line != null)
			{
				// Searching ranking delta.
				int startingIndex = -1;
				string recovered_uid = players[index]["uid"];
				// The search stops at the first uid match; startingIndex stays -1 for a player
				// absent from the starting list.
				for ( int searchIndex = 0; searchIndex < startingLeaderboardCount && startingIndex == -1;   ++searchIndex )
				{
					string search_uid = startingLeaderboard[searchIndex]["uid"];
					if(recovered_uid == search_uid)
					{
						startingIndex = searchIndex;
					}
				}

				LeaderboardBody.ESubTab subTab = leaderboardBody.GetSubTab();

				// The first flag is true only on the players tab's global sub-tab, the second only
				// on the friends tab.
				line.SetInfo(players[index], index, startingIndex, 
				             tab == ETab.PLAYERS && subTab == LeaderboardBody.ESubTab.GLOBAL,
				             tab == ETab.FRIENDS);

				// Finds the local row again by uid, which also covers the synthetic entry, and
				// passes its score to leaderboardBody.SetElo.
				if(line.uid == InstanceManager.RequestNetwork.i_uid)
				{
					currentUserIndex = index;
					leaderboardBody.SetElo(players[index]["score"]);
				}

			}
		}

		// Deactivates surplus pooled rows left over from a longer earlier list.
		for( ; leaderboardCount < rankingLines.Count;  ++leaderboardCount)
			{
			rankingLines[leaderboardCount].gameObject.SetActive(false);
			}
		grid.Reposition();

		rankingLinePrefab.SetActive(false);

		scroll.ResetPosition();

		// Aims to put the local row about a third of the way down the panel. E.g. index 20, cell
		// height 80 and panel height 600 give 1600 - 200 = 1400. Zero or below, as near the top or
		// at -1, keeps the reset position.
		float scrollPosition = currentUserIndex * grid.cellHeight - (scroll.panel.height /3);
        
		if(scrollPosition > 0)
		{
			scroll.MoveRelative( Vector3.up * scrollPosition);
		}
		scroll.RestrictWithinBounds(true);

		 
	}

	/// <summary>
	/// Turns off rows farther than rankingLineDistances from the anchor, but the first and last
	/// rows are forced on. It relies on leaderboardSize not exceeding rankingLines.Count, which
	/// RefreshRankingLines ensures.
	/// </summary>
	public void UpdateRankingLinesVisibility()
	{
		for(int index = 0; index < leaderboardSize; ++index)
		{
			float dist = Vector3.Distance(anchor.transform.position, rankingLines[index].transform.position);
			rankingLines[index].gameObject.SetActive( ( dist < rankingLineDistances)); 
		}

		if(leaderboardSize >0)
		{
			rankingLines[0].gameObject.SetActive(true);
			rankingLines[leaderboardSize-1].gameObject.SetActive(true);
		}
	}


	public void OnHangarBtn()
	{
		// Closes the popup before handing over to the city UI's hangar.
		touchControllerEnabled = true;
		Close(false); 
		cityUI.OnHangarBtn(); 
	}

	public void OnFightBtn()
	{
		Input_OnFightBtnClicked();
	}


	/// <summary>
	/// Outside Normal mode, or with leagues off, the fight always goes ahead.
	/// </summary>
	private void ProcessFightBtnClicked()
	{
		bool goFight = true;

		if ( mode == EMode.Normal
		  && InstanceManager.Config.UseLeagues())
		{
			LeaguesManager.LeagueData data = InstanceManager.LeaguesManager.GetLeagueData();
			if ( data.state == LeaguesManager.EState.FIGHTING_IN_A_LEAGUE 
			  || data.state == LeaguesManager.EState.YOU_NEED_TO_FIGHT_PVP )
			{
				// A timeOver of 0 skips the check. Otherwise the fight is refused with a warning
				// popup when 300 or less remains; e.g. timeOver 1000 at server time 800 leaves
				// 200, so the warning shows.
				if(data.timeOver!=0)
				{					
					float timeToEndLeague = (float)(data.timeOver - InstanceManager.RequestNetwork.GetServerTime());
					timeToEndLeague = Mathf.Max(0, timeToEndLeague);				
					goFight = timeToEndLeague > 300f; // 5 Min
				}
			}
		}

		if ( goFight ) {

			cityUI.OnFightBtn();
		}
		else
		{
			PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessage();
			SSString titleSSS = SSString.GetSSStringTemp(0);
			SSString messageSSS = SSString.GetSSStringTemp(1);
			titleSSS.Tid = "TID_PVP_LEAGUE_ALMOST_OVER_WARNING_NAME";
			messageSSS.Tid = "TID_PVP_LEAGUE_ALMOST_OVER_WARNING_DESC";

			popup.SetupMessage(titleSSS, messageSSS);

			InstanceManager.PopupManager.EnqueuePopup(popup);
		}
	}
	

	#region dailyMissions
	
	private void DailyMissionsShowBody()
	{
		if (dailyMissionsBody != null)
		{
			dailyMissionsBody.Show(GetPanelDepth());
		}
	}
	
	private void DailyMissionsHideBody()
	{
		if (dailyMissionsBody != null)
		{
			dailyMissionsBody.Hide();
		}
	}	
	
	#endregion
	
	
	#region leagues
	private void LeaguesCancelFeature()
	{
		if ( leaguesTab != null )
		{
			NGUITools.SetActiveSelf(leaguesTab.gameObject, false);
		}
		
		if ( leaguesBody != null )
		{
			NGUITools.SetActiveSelf(leaguesBody.gameObject, false);
		}
	}
	
	/// <summary>
	/// The leagues body is set up on every show, unlike the other bodies, which are set up once in
	/// Awake.
	/// </summary>
	private void LeaguesShowBody()
	{
		if (leaguesBody != null)
		{
			leaguesBody.Setup(this);
			leaguesBody.Show(GetPanelDepth());
		}
	}
	
	private void LeaguesHideBody()
	{
		if (leaguesBody != null)
		{
			leaguesBody.Hide();
		}
	}


	#endregion

	
	private void SetLoadingIsVisible(bool _value){
		if (loadingSprite != null){
			loadingSprite.SetActive(_value);
		}
	}
	
	public override void OnBackPressed ()
	{
		// The back button closes the popup only when the base popup allows it.
		if(m_bCanBeClosedWIthBackButton)
		{
			OnCloseBtn();
		}
	}

	public void OnCloseBtn()
	{
		// Turns the camera back on before closing and drops the reference, so ExtendedClose does
		// not do it a second time.
		if (camera3D != null)
		{
			camera3D.enabled = true;
			camera3D = null;
		}
		Close(false);
		
		// Cached league info is reset only when it exists and its state is MAINTENANCE.
		if ( InstanceManager.LeaguesManager.IsInfoAvailable())
		{
			if ( InstanceManager.LeaguesManager.GetLeagueData().state == LeaguesManager.EState.MAINTENANCE)
			{
				InstanceManager.LeaguesManager.ResetInfo();
			}
		}
	}
	
	/// <summary>
	/// Also reached on closes that bypass OnCloseBtn, so it restores the camera and the top UI as
	/// well.
	/// </summary>
	protected override void ExtendedClose ()
	{
		base.ExtendedClose ();
		
		if (camera3D != null)
		{
			camera3D.enabled = true;
			camera3D = null;
		}
		if (topUI != null)
		{
			topUI.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// The close button's enabled state is the inverse of _value. The lock also goes to
	/// UISceneController and to the current tab's body.
	/// </summary>
	private void SetIsLocked(bool _value)
	{
		bool locked = !_value; 

		if(_value)
		{
			UISceneController.Instance.LockUI();
		}
		else
		{
			UISceneController.Instance.UnlockUI();
		}

		if (closeBtn != null)
		{
			closeBtn.isEnabled = locked;
		}
		
		RankingsPopupTabBody tabBody = GetTabBody(tab);
		if (tabBody != null)
		{
			tabBody.SetIsLocked(_value);
		}
	}
	
	/// <summary>
	/// Leaves the previous mode first, unlocking and for TeachFight hiding the tutorial arrow, then
	/// enters the new one. TeachFight also sets the current tab body's fight button to its
	/// arrow-pointed state.
	/// </summary>
	public void SetMode(EMode _value)
	{
		EMode modeLast = mode;
		switch (mode)
		{
		case EMode.Locked:
			SetIsLocked(false);
			break;
		case EMode.TeachFight:
			SetIsLocked(false);
			UISceneController.Instance.HideTutorialArrow();
			break;
		}
		mode = _value;
		switch (mode)
		{
		case EMode.Locked:
			SetIsLocked(true);
			break;
		case EMode.TeachFight:
			if (modeLast != mode)
			{
				SetIsLocked(true);
			}
			
			RankingsPopupTabBody tabBody = GetTabBody(tab);
			if (tabBody != null)
			{
				tabBody.SetFightButtonState(RankingsPopupTabBody.EFigthButtonState.ArrowPointed);
			}
			break;
		}
	}

	public void ShowLoading()
	{
		SetLoadingIsVisible(true);
	}

	public void HideLoading()
	{
		SetLoadingIsVisible(false);
	}

	public bool IsLoadingOn()
	{
		// Reports false when no spinner is assigned.
		return (loadingSprite != null) ? loadingSprite.activeSelf : false;
	}
	
#region Input
	/// <summary>
	/// Skips tab objects that are null or have no UIToggle. Registering the same toggle twice would
	/// throw from Dictionary.Add.
	/// </summary>
	private void Input_AddTab(ETab _tab, GameObject _tabGO)
	{
		UIToggle newToggle = null;
		if (_tabGO != null)
		{
            newToggle = _tabGO.GetComponent<UIToggle>();
		}
        if (newToggle != null)
        {
			if (toggles == null)
			{
				toggles = new Dictionary<UIToggle, ETab>();
			}
			toggles.Add(newToggle, _tab);
			// Clicks do not flip the toggle by themselves; Input_Update sets the values on the
			// next frame.
			newToggle.toggleWhenClicked = false;
			newToggle.onClicked = Input_OnToggleClicked;
		}
	}
	
	private void Input_OnFightBtnClicked()
	{
		// Only records the press; ProcessFightBtnClicked runs on the next Update.
		fightBtnClicked = true;
	}
	
	private void Input_Update()
	{
		// A fight press takes priority and discards any pending tab click.
		if (fightBtnClicked)
		{
			ProcessFightBtnClicked();
			fightBtnClicked = false;
			toggleClicked = null;
		}
		else if (toggleClicked != null)
		{
			// Turns off the old tab's toggle, turns on the clicked one and switches the body. The
			// top UI shows only on the daily-missions tab.
			UIToggle currentToggle = Input_TabToToggle (tab);
			if (currentToggle != null)
			{
				currentToggle.value = false;
			}

			ETab newTab = Input_ToggleToTab(toggleClicked);
			Debug.Log ("Tab clicked " + newTab);
			toggleClicked.value = true;
			SetTab(newTab);
			if (topUI != null)
			{
				topUI.gameObject.SetActive(AreCurrencyVisibleInTab(newTab));
			}
			toggleClicked = null;
		}
		
	}

	private ETab Input_ToggleToTab(UIToggle _value)
	{
		// Unregistered toggles map to NONE.
		ETab result = ETab.NONE;
		if (toggles != null && toggles.ContainsKey (_value))
		{
			result = toggles[_value];
		}
		return result;
	}
	
	/// <summary>
	/// Linear search; returns null when no toggle is registered for the tab, as for NONE.
	/// </summary>
	private UIToggle Input_TabToToggle(ETab _value)
	{
		UIToggle result = null;
		if (toggles != null)
		{
			foreach (KeyValuePair<UIToggle, ETab> pair in toggles) {
				if (pair.Value == _value)
				{
					result = pair.Key;
					break;
				}
			}
		}
		return result;
	}
	
	private void Input_OnToggleClicked(UIToggle _value)
	{
		ETab newTab = Input_ToggleToTab(_value);
		// A click on the tab already shown is ignored without a sound. A second click before the
		// next Update replaces the first.
		if (newTab != this.tab)
		{
			toggleClicked = _value;
			InstanceManager.AudioManager.PlayClip("sfx/Click_B");
		}
	}
	#endregion
}
