/*
 * Shows the arena loading popup, then hands control to the PvP battle on a timer. With Unity Pro
 * it starts the battle on the first frame but holds scene activation until two seconds have
 * passed; otherwise it starts the battle once after two seconds.
 */
using UnityEngine;


public class PvPLoadingScene : MonoBehaviour, EventListener {


	public ArenaVSPopup arenaPopup;
	public bool done = false;
	private float waitTime = 0f;

	// Use this for initialization
	void Awake ()
	{
		waitTime = 0f;
	}
	 void Start()
	{
		arenaPopup.mode = ArenaVSPopup.EMode.LOADING;
		InstanceManager.PopupManager.EnqueuePopup(arenaPopup);
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		waitTime += Time.deltaTime;
		if (InstanceManager.Config.IsUnityProEnabled() && !done) 
		{
			done = true;
			InstanceManager.PvPFlowManager.GoToPvPBattle ();
			InstanceManager.PvPFlowManager.AllowSceneActivation(false);
		}
		if (waitTime > 2f) //TIMEOUT
		{
			if ( !InstanceManager.Config.IsUnityProEnabled() )
			{
				if (!done) 
				{
					InstanceManager.PvPFlowManager.GoToPvPBattle ();
					done = true;
				}
			}
			else
			{
				InstanceManager.PvPFlowManager.AllowSceneActivation(true);
			}
		}
	}
	
	void OnDestroy()
	{
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
	
	}
}
