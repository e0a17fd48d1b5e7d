using UnityEngine;

/// <summary>
/// The holder of a price button: a title, a value text (the price) and an icon (the currency)
/// laid out in a grid; the button itself is found among its children.
/// </summary>
public class ButtonSupport : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel textLabel;
	public UISprite icon;

	public void SetTitleTid(string _tid)
	{
		if(titleLabel != null)
		{
			titleLabel.Tid = _tid;
		}
	}

	public void SetTextText(string _text)
	{
		if(textLabel != null)
		{
			textLabel.text = _text;
		}
	}

	/// <summary>
	/// Shows a sprite in the icon, from the given atlas or, with none, from the icon's own.
	/// </summary>
	public void SetIcon(string _spriteName, UIAtlas _atlas)
	{
		if(icon != null)
		{
			if(_atlas != null)
			{
				icon.atlas = _atlas;
			}
			icon.spriteName = _spriteName;
		}
	}

	public void SetIconScale(float _scale)
	{
		if(icon != null)
		{
			icon.transform.localScale = new Vector3(_scale, _scale, 1f);
		}
	}

	/// <summary>
	/// Lays the text and the icon out again after one of them changed.
	/// </summary>
	public void Reshape()
	{
		UIGrid grid = GetComponentInChildren<UIGrid>();
		if(grid != null)
		{
			grid.Reposition();
		}
	}
}
