using UnityEngine;

/// <summary>
/// The game's button: an NGUI button whose label targets take a colour per state (normal, hover,
/// pressed, disabled), with an anchor for the tutorial arrow.
/// </summary>
public class VALLARAButton : UIButton
{
	public enum ColorState
	{
		Normal = 0,
		Hover,
		Pressed,
		Disabled
	}

	public Transform arrowAnchor;
	public GameObject[] labelTargets = new GameObject[0];
	public Color normalColor = Color.white;
	public Color hoverColor = Color.white;
	public Color pressedColor = Color.white;
	public Color disabledColor = Color.gray;

	public Color GetColorValueState(ColorState _state)
	{
		switch(_state)
		{
			case ColorState.Hover:		return hoverColor;
			case ColorState.Pressed:	return pressedColor;
			case ColorState.Disabled:	return disabledColor;
			default:					return normalColor;
		}
	}

	public void SetColorValueState(Color _color, ColorState _state)
	{
		switch(_state)
		{
			case ColorState.Hover:		hoverColor = _color; break;
			case ColorState.Pressed:	pressedColor = _color; break;
			case ColorState.Disabled:	disabledColor = _color; break;
			default:					normalColor = _color; break;
		}
	}

	/// <summary>
	/// Puts the button in a state and paints its label targets with that state's colour (there is
	/// no colour tween, so it is always immediate).
	/// </summary>
	public void SetColorState(ColorState _state, bool _immediate)
	{
		Color color = GetColorValueState(_state);
		if(labelTargets != null)
		{
			foreach(GameObject target in labelTargets)
			{
				if(target != null)
				{
					UIWidget widget = target.GetComponent<UIWidget>();
					if(widget != null)
					{
						widget.color = color;
					}
				}
			}
		}
	}
}
