using UnityEngine;

/// <summary>
/// Offers replaying the last recording; text and image are filled by
/// PopupFactory.GetEveryplaySharePopup.
/// </summary>
public class PopupEveryplay : Popup
{
    public UILabel text;
    public UITexture image;

    
    // Called when user clicks share button
    public void OnShare()
    {
        RecordingManager.Instance.PlayLastRecording();
    }

    // Called when user clicks close button
    public void OnCloseClicked()
    {
        Close();
    }
}
