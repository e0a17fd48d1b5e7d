/*
 * Counts down the starter pack offer each frame and destroys the button once the user data says
 * the pack should no longer be seen; clicking it logs a metric and opens the pack popup.
 */
using UnityEngine;

public class StarterPackButton : MonoBehaviour{
    public UILabel timerLabel;
    private long starterPackDuration;
    UserData userdata;


    // Use this for initialization
    void Start(){
        starterPackDuration = RulesManager.Instance.GetStarterPackDuration();

        userdata = InstanceManager.MyUserData;
    }

    void Update() {
        if (userdata.ShouldSeeStarterPack()){
            // Remaining time is the rule duration minus the time since the pack started, by server
            // clock; e.g. 3600 minus 600 elapsed shows 3000.
            long elapsedTime = (long)InstanceManager.RequestNetwork.GetServerTime() - userdata.timeSinceStartPack;
            long remainingTime = starterPackDuration - elapsedTime;
            timerLabel.SetText(MyUtils.formatTime(remainingTime, 3, false), true);
        }
        else {
            Disapear ();
        }
    }

    void Disapear(){
        Destroy(gameObject);
    }

    public void OnOpenStarterPack(){
        InstanceManager.MetricsManager.StarterPackStatus(MetricsManager.EStarterPackAction.opened);
        InstanceManager.PopupManager.OpenStarterPackPopup();
    }
}
