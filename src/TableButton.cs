using UnityEngine;

/// <summary>
/// A tavern table offering one candidate mission: the button kept over the table, the mission's
/// name and difficulty, and a timer while missions of that difficulty cannot be taken yet.
/// </summary>
public class TableButton : MonoBehaviour
{
	public SSButtonScene button;
	public UILabel nameLabel;
	public UISprite difficultyIcon;
	public GameObject timerPanel;
	public UILabel timerLabel;

	private Mission mission;
	private bool isTimerShown;
	private double timerEndsAt;

	private SSButtonScene GetButton()
	{
		if(button == null)
		{
			button = GetComponent<SSButtonScene>();
			if(button == null)
			{
				button = gameObject.AddComponent<SSButtonScene>();
			}
		}
		return button;
	}

	/// <summary>
	/// Puts the button over the table and its timer over the timer anchor, through the camera.
	/// </summary>
	public void Setup(Transform _tablePosition, Camera _camera, Transform _timerPanelAnchor, Mission _mission)
	{
		mission = _mission;
		GetButton().SetFollow3D(_tablePosition, _camera);

		if(timerPanel != null && _timerPanelAnchor != null)
		{
			Follow3D follow3D = timerPanel.GetComponent<Follow3D>();
			if(follow3D == null)
			{
				follow3D = timerPanel.AddComponent<Follow3D>();
			}
			follow3D.follow = _timerPanelAnchor;
			follow3D.uiCam = _camera;
		}

		if(mission != null)
		{
			DefinitionNode def = DefinitionsManager.Instance.GetDefinition(mission.Sku);
			if(nameLabel != null && def != null)
			{
				nameLabel.Tid = def.Get("tidName");
			}
			if(difficultyIcon != null)
			{
				difficultyIcon.spriteName = "icon_difficulty_" + Mission.EDifficultyToSku(mission.Difficulty);
			}
		}

		HideTimerPanel();
	}

	public void SetButtonOnClick(SSButtonScene.OnClickDelegate _onClick)
	{
		GetButton().SetOnClickDelegate(_onClick);
	}

	public bool ButtonIsEnabled
	{
		get { return GetButton().IsEnabled; }
		set { GetButton().IsEnabled = value; }
	}

	public bool ButtonIsVisible
	{
		get { return GetButton().GetIsVisible(); }
		set { GetButton().SetIsVisible(value); }
	}

	public bool IsActive
	{
		get { return gameObject.activeSelf; }
		set { NGUITools.SetActiveSelf(gameObject, value); }
	}

	/// <summary>
	/// Shows the time left, counting down, before a mission like this one can be taken.
	/// </summary>
	public void ShowTimerPanel(double _timeLeft)
	{
		isTimerShown = true;
		timerEndsAt = InstanceManager.RequestNetwork.GetServerTime() + _timeLeft;
		if(timerPanel != null)
		{
			timerPanel.SetActive(true);
		}
		RefreshTimer();
	}

	public void HideTimerPanel()
	{
		isTimerShown = false;
		if(timerPanel != null)
		{
			timerPanel.SetActive(false);
		}
	}

	void Update()
	{
		if(isTimerShown)
		{
			RefreshTimer();
		}
	}

	private void RefreshTimer()
	{
		if(timerLabel != null)
		{
			double left = timerEndsAt - InstanceManager.RequestNetwork.GetServerTime();
			timerLabel.text = MyUtils.formatTime((float)((left > 0) ? left : 0), 2, true);
		}
	}
}
