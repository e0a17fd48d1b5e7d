/*
 * Builds a language picker popup. On Start it adds one flag button per language the settings
 * manager reports, colours the current language's button as selected and maps each button to its
 * language sku. Tapping a button recolours the old and new selections and sets the current
 * language at once. The language read in Awake is kept so that closing the popup notifies the
 * server only when the language has changed.
 */
using UnityEngine;
using System.Collections.Generic;

public class LanguagesUI : Popup
{
	public GameObject flagPrefab;
	public UIGrid languagesTable;
	private GameObject m_CurrentFlag;
	/// <summary>
	/// Selected and unselected colour sets; selectFlag, unselectFlag and Start apply them to the
	/// Background, Image and Label children of a flag.
	/// </summary>
	private Color m_LanguageSelectedBackgroundColor = MyUtils.RGBAColor(49, 70, 67, 255);
	private Color m_LanguageSelectedImageColor = new Color (1, 1, 1, 1);
	private Color m_LanguageSelectedTextColor = new Color (1, 1, 1, 1);
	private Color m_LanguageUnSelectedBackgroundColor = new Color (0, 0, 0, 0.7372549f);
	private Color m_LanguageUnSelectedImageColor = new Color (0.47058824f, 0.47058824f, 0.47058824f, 1);
	private Color m_LanguageUnSelectedTextColor = new Color (0.84705883f, 0.6392157f, 0.16862746f, 1);
	/// <summary>
	/// Read in Awake, before Start builds the buttons, so it holds the language that was active
	/// when the popup opened; OnClosePopup compares against it.
	/// </summary>
	private string languageSkuWhenOpening;

	//Contains gameObjects linked with language sku
	private Dictionary<GameObject, string> linkGameObjectWithLanguageSku = new Dictionary<GameObject, string>();

	protected override void Awake()
	{
		base.Awake();
		languageSkuWhenOpening = InstanceManager.SettingsManager.GetCurrentLanguage();
	}

	protected override void OnCloseAnimationDone()
	{
		base.OnCloseAnimationDone();
	}


	public void OnClosePopup()
	{
		// Switching to another language and back again before closing counts as no change, so no
		// notification is sent.
		if (languageSkuWhenOpening != InstanceManager.SettingsManager.GetCurrentLanguage())
		{
			InstanceManager.SettingsManager.NotifyCurrentLanguageToServer();
		}
		Close(false);
	}

	public void selectFlag(GameObject flag)
	{
		// The flag must have children named Background, Image and Label, because each FindChild
		// result is used without a null check.
		Transform flagTransform = flag.GetComponent<Transform>();
		UISprite background = flagTransform.FindChild("Background").gameObject.GetComponent<UISprite>();
		UISprite image = flagTransform.FindChild("Image").gameObject.GetComponent<UISprite>();
		UILabel label = flagTransform.FindChild("Label").gameObject.GetComponent<UILabel>();
		background.color = m_LanguageSelectedBackgroundColor;
		image.color = m_LanguageSelectedImageColor;
		label.color = m_LanguageSelectedTextColor;
	}

	public void unselectFlag(GameObject flag)
	{
		Transform flagTransform = flag.GetComponent<Transform>();
		UISprite background = flagTransform.FindChild("Background").gameObject.GetComponent<UISprite>();
		UISprite image = flagTransform.FindChild("Image").gameObject.GetComponent<UISprite>();
		UILabel label = flagTransform.FindChild("Label").gameObject.GetComponent<UILabel>();
		background.color = m_LanguageUnSelectedBackgroundColor;
		image.color = m_LanguageUnSelectedImageColor;
		label.color = m_LanguageUnSelectedTextColor;
	}

	public void OnFlagTap(GameObject flag)
	{
		// m_CurrentFlag stays null if no listed language matched the current one in Start, and
		// then there is nothing to unselect.
		if (m_CurrentFlag != null)
		{
			unselectFlag(m_CurrentFlag);
		}
		selectFlag(flag);
		m_CurrentFlag = flag;

		// A flag that Start did not register is still highlighted, but the language is left as it
		// was.
		if (linkGameObjectWithLanguageSku.ContainsKey(flag))
		{
			InstanceManager.SettingsManager.SetCurrentLanguage(linkGameObjectWithLanguageSku[flag]);
		}
	}

	protected override void Start()
	{
		base.Start();
		SettingsManager settings = InstanceManager.SettingsManager;
		string currentLanguage = settings.GetCurrentLanguage();
		List<string> availableLanguages = settings.GetLanguagesAvailable();
		for (int i = 0 ; i < availableLanguages.Count ; i++)
		{
			GameObject languageButton = NGUITools.AddChild(languagesTable.gameObject, flagPrefab);
			UIEventTrigger eventHandler = languageButton.GetComponent<UIEventTrigger>();
			Transform transform = languageButton.GetComponent<Transform>();
			UISprite background = transform.FindChild("Background").gameObject.GetComponent<UISprite>();
			UISprite image = transform.FindChild("Image").gameObject.GetComponent<UISprite>();
			UILabel label = transform.FindChild("Label").gameObject.GetComponent<UILabel>();

			// The NGUI delegate is bound by method name, and parameter 0 is set to the button
			// itself, so OnFlagTap receives the button that was tapped.
			EventDelegate eventDelegate = new EventDelegate(this, "OnFlagTap");
			eventDelegate.parameters[0] = new EventDelegate.Parameter(languageButton, "flag");
			eventHandler.onClick.Add(eventDelegate);

			//Set the icon
			image.spriteName = Rules.GetLocalizationDef(availableLanguages[i]).iconName;

			//Set the text
			label.text = Localization.Get(Rules.GetLocalizationDef(availableLanguages[i]).tidName);

			//Set the background
			if (availableLanguages[i] == currentLanguage)
			{
				// If the list holds the current language twice, both buttons are coloured as
				// selected, but only the later one is stored in m_CurrentFlag and unselected on
				// the next tap.
				background.color = m_LanguageSelectedBackgroundColor;
				image.color = m_LanguageSelectedImageColor;
				label.color = m_LanguageSelectedTextColor;
				m_CurrentFlag = languageButton;
			}
			else
			{
				background.color = m_LanguageUnSelectedBackgroundColor;
				image.color = m_LanguageUnSelectedImageColor;
				label.color = m_LanguageUnSelectedTextColor;
			}

			linkGameObjectWithLanguageSku[languageButton] = availableLanguages[i];
		}
		// Runs once, after every button has been added, so the grid lays out the full set.
		languagesTable.Reposition();
	}
}
