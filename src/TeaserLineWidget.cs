/*
 * Fills one row of a teaser popup with a title, optional icons, text and a button state, then
 * passes the row's accept click back to its owning popup along with the row's line type.
 */
using UnityEngine;

/// <summary>
/// Line widget within a TeaserPopup.
/// </summary>
public class TeaserLineWidget : MonoBehaviour {

	public UILabel tileLabel;
	public UISprite iconAtlasCitySprite;
	public UISprite iconAtlasGenericSprite;
	public UILabel textLabel;
	public VALLARAButton vallaraButton;
	[HideInInspector] public PopupTeaserUI.ELineType type;

	[HideInInspector] public PopupTeaserUI popupTeaserUI;

	public void Populate(PopupTeaserUI teaserUI, PopupTeaserUI.ELineType type, string titleTid, string text, string iconName_atlasGeneric, string iconName_atlasCity, bool buttonEnabled) {
		this.popupTeaserUI = teaserUI;
		this.type = type;
		this.tileLabel.Tid = titleTid;
		// A null or empty icon name hides that sprite; a given name only sets the sprite and does
		// not reactivate a hidden one.
		if(string.IsNullOrEmpty(iconName_atlasCity)) {
			iconAtlasCitySprite.gameObject.SetActive(false);
		} else {
			iconAtlasCitySprite.spriteName = iconName_atlasCity;
		}
		if(string.IsNullOrEmpty(iconName_atlasGeneric)) {
			iconAtlasGenericSprite.gameObject.SetActive(false);
		} else {
			iconAtlasGenericSprite.spriteName = iconName_atlasGeneric;
		}
		this.textLabel.text = text;
		this.vallaraButton.isEnabled = buttonEnabled;
	}

	public void OnButtonAccept() {
		// Clicks before Populate has set the popup do nothing.
		if(this.popupTeaserUI != null) {
			this.popupTeaserUI.OnButtonAccept(this.type);
		}
	}
}
