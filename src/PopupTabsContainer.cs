/// <summary>
/// A popup that hosts tab bodies (PopupTabBody) and owns the loading indicator they share.
/// </summary>
public interface PopupTabsContainer
{
	void ShowLoading();
	void HideLoading();
	bool IsLoadingOn();
}
