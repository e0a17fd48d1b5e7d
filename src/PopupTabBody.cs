/**
 * PopupTabBody.cs
 * This will be the base class for every body in the popup tab
 */

using UnityEngine;

public class PopupTabBody : MonoBehaviour 
{
	/// <summary>
	/// Set by Setup and cleared in OnDestroy. While it is null, the loading helpers do nothing and
	/// IsLoadingOn returns false.
	/// </summary>
	protected PopupTabsContainer popupTabsContainer;
	protected int panelDepth;

	public virtual void OnDestroy()
	{
		popupTabsContainer = null;
	}	

	public void Setup(PopupTabsContainer _popupTabsContainer)
	{
		popupTabsContainer = _popupTabsContainer;
	}

	/// <summary>
	/// The depth is stored for subclasses before the body is activated; Hide only deactivates it
	/// and keeps the stored depth.
	/// </summary>
	public virtual void Show(int _panelDepth)
	{
		panelDepth = _panelDepth;
		NGUITools.SetActiveSelf(gameObject, true);
	}

	public virtual void Hide()
	{
		NGUITools.SetActiveSelf(gameObject, false);
	}

	protected void ShowLoading()
	{
		if ( popupTabsContainer != null )
			popupTabsContainer.ShowLoading();
	}

	protected void HideLoading()
	{
		if ( popupTabsContainer != null )
			popupTabsContainer.HideLoading();
	}

	protected bool IsLoadingOn()
	{
		return (popupTabsContainer != null) ? popupTabsContainer.IsLoadingOn(): false;
	}
}
