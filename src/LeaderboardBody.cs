/*
 * Runs a global and regional leaderboard tab. subTab remembers which sub-tab is selected: the
 * toggle handlers change it, and Show applies it again. Applying a sub-tab hides the ranking
 * lines, resets the rank to "--", shows the player's elo, shows loading and sends the matching
 * leaderboard request through RequestNetwork.
 */
using System;
using SimpleJSON;
using UnityEngine;


public class LeaderboardBody : RankingsPopupTabBody , EventListener
{
    public enum ESubTab
    {
        NONE, GLOBAL, REGION
    }

	public GameObject topPlayerOptions;
	public GameObject yourPositionPanel;
	public UILabel rankValue;
	public UILabel eloValue;
	public UITexture regionFlag;
	public VALLARAButton goToHangarBtn;
	public VALLARAButton fightBtn;
	/// <summary>
	/// Starts as NONE, so Show applies neither sub-tab until a toggle handler sets one.
	/// </summary>
	private ESubTab subTab;

    bool beingShown;

	public RankingsPopup rankingsPopup;

	public void Start()
	{
		// When a flag exists for the player's country, it is sized pixel-perfect and then scaled
		// to 0.6; otherwise the flag widget is disabled.
		Texture2D flag = MyUtils.GetFlagTexture(InstanceManager.MyUserData.country);
        if(flag != null)
        {
            regionFlag.enabled = true;
            regionFlag.mainTexture = flag;
            regionFlag.MakePixelPerfect();
            regionFlag.transform.localScale = Vector3.one * 0.6f;
        }
        else
        {
            regionFlag.enabled = false;
        }

        SetFightButton(fightBtn);
	}


    public override void OnDestroy()
    {
        base.OnDestroy();
	    topPlayerOptions = null;
	    yourPositionPanel = null;
	    rankValue = null;
	    eloValue = null;
	    regionFlag = null;
	    goToHangarBtn = null;
	    fightBtn = null;
    }


    void Update()
	{
		if (rankingsPopup.roomsScrollPanelBack.activeSelf)
		{
			rankingsPopup.UpdateRankingLinesVisibility();
		}
	}

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
    }

    public ESubTab GetSubTab()
	{
		return subTab;
	}

	public override void Show(int _panelDepth)
    {
        // Set before the sub-tab switch, since SetGlobalTap and SetRegionTab do nothing while it
        // is false.
        beingShown = true;
        base.Show(_panelDepth);
		topPlayerOptions.SetActive(true);
		switch(subTab)
		{
		case ESubTab.GLOBAL:
			SetGlobalTap();
			break;
		case ESubTab.REGION:
			SetRegionTab();
			break;
		}
		rankingsPopup.roomsScrollPanelBack.SetActive(true);
		yourPositionPanel.SetActive(true);
	}

	public void OnGlobalTab()
	{
		// UIToggle.current is the toggle firing the event. Events for toggles being switched off
		// are ignored, so only the newly selected tab acts.
		if(!UIToggle.current.value)
			return;

		subTab = ESubTab.GLOBAL;
		SetGlobalTap();
	}
	public void SetGlobalTap()
	{
        Debug.Log("OnGlobalTab");
        // Acts only while shown and while GLOBAL is the current sub-tab. Without a network
        // instance it hides loading instead.
        if (beingShown && subTab == ESubTab.GLOBAL) {
		
			rankingsPopup.HideAllRankingLines();
			SetRank("--");
			SetElo(InstanceManager.MyUserData.elo.ToString());
			RequestNetwork requestNetwork = InstanceManager.RequestNetwork;
			if(requestNetwork != null)
			{
                ShowLoading();
				requestNetwork.RequestGlobalLeaderboard();
			}else {
				HideLoading ();
			}
		}
	}

	public void SetRegionTab()
	{
		// Same guard as the global tab, but with no else branch to hide loading when there is no
		// network instance.
		if(beingShown && subTab == ESubTab.REGION)
		{
			rankingsPopup.HideAllRankingLines();
			SetRank("--");
			SetElo(InstanceManager.MyUserData.elo.ToString());
            RequestNetwork requestNetwork = InstanceManager.RequestNetwork;
			if(requestNetwork != null)
			{
                ShowLoading();
				requestNetwork.RequestRegionLeaderboard(String.Empty);
			}
		}
	}

	public void SetSubTab()
    {

    }

	public void OnRegionTab()
	{
		if(!UIToggle.current.value)
			return;

        subTab = ESubTab.REGION;
        SetRegionTab();
    }


    public void SetRank(string rank)
    {
        rankValue.text = rank;
    }

    public void SetElo(string elo)
    {
        eloValue.text = elo;
    }

    public override void Hide()
    {
        beingShown = false;
        base.Hide();
        topPlayerOptions.SetActive(false);
		rankingsPopup.HideAllRankingLines();
        rankingsPopup.roomsScrollPanelBack.SetActive(false);
		yourPositionPanel.SetActive(false);
    }

	/// <summary>
	/// The hangar button is disabled while the tab is locked and enabled again when it is unlocked.
	/// </summary>
	public override void SetIsLocked(bool _value)
	{
		base.SetIsLocked(_value);
		if(goToHangarBtn != null)
			goToHangarBtn.isEnabled = !_value;
	}
}
