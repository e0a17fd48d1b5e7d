/*
 * Keeps a fight button in step with a state. SetIsLocked and SetFightButtonState change the state,
 * SetFightButton attaches the button, and both paths apply the state, so they can be called in
 * either order.
 */
using UnityEngine;

public class RankingsPopupTabBody : PopupTabBody 
{
	public enum EFigthButtonState
	{
		None,
		Normal,
		Locked,
		ArrowPointed
	}
	public static EventDelegate.Callback OnFightBtn;
	protected EFigthButtonState fightButtonState;
	private VALLARAButton fightButton;
	public virtual void SetIsLocked(bool _value)
	{
		EFigthButtonState state = _value ? EFigthButtonState.Locked : EFigthButtonState.Normal;
		SetFightButtonState(state);
	}

	public void SetFightButtonState(EFigthButtonState _state)
	{
		// Setting the same state again does nothing, so the arrow placement for ArrowPointed runs
		// only when the state changes.
		if (fightButtonState != _state)
		{
			fightButtonState = _state;
			ApplyFightButtonState();
		}
	}
	
	protected void SetFightButton(VALLARAButton _button)
	{
		fightButton = _button;
		ApplyFightButtonState();
	}


	private void ApplyFightButtonState()
	{
		if (fightButton != null)
		{
			// None, which is the field's default value, has no case here and leaves the button as
			// it is.
			switch (fightButtonState)
			{
			case EFigthButtonState.Normal:
				fightButton.isEnabled = true;
				break;
			case EFigthButtonState.Locked:
				fightButton.isEnabled = false;
				break;
			// Shows the tutorial arrow at the button's world position and unlocks the button's
			// game object, as well as enabling the button.
			case EFigthButtonState.ArrowPointed:
				UISceneController.Instance.ShowTutorialArrow();
				UISceneController.Instance.SetTutorialArrowAtWorldPosition(fightButton.transform.position, fightButton.arrowAnchor, true);
				fightButton.isEnabled = true;
				UISceneController.Instance.UnlockGO(fightButton.gameObject, true);
	
				break;
			}
		}
	}
}
