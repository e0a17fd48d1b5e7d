/*
 * Decides when to ask the player to rate the game and builds the NPC dialogue that asks. The
 * single instance loads the rated flag and answer count from PlayerPrefs on creation. Every answer
 * updates the count and a server-time stamp. Callers check NeedsToShowPopup, then run the task
 * from GetShowPopupTask, whose option callback is OnSpeechOption.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class PopupRateManager
{
    const string KEY_RATE_GAME_ENABLED = "RATE_GAME_ENABLED";
    const string KEY_RATE_GAME_RATED = "RATE_GAME_RATED";
    const string KEY_RATE_GAME_COUNT = "RATE_GAME_COUNT";
    const string KEY_RATE_GAME_TIMER = "RATE_GAME_TIMER";

    /// <summary>
    /// After this many answers the prompt is never shown again.
    /// </summary>
    const int RATE_GAME_COUNT_MAX = 3;

    private static readonly PopupRateManager instance = new PopupRateManager();

    private bool rated = false;
    private int rateAnswerCount = 0;

    private PopupRateManager()
    {
        rated = PlayerPrefs.GetInt(KEY_RATE_GAME_RATED, 0) != 0;
        rateAnswerCount = PlayerPrefs.GetInt(KEY_RATE_GAME_COUNT, 0);
    }
    
    public static PopupRateManager Instance { get { return instance; } }

    /// <summary>
    /// Compares the server time with the stamp saved at the last answer. With no stamp the stored 0
    /// is used, so the check passes once server time reaches 86400 seconds.
    /// </summary>
    public bool HavePassed24Hours()
    {
        float twentyFourHoursInSeconds = 24f * 60f * 60f;
        double currentServerTime = InstanceManager.RequestNetwork.GetServerTime();
        float lastTimeAcceptAnswer = PlayerPrefs.GetFloat(KEY_RATE_GAME_TIMER, 0);
        double elapsedTime = currentServerTime - lastTimeAcceptAnswer;
        return elapsedTime >= twentyFourHoursInSeconds;
    }

    public bool NeedsToShowPopup()
    {
        bool result = false;

        // All must hold: not rated, 24 h since the last answer, fewer than 3 answers, more than
        // 300 s since app start, and the City scene active.
        if(!rated
            && HavePassed24Hours()
            && rateAnswerCount < RATE_GAME_COUNT_MAX
            && Time.realtimeSinceStartup > 300f
            && InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.City)
        {
            result = true;
        }

        return result;
    }
    
    /// <summary>
    /// Builds a speech task with the title text and two answers. Yes comes first, with the Ok icon,
    /// and is option 0; Later, with the No icon, is option 1.
    /// </summary>
    public Task GetShowPopupTask()
    {
        SpeechTask speechTask = null;

        string npcName = "npc_mm_crew_tamiko";
        List<SSString> textList = new List<SSString>();
        
        SSString ssTitle = new SSString();
        ssTitle.Tid = "TID_POPUP_RATE_APP_TITLE";
        textList.Add(ssTitle);

        List<SSString> ssAnswersList = new List<SSString>();
        SSString ssYes = new SSString();
        ssYes.Tid = "TID_POPUP_RATE_APP_YES";
        ssAnswersList.Add(ssYes);

        SSString ssLater = new SSString();
        ssLater.Tid = "TID_POPUP_RATE_APP_LATER";
        ssAnswersList.Add(ssLater);

        List<SpeechOption.EIconType> iconTypeList = new List<SpeechOption.EIconType>();
        iconTypeList.Add(SpeechOption.EIconType.Ok);
        iconTypeList.Add(SpeechOption.EIconType.No);

        speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromParams(npcName, textList, ssAnswersList, iconTypeList, SpeechTask.EAnswersLayout.None);

        // The handler is attached to each new task, so the manager hears the answer to whichever
        // one is shown.
        speechTask.onOption += OnSpeechOption;

        return speechTask;
    }

    public void OnSpeechOption(int optionId, SpeechTask.EAnswer answer)
    {
        Debug.Log("optionId: " + optionId + " answer: " + answer);

        switch(optionId)
        {
            // Yes opens the rating page and stores the rated flag so NeedsToShowPopup stops
            // asking.
            case 0:
                Application.OpenURL("market://details?id=com.example.piratesgame");
                
                rated = true;
                PlayerPrefs.SetInt(KEY_RATE_GAME_RATED, rated ? 1 : 0);
                break;
            
            case 1:
                break;
        }

		// Any answer counts. Example: Later twice gives count 2, and the third answer of any kind
		// brings it to 3, the maximum.
		int counterOfAnswers = rateAnswerCount + 1;
		
        PlayerPrefs.SetInt(KEY_RATE_GAME_COUNT, counterOfAnswers);

		rateAnswerCount = counterOfAnswers;

		// The new stamp starts another 24-hour wait from this answer.
		PlayerPrefs.SetFloat(KEY_RATE_GAME_TIMER, (float) InstanceManager.RequestNetwork.GetServerTime());
    }
}
