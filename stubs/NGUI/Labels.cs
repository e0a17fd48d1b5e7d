// Stand-in for NGUI's text widgets (NGUI UI toolkit): UILabel (with the game's TID and SSString
// members), NGUIText's alignment, UILocalize and TypewriterEffect. Text is kept and resolved
// through the game's Localization; nothing is drawn.
using UnityEngine;

/// A text widget. Its text is a plain text or a TID, with U-parameters (%U0, ...) replaced when
/// read, so a TID label follows the current language.
public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
	}

	public Effect effectStyle = Effect.None;
	public int fontSize = 16;
	public FontStyle fontStyle = FontStyle.Normal;
	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;

	[SerializeField]
	private string mText = string.Empty;
	[SerializeField]
	private string mTid;
	// The parameter arrays are replaced, never changed in place, so a copied label shares none.
	[SerializeField]
	private string[] mUParams;
	[SerializeField]
	private bool[] mUParamIsTid;
	[SerializeField]
	private Font mFont;

	public Font trueTypeFont
	{
		get { return mFont; }
		set { mFont = value; }
	}

	/// The resolved text. Setting it gives a plain text (the TID is dropped, the parameters kept).
	public string text
	{
		get { return Resolve().Text; }
		set { SetText(value); }
	}

	public string Tid
	{
		get { return mTid; }
		set
		{
			mTid = value;
			mText = null;
			mChanged = true;
		}
	}

	/// Reading gives a new SSString with this label's text; setting takes the given one's resolved
	/// text at once, so a shared temp SSString can be reused right after.
	public SSString ssString
	{
		get { return Resolve(); }
		set
		{
			SetText((value != null) ? value.Text : string.Empty);
			mUParams = null;
			mUParamIsTid = null;
		}
	}

	/// Size of the text as printed: half the font size per character of the longest line, one font
	/// size per line.
	public Vector2 printedSize
	{
		get
		{
			string t = text;
			if(string.IsNullOrEmpty(t))
			{
				return Vector2.zero;
			}
			string[] lines = t.Split('\n');
			int longest = 0;
			for(int i = 0; i < lines.Length; i++)
			{
				longest = Mathf.Max(longest, lines[i].Length);
			}
			return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
		}
	}

	public void SetText(string _text, bool _forceUpdate = false)
	{
		mText = _text ?? string.Empty;
		mTid = null;
		mChanged = true;
	}

	public void SetUParamText(int _index, string _text, bool _forceUpdate = false)
	{
		SetUParam(_index, _text, false);
	}

	public void SetUParamTid(int _index, string _tid, bool _forceUpdate = false)
	{
		SetUParam(_index, _tid, true);
	}

	private void SetUParam(int _index, string _value, bool _isTid)
	{
		int length = Mathf.Max(_index + 1, (mUParams != null) ? mUParams.Length : 0);
		string[] values = new string[length];
		bool[] isTid = new bool[length];
		if(mUParams != null)
		{
			mUParams.CopyTo(values, 0);
			mUParamIsTid.CopyTo(isTid, 0);
		}
		values[_index] = _value;
		isTid[_index] = _isTid;
		mUParams = values;
		mUParamIsTid = isTid;
		mChanged = true;
	}

	private SSString Resolve()
	{
		SSString result = new SSString();
		if(!string.IsNullOrEmpty(mTid))
		{
			result.Tid = mTid;
		}
		else
		{
			result.Text = mText;
		}
		if(mUParams != null)
		{
			for(int i = 0; i < mUParams.Length; i++)
			{
				if(mUParams[i] == null)
				{
					continue;
				}
				if(mUParamIsTid[i])
				{
					result.SetUParamTid(i, mUParams[i]);
				}
				else
				{
					result.SetUParamText(i, mUParams[i]);
				}
			}
		}
		return result;
	}
}

/// NGUI's text settings.
public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}
}

/// Gives the label on its GameObject a TID (Key), applied when set and when enabled.
public class UILocalize : MonoBehaviour
{
	[SerializeField]
	private string mKey;

	public string Key
	{
		get { return mKey; }
		set
		{
			mKey = value;
			Apply();
		}
	}

	protected virtual void OnEnable()
	{
		Apply();
	}

	private void Apply()
	{
		if(string.IsNullOrEmpty(mKey))
		{
			return;
		}
		UILabel label = GetComponent<UILabel>();
		if(label != null)
		{
			label.Tid = mKey;
		}
	}
}

/// Counts the letters of a label's text as they would be typed, charsPerSecond at a time.
public class TypewriterEffect : MonoBehaviour
{
	public int charsPerSecond = 20;

	private string mFullText;
	private float mTime;

	protected virtual void OnEnable()
	{
		if(mFullText == null)
		{
			UILabel label = GetComponent<UILabel>();
			Reset((label != null) ? label.text : string.Empty);
		}
	}

	protected virtual void Update()
	{
		if(!IsOver())
		{
			mTime += Time.deltaTime;
		}
	}

	/// Starts typing the text again from its first letter.
	public void Reset(string _text)
	{
		mFullText = _text ?? string.Empty;
		mTime = 0f;
	}

	public bool IsOver()
	{
		int typed = Mathf.FloorToInt(mTime * charsPerSecond);
		return mFullText == null || typed >= mFullText.Length;
	}
}
