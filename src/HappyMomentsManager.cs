/*
 * Chooses the next "happy moment" (invite friends, push notification registration, or rating
 * popup) from two comma-separated sequences in the general settings definition. A counter
 * persisted in PlayerPrefs first walks the intro sequence once, then loops over the main sequence
 * forever. Initialize must run before LaunchHappyMoment, which only advances the counter after the
 * TeachShop tutorial has been played.
 */
using SimpleJSON;

public class HappyMomentsManager
{
    private const string INTRO_SEQ_SKU = "happyMomentSeqIntro";
    private const string MAIN_SEQ_SKU = "happyMomentSeqMain";

    private const string KEY_SEQ_COUNTER = "HappyMomentsSeqCounter";

    private const string KEY_FRIENDS = "F";
    private const string KEY_NOTIFICATIONS = "N";
    private const string KEY_RATING = "R";

    private string[] introSeq = null;
    private string[] mainSeq = null;

    private int seqCounter = 0;

    public HappyMomentsManager()
    {
    }

    public void Initialize()
    {
        DefinitionNode generalDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("settings", "generalSettings_001");

        string seqData = generalDefinition.Get(INTRO_SEQ_SKU);
        if (seqData != null)
        {
            introSeq = seqData.Split(',');
        }

        seqData = generalDefinition.Get(MAIN_SEQ_SKU);
        if (seqData != null)
        {
            mainSeq = seqData.Split(',');
        }

        // A stored counter past the end of both sequences restarts at the first main entry rather
        // than replaying the intro.
        seqCounter = UnityEngine.PlayerPrefs.GetInt(KEY_SEQ_COUNTER, 0);
        // Both sequences must be defined or this throws.
        if (seqCounter >= mainSeq.Length + introSeq.Length)
        {
            seqCounter = introSeq.Length;
        }
    }

    public Task LaunchHappyMoment()
    {
        Task task = null;
        
        if (InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachShop))
        {
            string id = null;
            int numIntro = introSeq.Length;
            // Indices below the intro length read introSeq, and higher ones read mainSeq shifted
            // down. With 2 intro and 3 main entries, counters 0–1 give intro[0..1] and 2–4 give
            // main[0..2]. After 4 the counter becomes 5, which wraps back to 2.
            if (seqCounter < numIntro)
            {
                id = introSeq[seqCounter];
            }
            else
            {
                id = mainSeq[seqCounter - numIntro];
            }

            seqCounter++;
            if (seqCounter >= mainSeq.Length + numIntro)
            {
                seqCounter = numIntro;
            }
            // The counter is saved before the moment is resolved, so the step is used up even when
            // no popup or task results.
            UnityEngine.PlayerPrefs.SetInt(KEY_SEQ_COUNTER, seqCounter);

            Popup popup = null;
            switch (id)
            {
                case KEY_FRIENDS:
                    {
                        if (InstanceManager.Config.UseFacebookPlatform())
                        {
                            popup = InstanceManager.PopupFactory.GetPopupInviteFriends();
                        }
                    }
                    break;
                case KEY_NOTIFICATIONS:
                    {
                        // Notifications return no task. The registration is only re-sent.
                        NotificationsManager.Instance.ResendRegisterForRemoteNotifications(false);
                    }
                    break;
                case KEY_RATING:
                    {
                        if (PopupRateManager.Instance.NeedsToShowPopup())
                        {
                            task = PopupRateManager.Instance.GetShowPopupTask();
                        }
                    }
                    break;
            }

            // The rating task takes precedence. The invite popup is only wrapped into an
            // open-popup task when no other task was produced.
            if (task == null && popup != null)
            {
                task = InstanceManager.TaskManager.GetOpenPopupTask(popup);
            }
        }
        
        return task;
    }

}
