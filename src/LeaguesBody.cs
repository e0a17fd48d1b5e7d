/*
 * Acts as the leagues tab of the rankings popup. Show instantiates a PopupLeagues child and starts
 * waiting for league info. Update then polls LeaguesManager every frame, showing a loading
 * indicator and requesting info when none is on the way. Once info is available, Update fills the
 * popup with a page chosen by the league state and wires up the fight button. After that it
 * refreshes the time left each frame, and the popup's forceReload flag restarts the wait. Hide
 * destroys the children, so the next Show builds a fresh popup.
 */
using UnityEngine;

public class LeaguesBody : RankingsPopupTabBody 
{
	public GameObject popupLeaguesPrefab;
	
	private PopupLeagues popupLeagues;
	
	/// <summary>
	/// True from each Show until LeaguesManager reports info available, and true again whenever the
	/// popup asks for a reload.
	/// </summary>
	private bool waitingForInfo;

	public override void OnDestroy()
	{
		base.OnDestroy ();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( popupLeagues != null )
		{
			if( waitingForInfo )
			{
				if( !IsLoadingOn() )
				{
					ShowLoading();
				}

				// A request is sent only when none is already incoming, so polling every frame
				// does not flood requests.
				if( !InstanceManager.LeaguesManager.IsInfoAvailable() )
				{
					if( !InstanceManager.LeaguesManager.IsInfoIncomming() )
					{
						InstanceManager.LeaguesManager.RequestInfo();
					}
				}
				else
				{
					waitingForInfo = false;

					if( IsLoadingOn() )
					{
						HideLoading();
					}

					LeaguesManager.LeagueData leagueData = InstanceManager.LeaguesManager.GetLeagueData();

					// States not listed here leave the popup as it was.
					switch( InstanceManager.LeaguesManager.GetState() )
					{
					// Clears the new-season flag and arms the "you are in X league" page to appear
					// on a later fetch.
					case LeaguesManager.EState.YOU_NEED_TO_FIGHT_PVP:
						popupLeagues.Populate_LeaguesInfo();
						InstanceManager.LeaguesManager.SetNewSeassonJustStarted( false );
						InstanceManager.LeaguesManager.SetShowYouAreInXLeaguePopup( true );
						break;

					case LeaguesManager.EState.FIGHTING_IN_A_LEAGUE:
						// Checked in order: a new season first, then a pending join page, and only
						// then the ranking or promotion page.
						if( InstanceManager.LeaguesManager.IsNewSeassonJustStarted() )
						{
							InstanceManager.LeaguesManager.SetNewSeassonJustStarted( false );
							popupLeagues.Populate_LeaguesInfo();
							InstanceManager.LeaguesManager.SetShowYouAreInXLeaguePopup( true );
						}
						else
						if( InstanceManager.LeaguesManager.IsShowYouAreInXLeaguePopup() )
						{
							InstanceManager.LeaguesManager.SetShowYouAreInXLeaguePopup( false );
							popupLeagues.Populate_JoinLeague( leagueData.leagueSku, leagueData.myScore );
						}
						else
						{
							LeaguesManager.ELeagueChange leagueChange = InstanceManager.LeaguesManager.IsLeagueChanged();
							// Any other change value populates nothing.
							if( leagueChange == LeaguesManager.ELeagueChange.NONE )
							{
								// Same league
								popupLeagues.Populate_Ranking( leagueData );
							}
							else
							if( leagueChange == LeaguesManager.ELeagueChange.PROMOTED )
							{
								popupLeagues.Populate_PromotionUp( leagueData.leagueSku, true );
							}
							else
							if( leagueChange == LeaguesManager.ELeagueChange.DEVOTED )
							{
								popupLeagues.Populate_PromotionUp( leagueData.leagueSku, false );
							}
						}
						break;

					case LeaguesManager.EState.LEAGUE_EXPIRED:
						popupLeagues.Populate_SessionEnd( 	leagueData.expiredLeagueSku, 
						                                 	leagueData.expiredSeasonSku, 
						                                 	leagueData.expiredSeasonPosition, 
						                                 	leagueData.expiredSeasonScore );
						break;

					case LeaguesManager.EState.MAINTENANCE:
						popupLeagues.Populate_MaintenancePage();
						break;
					}

					UBIButton fightButton = popupLeagues.GetFightButton();
					if( fightButton != null )
					{
						SetFightButton( fightButton );
					}
				}
			}

			if( !waitingForInfo )
			{
				popupLeagues.UpdateLeagueTimeLeft();

				// forceReload is consumed here and sends the next frame back into the fetch
				// branch.
				if( popupLeagues.forceReload )
				{
					popupLeagues.forceReload = false;
					waitingForInfo = true;
				}
			}
		}
	}
	
	public override void Show( int _panelDepth )
	{
		base.Show( _panelDepth );

		// Every Show fetches again, even when the popup instance is reused.
		waitingForInfo = true;

		if( popupLeagues == null )
		{
			GameObject newPopupLeagues = NGUITools.AddChild( gameObject, popupLeaguesPrefab );
			popupLeagues = newPopupLeagues.GetComponent<PopupLeagues>();
			popupLeagues.SetOnFightBtn( OnFightBtn );
		}
	}
	
	public override void Hide()
	{	
		// Completly clear and remove resources
		NGUITools.DestroyAllChildren( gameObject.transform, false );
		// Cleared because the child was destroyed; Update then does nothing until Show recreates
		// it.
		popupLeagues = null;

		base.Hide();
	}

	public UBIButton GetFightButton()
	{
		return ( popupLeagues != null ? popupLeagues.GetFightButton() : null );
	}
}
