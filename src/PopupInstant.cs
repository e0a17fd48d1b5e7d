using UnityEngine;

/// <summary>
/// A popup that appears and goes at once, without the scale and fade tweens (the ship view).
/// </summary>
public class PopupInstant : Popup
{
	public GameObject closeButton;

	protected override UITweener PlayOpenAnimation()
	{
		transform.localScale = Vector3.one;
		OnOpenAnimationDone();
		return null;
	}

	protected override void PlayCloseAnimation()
	{
		OnCloseAnimationDone();
	}
}
