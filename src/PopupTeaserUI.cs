/*
 * Lists the teaser lines given to Setup and routes a tapped line's accept back through
 * OnButtonAccept. That method records a metric, closes the popup and opens the feature.
 * actionTaken records that an accept happened, so ExtendedClose reports a plain close metric only
 * when the popup was dismissed without one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The teaser popup: one line per feature (room packs, arena, tavern, fleet) with its title, text
/// and a button that takes the player there once it is open.
/// </summary>
public class PopupTeaserUI : Popup
{
	public enum ELineType
	{
		SystemPack,
		PirateArena,
		Tavern,
		Fleet
	}

	public GameObject linePrefab;
	public GameObject linesRoot;

	private bool actionTaken;

	public void Setup(List<ELineType> _lines)
	{
		// Without a prefab or a root, nothing is built.
		if(linePrefab == null || linesRoot == null)
		{
			return;
		}

		for(int i = 0; i < _lines.Count; i++)
		{
			ELineType type = _lines[i];
			GameObject lineGO = NGUITools.AddChild(linesRoot, linePrefab);
			TeaserLineWidget line = lineGO.GetComponent<TeaserLineWidget>();
			if(line != null)
			{
				// Text ids come from the enum name: Tavern gives TID_TEASER_TAVERN. The _TITLE id
				// is passed as an id, while the _DESC text is passed already localized.
				string tid = "TID_TEASER_" + type.ToString().ToUpperInvariant();
				line.Populate(this, type, tid + "_TITLE", Localization.Get(tid + "_DESC"), null, null, TeaserPopupManager.IsLineUnlocked(type));
			}
		}
	}

	public void OnButtonAccept(ELineType _type)
	{
		// Set first, so the close that follows is not reported as a plain close.
		actionTaken = true;
		Close();

		switch(_type)
		{
			case ELineType.SystemPack:
				InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.openSystemPack);
				InstanceManager.PopupManager.OpenShop("shop_category_6");
				break;

			case ELineType.PirateArena:
				InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.openPirateArena);
				EventManager.Instance.DispatchEvent(EventManager.EventName.CityUIGoToArena);
				break;

			case ELineType.Tavern:
				InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.openTavern);
				UISceneController.Instance.FlowStartGoingToScene(FlowManager.EScene.Tavern);
				break;

			case ELineType.Fleet:
				InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.openFleet);
				FleetUI fleetUI = InstanceManager.PopupFactory.GetPopupFleet();
				if(fleetUI != null)
				{
					// If the factory returns no fleet popup, nothing opens, though the metric has
					// already been sent.
					InstanceManager.PopupManager.EnqueuePopup(fleetUI);
				}
				break;
		}
	}

	public void OnClosePopup()
	{
		Close();
	}

	protected override void ExtendedClose()
	{
		base.ExtendedClose();
		if(!actionTaken)
		{
			InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.closed);
		}
	}
}
