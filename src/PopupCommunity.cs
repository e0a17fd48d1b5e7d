/*
 * Popup with community buttons, each of which opens the address at the same index in
 * communityURLs; its close button appears only after the open animation ends.
 */
using UnityEngine;

public class PopupCommunity : Popup
{

    public UnityEngine.GameObject[] buttons = null;
    public UnityEngine.GameObject closeButton = null;
    [HideInInspector]
    public string[] communityURLs = new string[] { "http://community.example/facebook", "http://community.example/twitter", "http://community.example/forums", "http://community.example/everyplay", "http://community.example/youtube" };
    public UnityEngine.GameObject facebookStripe;
    public UISprite blackPanel;
    public UnityEngine.GameObject twitterLine;

    /// <summary>
    /// A null button, or one not found in buttons, is ignored.
    /// </summary>
    public void OnButtonClicked(UnityEngine.GameObject button)
    {
        if (button != null && buttons != null)
        {
            int index = -1;
            for (int i = 0; i < buttons.Length; ++i)
            {
                if (button == buttons[i])
                {
                    index = i;
                    break;
                }
            }
            if (index > -1)
            {
                Application.OpenURL(this.communityURLs[index]);
            }
        }
    }

    public void OnClosePopup()
    {
        Close();
    }

    protected override void OnOpenAnimationDone()
    {
        closeButton.SetActive(true);
        base.OnOpenAnimationDone();
    }

    /// <summary>
    /// Hidden here and shown again in OnOpenAnimationDone.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        closeButton.SetActive(false);
    }

    protected override void Awake()
    {
        base.Awake();

        // Without the Facebook platform, the Facebook stripe and the twitter line are hidden and
        // the black panel's height is changed.
        if (!InstanceManager.Config.UseFacebookPlatform())
        {
            facebookStripe.SetActive(false);
            twitterLine.SetActive(false);
            this.blackPanel.height = 379;
        }
    }
}
