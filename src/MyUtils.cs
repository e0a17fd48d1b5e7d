using UnityEngine;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

/// <summary>
/// Small helpers shared by the UI and loaders: time strings, colours, textures and flags, widget
/// depths and bounds, social platform names, gzip.
/// </summary>
public static class MyUtils
{
	private const string FLAGS_PATH = "Textures/Flags/";
	private const string SOCIAL_PLATFORM_TID = "TID_UI_GOOGLE_PLAY";
	private const string SOCIAL_PLATFORM_NAME = "Google Play";

	// Time -------------------------------------------------------------------------------------

	/// <summary>
	/// Seconds as "1d 2h 3m 4s", starting at the largest unit that is not zero and showing at most
	/// _maxFields units. Without _showZeroFields, units that are zero after the first are left out.
	/// A time at or below zero gives "0s".
	/// </summary>
	public static string formatTime(float _seconds, int _maxFields, bool _showZeroFields)
	{
		long total = (long)Mathf.Max(0f, Mathf.Ceil(_seconds));
		long[] amounts = new long[] { total / 86400, (total % 86400) / 3600, (total % 3600) / 60, total % 60 };
		string[] units = new string[] { "d", "h", "m", "s" };

		int first = 0;
		while(first < amounts.Length - 1 && amounts[first] == 0)
		{
			first++;
		}

		StringBuilder result = new StringBuilder();
		int last = Mathf.Min(amounts.Length, first + Mathf.Max(1, _maxFields));
		for(int i = first; i < last; i++)
		{
			if(i > first && amounts[i] == 0 && !_showZeroFields)
			{
				continue;
			}
			if(result.Length > 0)
			{
				result.Append(' ');
			}
			result.Append(amounts[i]).Append(units[i]);
		}
		return result.ToString();
	}

	public static string FormatSecondsLeft(float _seconds, bool _roundUp)
	{
		return RoundTime(_seconds, 1f, _roundUp);
	}

	public static string FormatMinutesLeft(float _seconds, bool _roundUp)
	{
		return RoundTime(_seconds, 60f, _roundUp);
	}

	public static string FormatHoursLeft(float _seconds, bool _roundUp)
	{
		return RoundTime(_seconds, 3600f, _roundUp);
	}

	public static string FormatDaysLeft(float _seconds, bool _roundUp)
	{
		return RoundTime(_seconds, 86400f, _roundUp);
	}

	private static string RoundTime(float _seconds, float _unit, bool _roundUp)
	{
		float amount = Mathf.Max(0f, _seconds) / _unit;
		return (_roundUp ? Mathf.CeilToInt(amount) : Mathf.FloorToInt(amount)).ToString();
	}

	// Numbers ----------------------------------------------------------------------------------

	/// <summary>
	/// Rounds to the nearest 10 (100 or more) or 5 (below), kept inside [_min, _max]; when no such
	/// multiple fits, the value is left as it is. E.g. 123 gives 120, 47 gives 45.
	/// </summary>
	public static int RoundToFiveOrTen(int _value, int _min, int _max)
	{
		int step = (Mathf.Abs(_value) >= 100) ? 10 : 5;
		int rounded = Mathf.RoundToInt((float)_value / step) * step;
		if(rounded > _max)
		{
			rounded -= step;
		}
		if(rounded < _min)
		{
			rounded += step;
		}
		if(rounded < _min || rounded > _max)
		{
			return _value;
		}
		return rounded;
	}

	// Colours ----------------------------------------------------------------------------------

	/// <summary>
	/// "rrggbb" or "rrggbbaa", with or without a leading '#'; white when it cannot be read.
	/// </summary>
	public static Color HexToColor(string _hex)
	{
		if(string.IsNullOrEmpty(_hex))
		{
			return Color.white;
		}
		string hex = _hex.Trim().TrimStart('#');
		if(hex.Length != 6 && hex.Length != 8)
		{
			return Color.white;
		}
		try
		{
			byte r = Convert.ToByte(hex.Substring(0, 2), 16);
			byte g = Convert.ToByte(hex.Substring(2, 2), 16);
			byte b = Convert.ToByte(hex.Substring(4, 2), 16);
			byte a = (hex.Length == 8) ? Convert.ToByte(hex.Substring(6, 2), 16) : (byte)255;
			return RGBAColor(r, g, b, a);
		}
		catch(FormatException)
		{
			return Color.white;
		}
	}

	/// <summary>
	/// A colour from 0..255 components.
	/// </summary>
	public static Color RGBAColor(int _r, int _g, int _b, int _a = 255)
	{
		return new Color(_r / 255f, _g / 255f, _b / 255f, _a / 255f);
	}

	/// <summary>
	/// The colour with its red, green and blue multiplied by the factor (0.8 keeps 80%); alpha stays.
	/// </summary>
	public static Color Darken(this Color _color, float _factor)
	{
		return new Color(_color.r * _factor, _color.g * _factor, _color.b * _factor, _color.a);
	}

	/// <summary>
	/// The inverse of Darken with the same factor, clamped to 1.
	/// </summary>
	public static Color UnDarken(this Color _color, float _factor)
	{
		if(_factor <= 0f)
		{
			return _color;
		}
		return new Color(Mathf.Min(1f, _color.r / _factor), Mathf.Min(1f, _color.g / _factor), Mathf.Min(1f, _color.b / _factor), _color.a);
	}

	// Textures ---------------------------------------------------------------------------------

	/// <summary>
	/// Puts the texture at a Resources path on the widget (nothing found leaves it without one).
	/// </summary>
	public static void LoadTexture(string _path, UITexture _texture)
	{
		if(_texture == null)
		{
			return;
		}
		_texture.mainTexture = string.IsNullOrEmpty(_path) ? null : Resources.Load(_path, typeof(Texture2D)) as Texture;
	}

	/// <summary>
	/// The flag of a country code ("es", "US", …) from Textures/Flags, or null.
	/// </summary>
	public static Texture2D GetFlagTexture(string _countryCode)
	{
		if(string.IsNullOrEmpty(_countryCode))
		{
			return null;
		}
		return Resources.Load(FLAGS_PATH + _countryCode.ToLowerInvariant(), typeof(Texture2D)) as Texture2D;
	}

	/// <summary>
	/// Resizes the widget to fit inside _maxSize keeping the aspect of its picture (the texture's own
	/// size for a UITexture, else the widget's current size).
	/// </summary>
	public static void OptimizeImageScale(UIWidget _widget, Vector2 _maxSize)
	{
		if(_widget == null)
		{
			return;
		}
		float width = _widget.width;
		float height = _widget.height;
		UITexture texture = _widget as UITexture;
		if(texture != null && texture.mainTexture != null && texture.mainTexture.width > 0 && texture.mainTexture.height > 0)
		{
			width = texture.mainTexture.width;
			height = texture.mainTexture.height;
		}
		if(width <= 0f || height <= 0f || _maxSize.x <= 0f || _maxSize.y <= 0f)
		{
			return;
		}
		float scale = Mathf.Min(_maxSize.x / width, _maxSize.y / height);
		_widget.SetDimensions(Mathf.RoundToInt(width * scale), Mathf.RoundToInt(height * scale));
	}

	// Widgets ----------------------------------------------------------------------------------

	/// <summary>
	/// Adds _depth to every widget under the object (inactive ones too when asked).
	/// </summary>
	public static void AddDepth(GameObject _go, int _depth, bool _includeInactive = false)
	{
		if(_go == null)
		{
			return;
		}
		UIWidget[] widgets = _go.GetComponentsInChildren<UIWidget>(_includeInactive);
		for(int i = 0; i < widgets.Length; i++)
		{
			widgets[i].depth += _depth;
		}
	}

	/// <summary>
	/// The highest UIPanel depth under the object, itself included; 0 when it has none.
	/// </summary>
	public static int GetMaxPanelDepth(GameObject _go)
	{
		int max = 0;
		if(_go != null)
		{
			UIPanel[] panels = _go.GetComponentsInChildren<UIPanel>(true);
			for(int i = 0; i < panels.Length; i++)
			{
				max = (i == 0) ? panels[i].depth : Mathf.Max(max, panels[i].depth);
			}
		}
		return max;
	}

	/// <summary>
	/// The rect around every active widget under the object, in the object's own space, or in its
	/// parent's space (so it includes its local position) with _useLocalPosition.
	/// </summary>
	public static Rect GetContainerRect(this GameObject _go, bool _useLocalPosition = false)
	{
		if(_go == null)
		{
			return new Rect(0f, 0f, 0f, 0f);
		}
		Transform space = _go.transform;
		if(_useLocalPosition && space.parent != null)
		{
			space = space.parent;
		}

		UIWidget[] widgets = _go.GetComponentsInChildren<UIWidget>();
		bool any = false;
		float minX = 0f, minY = 0f, maxX = 0f, maxY = 0f;
		for(int i = 0; i < widgets.Length; i++)
		{
			Vector3[] corners = widgets[i].localCorners;
			for(int c = 0; c < corners.Length; c++)
			{
				Vector3 point = space.InverseTransformPoint(widgets[i].transform.TransformPoint(corners[c]));
				if(!any)
				{
					minX = maxX = point.x;
					minY = maxY = point.y;
					any = true;
				}
				else
				{
					minX = Mathf.Min(minX, point.x);
					maxX = Mathf.Max(maxX, point.x);
					minY = Mathf.Min(minY, point.y);
					maxY = Mathf.Max(maxY, point.y);
				}
			}
		}
		if(!any && _useLocalPosition)
		{
			Vector3 position = _go.transform.localPosition;
			return new Rect(position.x, position.y, 0f, 0f);
		}
		return new Rect(minX, minY, maxX - minX, maxY - minY);
	}

	/// <summary>
	/// Copies the public fields and writable properties of one component onto another of its type.
	/// </summary>
	public static void CopyComponent<T>(T _from, T _to) where T : Component
	{
		if(_from == null || _to == null)
		{
			return;
		}
		Type type = _from.GetType();
		while(type != null && type != typeof(Component) && type != typeof(MonoBehaviour) && type != typeof(Behaviour))
		{
			FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			for(int i = 0; i < fields.Length; i++)
			{
				if(!fields[i].IsInitOnly)
				{
					fields[i].SetValue(_to, fields[i].GetValue(_from));
				}
			}
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			for(int i = 0; i < properties.Length; i++)
			{
				PropertyInfo property = properties[i];
				if(property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
				{
					try
					{
						property.SetValue(_to, property.GetValue(_from, null), null);
					}
					catch(TargetInvocationException)
					{
						// A property whose setter refuses the copied value keeps its own value.
					}
				}
			}
			type = type.BaseType;
		}
	}

	// Input ------------------------------------------------------------------------------------

	/// <summary>
	/// The first touch's position, or the mouse position when there is no touch.
	/// </summary>
	public static Vector3 GetMousePosition()
	{
		if(Input.touchCount > 0)
		{
			Vector2 touch = Input.GetTouch(0).position;
			return new Vector3(touch.x, touch.y, 0f);
		}
		return Input.mousePosition;
	}

	// Platform ---------------------------------------------------------------------------------

	public static string GetSocialPlatformTid()
	{
		return SOCIAL_PLATFORM_TID;
	}

	public static string GetSocialPlatformName()
	{
		return SOCIAL_PLATFORM_NAME;
	}

	/// <summary>
	/// Opens the privacy policy page (settings policyUrl).
	/// </summary>
	public static void OpenPolicy()
	{
		string url = RulesManager.Instance.settings.Get("policyUrl");
		if(!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}

	// Data -------------------------------------------------------------------------------------

	/// <summary>
	/// Gunzips the bytes; null when they are not gzip data.
	/// </summary>
	public static byte[] UnZip(byte[] _bytes)
	{
		if(_bytes == null)
		{
			return null;
		}
		try
		{
			using(MemoryStream input = new MemoryStream(_bytes))
			using(GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
			using(MemoryStream output = new MemoryStream())
			{
				gzip.CopyTo(output);
				return output.ToArray();
			}
		}
		catch(InvalidDataException e)
		{
			Debug.LogError("UnZip: " + e.Message);
			return null;
		}
	}
}
