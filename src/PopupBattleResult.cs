/*
 * Shows the defeat summary after a battle: the PvE consolation currency if there is any, a fixed
 * defeat title and text, and up to three most-used rooms for the player and for the enemy.
 * ExternalViewUI has to be set before OK is pressed, because the click handler closes the popup
 * and ends the battle through it. The handler added in SetPopup is removed again in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupBattleResult : Popup 
{	
	const float 		TRANSITION_DURATION 		= 0.5f;
	
	public 	UISprite	blackFade;
	public 	GameObject	back;
	
	public 	UILabel		title;
	public 	UILabel		text;
	
	public 	UILabel		softLabel;
	public 	UISprite	softIcon;
	
	public 	UILabel		premiumLabel;
	public 	UISprite	premiumIcon;
	
	public 	UILabel		mostUsedText;
	public 	UILabel		enemyMostUsedText;
	
	public	GameObject	okBtn;
	public	UISprite	okBtnSprite;
	public	UILabel		okLabel;
	
	public	GameObject	mostUsedRoot;
	public	GameObject	enemyMostUsedRoot;
	public	GameObject	iconPrefab;
	ExternalViewUI		externalViewUI		= null;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		UIEventListener.Get(okBtn).onClick -= OnClosePopupBattleResult;
		
		externalViewUI	= null;
		iconPrefab		= null;
	}
	
	public void SetPopup(Dictionary<RoomData, int> roomsUsage, Dictionary<RoomData, int> enemyUsage)
	{
		Transaction transaction = null;
		
		// Outside PVP the reward for losing a PvE battle is looked up; in PVP, or when no reward
		// exists, the currency icons and labels are hidden.
		if(InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP)
		{
			transaction = InstanceManager.WorldMapManager.GetRewardBattlePvEAfterLoosing();
		}
		
		if(transaction != null)
		{
			softLabel.text		= transaction.GetOriginalSoftCurrency().ToString();
			premiumLabel.text	= transaction.GetOriginalPremiumCurrency().ToString();
		}
		else
		{
			softIcon.gameObject.SetActive(false);
			softLabel.gameObject.SetActive(false);
			
			premiumIcon.gameObject.SetActive(false);
			premiumLabel.gameObject.SetActive(false);
		}

		title.Tid 		= "TID_BATTLE_SUMMARY_DEFEAT_TITLE";
		text.Tid 		= "TID_BATTLE_SUMMARY_DEFEAT_DESC";
		
		SetMostUsedRooms(roomsUsage, mostUsedRoot, 110);
		SetMostUsedRooms(enemyUsage, enemyMostUsedRoot, -110);
		
		// Hidden only after the icons are built, since it serves as their template and as the size
		// reference for room prefabs.
		iconPrefab.SetActive(false);

		UIEventListener.Get(okBtn).onClick += OnClosePopupBattleResult;
		okBtn.SetActive(true);
	}
	
	/// <summary>
	/// Runs three times. Each pass finds the room with the highest usage, removes it from the
	/// dictionary and adds its icon under root, so the caller's dictionary loses those entries.
	/// Ties go to the first key met in enumeration order, and nothing more is added once the
	/// dictionary is empty.
	/// </summary>
	private void SetMostUsedRooms(Dictionary<RoomData, int> roomsUsage, GameObject root, float disp)
	{
		for (int i = 0; i < 3; ++i)
		{
			int currMax = -1;
			RoomData theRoom = null;
			
			foreach (RoomData room in roomsUsage.Keys)
			{
				if (roomsUsage[room] > currMax)
				{
					currMax = roomsUsage[room];
					theRoom = room;
				}
			}
			
			if (currMax != -1)
			{
				roomsUsage.Remove(theRoom);
				GetRoomIcon(theRoom, root);
			}
		}
	}

	/// <summary>
	/// Special rooms get an instance of iconPrefab showing the loaded texture at pixel-perfect
	/// size, and null is returned even then. Other rooms instantiate their own prefab, placed and
	/// scaled to fit iconPrefab's texture box.
	/// </summary>
	private GameObject GetRoomIcon(RoomData rd, GameObject root)
	{
		string iconName = rd.definition.Get("iconName");
		
		if (rd.IsSpecial())
		{
			GameObject icon = NGUITools.AddChild(root, iconPrefab);
			
			UITexture roomIconTexture = icon.GetComponent<UITexture>();
			
			UnityEngine.Object iconAsset = InstanceManager.AssetLoader.Load(iconName);
			
			if(iconAsset != null)
			{
				roomIconTexture.mainTexture = (iconAsset as Texture2D);
			}
  
		
			roomIconTexture.MakePixelPerfect();
					
			return null;
		}
		else
		{
			GameObject iconRoomPrefab = InstanceManager.AssetLoader.Load(iconName) as GameObject;
			
			if (iconRoomPrefab == null)
			{
				Debug.Log("Doesn't exist room: " + iconName);
				return null;
			}
		
			GameObject iconRoom = NGUITools.AddChild(root, iconRoomPrefab);
			
			UITexture uiTexture = iconPrefab.GetComponent<UITexture>();
			
			iconRoom.transform.localPosition = uiTexture.transform.localPosition;
			Rect rect = MyUtils.GetContainerRect(iconRoom, false);
			float xScale = rect.width - uiTexture.width;
			float yScale = rect.height - uiTexture.height;
			
			float multiply = 1.0f;
			
			// Scales by the axis that overflows the box more: a 200 by 100 room in a 100 by 100
			// box overflows by 100 and 0, so the scale is 100 / 200 = 0.5.
			if (xScale > yScale)
			{
				multiply = uiTexture.width / rect.width;
			}
			else
			{
				multiply = uiTexture.height / rect.height;
			}
			
			iconRoom.transform.localScale = Vector3.one * multiply;
			
			// Puts the room prefab's widgets at the template texture's depth so they draw in the
			// same layer as the icons.
			MyUtils.AddDepth(iconRoom, (uiTexture.depth), true);
			
			iconRoomPrefab = null;
			return iconRoom;
		}
	}
	
	private void OnClosePopupBattleResult(GameObject go)
	{
		Close(false);
		
		externalViewUI.EndBattle();
	}

	// Properties
	public ExternalViewUI ExternalViewUI
	{
		get
		{
			return externalViewUI;
		}
		set
		{
			externalViewUI = value;
		}
	}
}
