using UnityEngine;

/// <summary>
/// The curtain that covers the 3D scene behind a speech or a popup. It is on between Show and
/// Hide; its depth is that of the panel drawing it.
/// </summary>
public class BlurFrom3DCurtain : MonoBehaviour
{
	/// <summary>
	/// The object shown while the curtain is on.
	/// </summary>
	public GameObject curtain;

	private bool isOn;

	public bool IsOn { get { return isOn; } }

	public int Depth
	{
		get
		{
			UIPanel panel = GetComponentInParent<UIPanel>();
			return (panel != null) ? panel.depth : 0;
		}
	}

	void Awake()
	{
		SetCurtainIsVisible(isOn);
	}

	public void Show()
	{
		isOn = true;
		SetCurtainIsVisible(true);
	}

	public void Hide()
	{
		isOn = false;
		SetCurtainIsVisible(false);
	}

	public void Clear()
	{
		Hide();
	}

	private void SetCurtainIsVisible(bool _value)
	{
		if(curtain != null)
		{
			NGUITools.SetActiveSelf(curtain, _value);
		}
	}
}
