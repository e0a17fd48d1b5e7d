/// <summary>
/// When a tutorial unlocks: once a mission is accepted or completed, or while a battle is at a
/// given step of a mission, or at once. It also keeps the tutorial's category, whether it is only a
/// suggestion the player may skip, and the battles it may play in.
/// </summary>
public class TutorialStep
{
	public enum EUnlockWhen
	{
		Always,
		MissionAcceptedOrRunning,
		MissionCompleted,
		MissionStep
	}

	public enum EBattleMode
	{
		Any,
		PvE,
		PvP
	}

	private FlowManager.ETutorialType type = FlowManager.ETutorialType.None;
	private FlowManager.ETutorialCategory category;
	private string missionSku;
	private EUnlockWhen unlockWhen = EUnlockWhen.Always;
	private Mission.EStep missionStep;
	private bool isASuggestion;
	private EBattleMode battleMode = EBattleMode.Any;

	public FlowManager.ETutorialType Type { get { return type; } }
	public FlowManager.ETutorialCategory Category { get { return category; } }
	public bool IsASuggestion { get { return isASuggestion; } }

	public void SetupUnlockByMission(FlowManager.ETutorialType _type, string _sku, FlowManager.ETutorialCategory _category, string _missionSku, EUnlockWhen _unlockWhen, bool _isASuggestion, EBattleMode _battleMode)
	{
		Setup(_type, _category, _isASuggestion, _battleMode);
		missionSku = _missionSku;
		unlockWhen = _unlockWhen;
	}

	public void SetupUnlockByMissionStep(FlowManager.ETutorialType _type, string _sku, FlowManager.ETutorialCategory _category, string _missionSku, Mission.EStep _missionStep, bool _isASuggestion, EBattleMode _battleMode)
	{
		Setup(_type, _category, _isASuggestion, _battleMode);
		missionSku = _missionSku;
		missionStep = _missionStep;
		unlockWhen = EUnlockWhen.MissionStep;
	}

	public void SetupAlwaysUnlocked(FlowManager.ETutorialType _type, string _sku, FlowManager.ETutorialCategory _category, bool _isASuggestion, EBattleMode _battleMode)
	{
		Setup(_type, _category, _isASuggestion, _battleMode);
		missionSku = null;
		unlockWhen = EUnlockWhen.Always;
	}

	private void Setup(FlowManager.ETutorialType _type, FlowManager.ETutorialCategory _category, bool _isASuggestion, EBattleMode _battleMode)
	{
		type = _type;
		category = _category;
		isASuggestion = _isASuggestion;
		battleMode = _battleMode;
	}

	/// <summary>
	/// A mission step unlock needs the step the battle is at; with any other step (None outside a
	/// mission battle) it stays locked.
	/// </summary>
	public bool IsUnlocked(Mission.EStep _currentMissionStep)
	{
		bool unlocked = false;
		MissionData missionData = InstanceManager.MyUserData.missionData;

		switch(unlockWhen)
		{
			case EUnlockWhen.Always:
				unlocked = true;
				break;

			case EUnlockWhen.MissionCompleted:
				unlocked = missionData != null && missionData.HasMainMissionBeenCompleted(missionSku);
				break;

			case EUnlockWhen.MissionAcceptedOrRunning:
				if(missionData != null)
				{
					Mission mainMission = missionData.GetMainMission();
					unlocked = missionData.HasMainMissionBeenCompleted(missionSku)
						|| (mainMission != null && mainMission.Sku == missionSku && mainMission.IsActive());
				}
				break;

			case EUnlockWhen.MissionStep:
				if(missionData != null)
				{
					Mission mainMission = missionData.GetMainMission();
					unlocked = mainMission != null && mainMission.Sku == missionSku && _currentMissionStep == missionStep;
				}
				break;
		}

		return unlocked;
	}

	public bool IsUnlocked()
	{
		return IsUnlocked(Mission.EStep.None);
	}

	public bool IsBattleModeAllowed(bool _isPvE)
	{
		return battleMode == EBattleMode.Any || (battleMode == EBattleMode.PvE) == _isPvE;
	}
}
