/*
 * Colours a row of danger icons from the player's danger score. The score maps to a sku through
 * the rules, and the matching definition gives how many icons are lit and their colour, with the
 * rest set to unactiveColor. The row refreshes on Start and on each UpdateDangerLevel event.
 * StartBlinking prepares the definition for the current score plus a mission difficulty, and
 * Update switches between it and the current one until StopBlinking restores the current view.
 */
using UnityEngine;

public class DangerLevelController : MonoBehaviour, EventListener {


	private const float TIME_TO_BLINK = 0.5f;

	public UISprite[] itemsDanger;
	public Color unactiveColor = Color.grey;	

	private int currentIconsAmount;
	DefinitionNode currentScoreDef;
	DefinitionNode blinkingScoreDef;

	private bool blinkingState = true;	
	private bool isBlinking;
	private int blinkingAmount;
	private float blinkingTimer;



	// Use this for initialization
	void Start () {
		EventManager.Instance.AddEventListener(EventManager.EventName.UpdateDangerLevel, this);
		
		UpdateDangerLevel();
	}

	void OnDestroy(){
		// The check covers the manager being gone already when objects are torn down.
		if(EventManager.Instance != null){
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UpdateDangerLevel, this);
		}
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev){
		switch(type){
		case EventManager.EventName.UpdateDangerLevel:
			UpdateDangerLevel();
			break;
		}
	}

	private void UpdateDangerLevel(){
		MissionData missionData = InstanceManager.MyUserData.missionData;
		int dangerScore = missionData.GetDangerLevelScore();
		string sku = RulesManager.Instance.DangerLevels_ScoreToSku(dangerScore);

		currentScoreDef = DefinitionsManager.Instance.GetDefinitionFromCategory("dangerLevelDefinitions", sku);

		SetIconsColor(missionData.DangerLevels_GetIconAmountTotally(), currentScoreDef);
	}

	public void StartBlinking(Mission.EDifficulty difficulty){
		MissionData missionData = InstanceManager.MyUserData.missionData;
		currentIconsAmount = missionData.DangerLevels_GetIconAmountTotally();
		blinkingAmount = missionData.DangerLevels_GetIconAmountByMissionDifficulty(difficulty);

		// The preview score is the current score plus the score that the rules give for the
		// difficulty.
		int dangerScore = missionData.GetDangerLevelScore() + RulesManager.Instance.DangerLevels_DifficultyToScore( difficulty );
		string sku = RulesManager.Instance.DangerLevels_ScoreToSku(dangerScore);

		blinkingScoreDef = DefinitionsManager.Instance.GetDefinitionFromCategory("dangerLevelDefinitions", sku);

		isBlinking = true;
	}

	public void StopBlinking(){
		isBlinking = false;
		SetBlinkState(false);
	}

	private void SetIconsColor(int amount, DefinitionNode def){


		// The lit count comes from the definition; e.g. a count of 3 with 5 icons colours the
		// first 3 and greys the last 2.
		int amountWithColor = RulesManager.Instance.DangerLevels_GetIconAmount(def);
		Color colorToSet = MyUtils.HexToColor(RulesManager.Instance.DangerLevels_GetIconColor(def));

		Color colorToUse;
		for(int i= 0; i<itemsDanger.Length; i++){
			if (i < amountWithColor){
				colorToUse = colorToSet;
			}else{
				colorToUse = unactiveColor;
			}
			itemsDanger[i].color = colorToUse;
		}
	}

	private void SetBlinkState(bool state){
		blinkingState = state;
		if(blinkingState){
			SetIconsColor(blinkingAmount, blinkingScoreDef);
		}else{
			SetIconsColor(currentIconsAmount, currentScoreDef);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(isBlinking){
			blinkingTimer+= Time.deltaTime;
			if(blinkingTimer >= TIME_TO_BLINK){
				// The timer is zeroed on each switch so that each phase lasts about 0.5 s; Start
				// and StopBlinking leave it as it is, so the first switch can come sooner.
				blinkingTimer = 0;
				SetBlinkState(!blinkingState);
			}
		}
	}
}
