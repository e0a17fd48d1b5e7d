using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tells the player, once, about each feature that opened while they played: room packs in the
/// shop, the arena, the tavern and the fleet. The lines seen locked and the lines already told are
/// kept in PlayerPrefs.
/// </summary>
public class TeaserPopupManager
{
	private const string KEY_TEASER_SHOWN = "TeaserPopup.Shown.";
	private const string KEY_TEASER_SEEN_LOCKED = "TeaserPopup.SeenLocked.";

	private static readonly PopupTeaserUI.ELineType[] LINE_TYPES =
	{
		PopupTeaserUI.ELineType.SystemPack,
		PopupTeaserUI.ELineType.PirateArena,
		PopupTeaserUI.ELineType.Tavern,
		PopupTeaserUI.ELineType.Fleet
	};

	public static bool IsLineUnlocked(PopupTeaserUI.ELineType _type)
	{
		FlowManager flowManager = InstanceManager.FlowManager;
		switch(_type)
		{
			case PopupTeaserUI.ELineType.SystemPack:
				return flowManager.IsShopUnlocked();
			case PopupTeaserUI.ELineType.PirateArena:
				return flowManager.IsButtonUnlocked(UIMonoBehaviour.EButtonSceneId.Arena);
			case PopupTeaserUI.ELineType.Tavern:
				return flowManager.IsButtonUnlocked(UIMonoBehaviour.EButtonSceneId.Tavern);
			case PopupTeaserUI.ELineType.Fleet:
				return InstanceManager.Config.UseFleetManagement() && flowManager.IsFleetUnlocked();
			default:
				return false;
		}
	}

	private static bool HasLineBeenShown(PopupTeaserUI.ELineType _type)
	{
		return PlayerPrefs.GetInt(KEY_TEASER_SHOWN + _type, 0) != 0;
	}

	/// <summary>
	/// A line is new when it is open now, was seen locked before and has not been told yet.
	/// </summary>
	private static bool IsLineNew(PopupTeaserUI.ELineType _type)
	{
		if(!IsLineUnlocked(_type))
		{
			PlayerPrefs.SetInt(KEY_TEASER_SEEN_LOCKED + _type, 1);
			return false;
		}

		return PlayerPrefs.GetInt(KEY_TEASER_SEEN_LOCKED + _type, 0) != 0 && !HasLineBeenShown(_type);
	}

	/// <summary>
	/// The popup shows when no tutorial runs and some feature has opened since it last showed.
	/// </summary>
	public bool NeedsToShowPopup()
	{
		if(InstanceManager.FlowManager.IsATutorialRunning())
		{
			return false;
		}

		bool newLine = false;
		for(int i = 0; i < LINE_TYPES.Length; i++)
		{
			// Every line is looked at, so the locked ones are all noted.
			if(IsLineNew(LINE_TYPES[i]))
			{
				newLine = true;
			}
		}

		return newLine;
	}

	/// <summary>
	/// The popup with every line (the open ones can be pressed) as a task done when it closes; the
	/// open lines count as told.
	/// </summary>
	public Task GetTeaserPopupTask()
	{
		PopupTeaserUI popup = InstanceManager.PopupFactory.GetPopupTeaser();
		if(popup == null)
		{
			InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.notOpennedByNoInfo);
			return null;
		}

		List<PopupTeaserUI.ELineType> lines = new List<PopupTeaserUI.ELineType>(LINE_TYPES);
		popup.Setup(lines);

		for(int i = 0; i < LINE_TYPES.Length; i++)
		{
			if(IsLineUnlocked(LINE_TYPES[i]))
			{
				PlayerPrefs.SetInt(KEY_TEASER_SHOWN + LINE_TYPES[i], 1);
			}
		}

		return InstanceManager.TaskManager.GetOpenPopupTask(popup);
	}
}
