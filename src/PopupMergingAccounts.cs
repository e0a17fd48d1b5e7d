/*
 * Asks the player whether to keep local or cloud progress when they differ. The labels are
 * localized through Tids in Start. Each button calls its callback and then closes.
 */
using UnityEngine;
using System;

public class PopupMergingAccounts : Popup
{
	public UILabel explanation;
	public UILabel cloudLabel;
	public UILabel localGameplayTime;
	public UILabel cloudGameplayTime;
	public UILabel localHighestTierShipName;
	public UILabel cloudHighestTierShipName;
	public UILabel localHighestTierShipValue;
	public UILabel cloudHighestTierShipValue;
	public UILabel cloudButtonLabel;
	public Action onKeepLocalButton;
	public Action onKeepCloudButton;

	protected override void Start()
	{
		// The back button is turned off so the player has to pick one side.
		m_bCanBeClosedWIthBackButton = false;
		explanation.Tid = "TID_UI_MERGE_ACCOUNTS_TEXT";
		explanation.SetUParamTid(0,"TID_UI_GOOGLE_PLAY");
		cloudLabel.Tid = "TID_UI_MERGE_ACCOUNTS_GAME_CENTER";
		cloudLabel.SetUParamTid(0,"TID_UI_GOOGLE_PLAY");
		cloudButtonLabel.Tid = "TID_UI_MERGE_ACCOUNTS_BUTTON_OVERWRITE";
		cloudButtonLabel.SetUParamTid(0,MyUtils.GetSocialPlatformTid());
	}

	public void OnKeepLocalButtonClick()
	{
        // With no callback assigned, the click does nothing and the popup stays open.
        if(this.onKeepLocalButton != null)
        {
            this.onKeepLocalButton();
			this.Close();
        }
	} 

	public void OnKeepCloudButtonClick()
	{
        if(this.onKeepCloudButton != null)
        {
            this.onKeepCloudButton();
			this.Close();
        }
	} 

}
