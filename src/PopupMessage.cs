/*
 * A general message box with optional yes/no, close and center buttons and an optional reward row.
 * Callers run a Setup method, then read the answer through onResponseYes/onResponseNo. Both
 * answers close the popup after the callback runs.
 */
using UnityEngine;

public class PopupMessage : Popup
{
    public const float FADE_DURATION = 0.1f;

    public delegate void ResponseYes();
    public delegate void ResponseNo();
    
	public UISprite fade;
	public UILabel title;
    public GameObject backgroundTitle;
	public UILabel text;
	public UILabel greenText;
	public UILabel redText;
	public GameObject yesButton;
	public GameObject noButton;
	public GameObject closeButton;
	public GameObject resourcesRoot;
	public UILabel scLabel;
	public GameObject pcButton;
	public UILabel pcLabelButton;
	public GameObject centerButton;
	public UILabel centerButtonLabel;
	public ResponseYes onResponseYes;
	public ResponseNo onResponseNo;
	public GameObject resourcesAnchorGO;

    /// <summary>
    /// Optional buttons start hidden so only a Setup call that needs them shows them. This happens
    /// before base.Awake.
    /// </summary>
    protected override void Awake()
	{
        if (pcButton != null)
            pcButton.SetActive(false);
        if (centerButton != null)
            centerButton.SetActive(false);

		base.Awake();
	}

    private void OnClose()
	{
        OnNo();
	}

	/// <summary>
	/// Back counts as answering No, but only when the base popup allows closing with the back
	/// button.
	/// </summary>
	public override void OnBackPressed()
	{
		if(m_bCanBeClosedWIthBackButton == true)
		{
			OnClose();
		}
	}
	
	private void OnNo()
	{
        if (onResponseNo != null)
        {
            onResponseNo();
        }

		Close();
	}

	private void OnYes()
	{
        if (onResponseYes != null)
        {
            onResponseYes();
        }

		Close();
	}
    
	/// <summary>
	/// Plain notice: yes/no are hidden, leaving only the close button. Closing it goes through the
	/// base Close, not OnNo.
	/// </summary>
	public void SetupMessage(SSString _title, SSString _text)
	{
		SetTitle(_title);
		SetText(_text);
        
		yesButton.SetActive(false);
		noButton.SetActive(false);
		closeButton.SetActive(true);
		
        if (resourcesRoot != null)
        {
            resourcesRoot.SetActive(false);
        }
	}

    /// <summary>
    /// Shows the reward amount with the currency icon in the resources row. The center button
    /// carries _openMessage; the title is left as it was.
    /// </summary>
    public void SetupNewVersionMessage(SSString _text, string reward, SSString _openMessage)
    {
        SetText(_text);
        
        yesButton.SetActive(false);
		noButton.SetActive(false);
		
        if (resourcesRoot != null)
        {
            resourcesRoot.SetActive(true);
            
            if (scLabel != null)
            {
                scLabel.text = reward.ToString();
            }
        
            UISprite resourcesIcon = GetResourcesIcon();
            if(resourcesIcon != null)
            {
                resourcesIcon.spriteName = "icon_currency";
            }
        }
        
        EnableCenterButton(_openMessage);
    }

    /// <summary>
    /// Looks for a direct child named "icon" under resourcesRoot, which must be assigned; returns
    /// null if the child or its UISprite is missing.
    /// </summary>
    public UISprite GetResourcesIcon()
    {
        Transform iconTr = resourcesRoot.transform.FindChild("icon");

        if (iconTr != null)
        {
            return iconTr.GetComponent<UISprite>();
        }
        return null;
    }
    
	public void SetTitle(SSString _title)
	{
		this.title.ssString = _title;	
        // An empty title also hides its background so no empty banner shows.
        if (backgroundTitle != null && string.IsNullOrEmpty(_title.Text))
		{
			backgroundTitle.SetActive(false);
		}
	}

	public void SetText(SSString _text)
	{
		this.text.ssString = _text;
	}
		
    public void EnableCenterButton(SSString _label)
    {
        if (centerButton != null)
        {
            centerButton.SetActive(true);

            if (centerButtonLabel != null)
            {
                centerButtonLabel.ssString = _label;
            }
        }
    }

    /// <summary>
    /// Passing true disables the close button's VALLARAButton; false enables it again.
    /// </summary>
    public void SetCloseButtonIsLocked(bool _value)
	{
        if (closeButton != null)
        {
            VALLARAButton closeScript = closeButton.GetComponent<VALLARAButton>();
            if (closeScript != null)
                closeScript.isEnabled = !_value;
        }
	}
}
