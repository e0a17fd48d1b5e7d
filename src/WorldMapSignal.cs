using UnityEngine;

/// <summary>
/// A sign drawn on the world map or in a battle (a hazard's icon): the icon, an effect telling it
/// can be clicked, and in full mode its frame. A click goes to its delegate.
/// </summary>
public class WorldMapSignal : MonoBehaviour
{
	public delegate void OnClickDelegate(WorldMapSignal _signal);

	public UISprite icon;
	public GameObject clickableEffect;
	public GameObject fullModeRoot;

	private OnClickDelegate onClicked;

	public void Setup(string _iconName, bool _showClickableEffect, bool _showFullMode, OnClickDelegate _onClicked)
	{
		if(icon != null)
		{
			icon.spriteName = _iconName;
		}
		if(clickableEffect != null)
		{
			clickableEffect.SetActive(_showClickableEffect);
		}
		if(fullModeRoot != null)
		{
			fullModeRoot.SetActive(_showFullMode);
		}
		onClicked = _onClicked;
	}

	void OnClick()
	{
		if(onClicked != null)
		{
			onClicked(this);
		}
	}
}
