using UnityEngine;
using System;
using System.Globalization;
using System.IO;

/// <summary>
/// Device services the game asks the platform for: toasts, the country, price formatting and the
/// free storage. Toasts are written to the log.
/// </summary>
public class PlatformUtils
{
	private const string DEFAULT_COUNTRY_CODE = "US";

	private static PlatformUtils instance = null;

	public static PlatformUtils Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new PlatformUtils();
			}
			return instance;
		}
	}

	private PlatformUtils()
	{
	}

	public void MakeToast(string _message, bool _long)
	{
		Debug.Log("[Toast] " + _message);
	}

	/// <summary>
	/// The two-letter country code of the device's region; "US" when the region is unknown.
	/// </summary>
	public string GetCountryCode()
	{
		try
		{
			string code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
			// "IV" is the invariant culture's region: no country is known.
			if(!string.IsNullOrEmpty(code) && code != "IV")
			{
				return code;
			}
		}
		catch(ArgumentException)
		{
		}
		return DEFAULT_COUNTRY_CODE;
	}

	/// <summary>
	/// The price in the currency format of a locale such as "en_US" or "es-ES"; with an unknown
	/// locale, two decimals followed by the locale text.
	/// </summary>
	public string FormatPrice(float _price, string _locale)
	{
		if(!string.IsNullOrEmpty(_locale))
		{
			try
			{
				CultureInfo culture = CultureInfo.GetCultureInfo(_locale.Replace('_', '-'));
				if(!culture.IsNeutralCulture)
				{
					return _price.ToString("C", culture);
				}
			}
			catch(CultureNotFoundException)
			{
			}
		}
		string price = _price.ToString("0.00", CultureInfo.InvariantCulture);
		return string.IsNullOrEmpty(_locale) ? price : price + " " + _locale;
	}

	/// <summary>
	/// Bytes free on the drive that holds persistentDataPath.
	/// </summary>
	public long getFreeDataSpaceAvailable()
	{
		try
		{
			string root = Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath));
			return new DriveInfo(root).AvailableFreeSpace;
		}
		catch(Exception e)
		{
			Debug.LogError("getFreeDataSpaceAvailable: " + e.Message);
			return long.MaxValue;
		}
	}
}
