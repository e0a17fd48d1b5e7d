/*
 * Stores player settings in PlayerPrefs under fixed keys. Music, sound, autofire and the social
 * toggle are 1/0 ints that default to enabled, alongside the chosen language, a
 * production-environment flag and the last accepted policy version. The current language is
 * resolved from the live Localization value, the stored pref or the device language, and the
 * result is persisted. Its ISO code can then be reported to the server. The languages offered are
 * the skus whose text file is bundled or downloaded, cached after the first call.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;


public class SettingsManager : MonoBehaviour 
{
	private const string SETTINGS_LANGUAGE_DEFAULT = "lang_english";
	private const string KEY_SETTINGS_LANGUAGE = "SETTINGS_LANGUAGE";
	private const string KEY_SETTINGS_MUSIC = "SETTINGS_MUSIC";
	private const string KEY_SETTINGS_SOUND = "SETTINGS_SOUND";
	private const string KEY_SETTINGS_AUTOFIRE = "SETTINGS_AUTOFIRE";
	private const string KEY_SETTINGS_FACEBOOK = "SETTINGS_FACEBOOB";
	private const string KEY_SETTINGS_POLICY_VERSION = "SETTINGS_POLICY_VERSION";
	private const string KEY_TARGET_ENVIRONMENT_IS_PROD = "targetEnvironmentIsPROD";

	/// <summary>
	/// Cache for GetLanguagesAvailable. It is built on the first call and never rebuilt by this
	/// instance, so text files added later are not picked up.
	/// </summary>
	private List<string> mLanguagesAvailable;

	public bool IsMusicEnabled()
	{
		// A missing key reads as 1, so music starts enabled; any nonzero value counts as on.
		int result = PlayerPrefs.GetInt(KEY_SETTINGS_MUSIC, 1);
		return (result != 0) ? true : false;
	}

	public void SetMusicEnabled(bool enabled)
	{
		PlayerPrefs.SetInt(KEY_SETTINGS_MUSIC, (enabled) ? 1 : 0);
	}

	public bool IsSoundEnabled()
	{
		int result = PlayerPrefs.GetInt(KEY_SETTINGS_SOUND, 1);
		return (result != 0) ? true : false;
	}

	public void SetSoundEnabled(bool enabled)
	{
		PlayerPrefs.SetInt(KEY_SETTINGS_SOUND, (enabled) ? 1 : 0);
	}

	public bool IsAutofireEnabled()
	{
		int result = PlayerPrefs.GetInt(KEY_SETTINGS_AUTOFIRE, 1);
		return (result != 0) ? true : false;		
	}

	public void SetAutofireEnabled(bool enabled)
	{
		PlayerPrefs.SetInt(KEY_SETTINGS_AUTOFIRE, (enabled) ? 1 : 0);
	}

	public string GetCurrentLanguage()
	{
		// A non-empty Localization.language is returned right away, without reading PlayerPrefs.
		string language = Localization.language;
		if(string.IsNullOrEmpty(language))
		{
			language = PlayerPrefs.GetString(KEY_SETTINGS_LANGUAGE);

			// A stored language is used only while it is still among the localization skus;
			// otherwise the device language picks one.
			if(string.IsNullOrEmpty(language) || !LocalizationDef.GetSkuList().Contains(language))
			{
				// Set default system language
				switch(Application.systemLanguage)
				{
					case SystemLanguage.French:
					{
						language = "lang_french";
						break;
					}
					case SystemLanguage.Spanish:
					{
						language = "lang_spanish";
						break;
					}
					// Catalan maps to the Spanish entry, and Portuguese below maps to the
					// brazilian entry.
					case SystemLanguage.Catalan:
					{
						language = "lang_spanish";
						break;
					}
					case SystemLanguage.Russian:
					{
						language = "lang_russian";
						break;
					}
					case SystemLanguage.Japanese:
					{
						language = "lang_japanese";
						break;
					}
					case SystemLanguage.Chinese:
					{
						language = "lang_chinese";
						break;
					}
					case SystemLanguage.Korean:
					{
						language = "lang_korean";
						break;
					}
					case SystemLanguage.Portuguese:
					{
						language = "lang_brazilian";
						break;
					}
					case SystemLanguage.German:
					{
						language = "lang_german";
						break;
					}
					case SystemLanguage.Italian:
					{
						language = "lang_italian";
						break;
					}
					default:
					{
						language = SETTINGS_LANGUAGE_DEFAULT;
						break;
					}
				}
			}

			// Final guard: a device-derived language with no localization sku falls back to the
			// default. For example, a German device with no lang_german sku gets lang_english.
			if(!LocalizationDef.GetSkuList().Contains(language))
				language = SETTINGS_LANGUAGE_DEFAULT;

			// Save current language
			SetCurrentLanguage(language);
		}
		return language;
	}
	
	public void SetCurrentLanguage(string language)
	{
		PlayerPrefs.SetString(KEY_SETTINGS_LANGUAGE, language);
		Localization.language = language;
	}

	public void NotifyCurrentLanguageToServer()
	{
		// GetCurrentLanguage may itself resolve and persist a language before the lookup.
		string languageSku = GetCurrentLanguage();
		string languageIso = null;
		if(!string.IsNullOrEmpty(languageSku))
		{
			LocalizationDef locDef = Rules.GetLocalizationDef(languageSku);
			if(locDef != null)
			{
				languageIso = locDef.isoCode;	
			}
		}

		// Without an ISO code nothing is sent to the server; only an error is logged.
		if(string.IsNullOrEmpty(languageIso))
		{
			Debug.LogError("Not valid language iso code " + languageIso + " for language sku " + languageSku + " after login.");
			return;
		}
        
		InstanceManager.RequestNetwork.SetLanguage(languageIso);
	}

	public List<string> GetLanguagesAvailable()
	{
		if(mLanguagesAvailable == null)
		{
			List<string> includedLanguages = new List<string>();
			
			// The bundled list holds one name per line. Trim drops spaces and any trailing
			// carriage return, and blank lines are skipped.
			TextAsset languagesText = Resources.Load("localization/included_languages") as TextAsset;
			if(languagesText != null)
			{
				string[] lineList = languagesText.text.Split('\n');
				
				for(int i = 0; i < lineList.Length; i++)
				{
					string languageText = lineList[i];
					
					languageText = languageText.Trim();
					
					if(!string.IsNullOrEmpty(languageText))
					{
						includedLanguages.Add(languageText);
					}
				}
			}
			languagesText = null;
			
			List<string> txtList = GetTxTFileNames(Application.persistentDataPath +"/localization/");
			List<string> skuList = LocalizationDef.GetSkuList();
			mLanguagesAvailable = new List<string>();
			foreach(string sku in skuList)
			{
				string txtName = Rules.GetLocalizationDef(sku).txtName;
				if(!mLanguagesAvailable.Contains(txtName))
				{
					// A sku is offered when its text file name is either in the bundled list or
					// present as a .txt file in the persistent localization folder.
					if(includedLanguages.Contains(txtName) || txtList.Contains(txtName))
					{
						mLanguagesAvailable.Add(sku);
					}
				}
			}
		}
		
		return mLanguagesAvailable;
	}

	public List<string> GetTxTFileNames(string path)
	{
		List<string> pngNames = new List<string>();
		try
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(path);

			FileInfo[] txtFiles = directoryInfo.GetFiles("*.txt");
			for(int i = 0; i < txtFiles.Length; i++)
			{
				// Drops the four-character extension, so a file named x.txt yields x.
				string namePng = txtFiles[i].Name.Substring(0, txtFiles[i].Name.Length - 4);
				pngNames.Add(namePng);
			}
		}
		catch(Exception e)
		{
			Debug.Log(e.Message);
		}

		return pngNames;
	}

	public bool IsFacebookEnabled()
	{
		int result = PlayerPrefs.GetInt(KEY_SETTINGS_FACEBOOK, 1);
		return (result != 0) ? true : false;
	}
	
	public void SetFacebookEnabled(bool enabled)
	{
		PlayerPrefs.SetInt(KEY_SETTINGS_FACEBOOK, (enabled) ? 1 : 0);
	}

	public void SetTargetEnvironmentToProductionForever()
	{
		// Nothing in this class clears this flag once it is set.
		PlayerPrefs.SetInt(KEY_TARGET_ENVIRONMENT_IS_PROD, 1);
	}

	public bool IsTargetEnvironmentAssignedToProductionForever()
	{
		return PlayerPrefs.GetInt(KEY_TARGET_ENVIRONMENT_IS_PROD, 0) != 0 ? true : false;
	}

    public bool HasToShowNewPolicy()
    {
        // True while the stored version, 0 if none was ever accepted, is below the rules' policy
        // version. For example, stored 2 and rules 3 gives true until PolicyAccepted(3) is called.
        return PlayerPrefs.GetInt(KEY_SETTINGS_POLICY_VERSION, 0) < RulesManager.Instance.GetPolicyVersion();
    }

    public void PolicyAccepted(int version)
    {
        PlayerPrefs.SetInt(KEY_SETTINGS_POLICY_VERSION, version);
    }
}
