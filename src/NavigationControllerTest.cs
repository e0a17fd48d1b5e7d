/*
 * Drives a NavigationController through a scripted test. Awake can replace the player's ship with
 * one built from testShip and testRooms. One second after Start it begins navigation. On each
 * onStepDone callback it runs the current step of the chosen scenario and then increments step.
 * BATTLE prepares an encounter and then starts the battle; WRECK prepares and then dismisses a
 * wreck; TRAP_WRECK runs a wreck, then an encounter, then a battle. Callbacks past the last
 * scenario step do nothing.
 */
using UnityEngine;
using System.Collections;

public class NavigationControllerTest : MonoBehaviour
{
	public enum EventTest {BATTLE, WRECK, TRAP_WRECK}
	public NavigationController controller;	

	
	public bool useTestShip = false;
	
	int step;
	public EventTest eventTest;
	public string enemySku = "enm_dps_01_regular_01";
	public string aiSku = "ai_profile_smart_001";
	public string hazardSku = string.Empty;

	public string testShip = string.Empty;
	public System.Collections.Generic.List<string> testRooms = new System.Collections.Generic.List<string>();

	public bool battleIsFront = true;
	// Use this for initialization
	private void Awake()
	{
		if(useTestShip)
		{
			InstanceManager.MyUserData.softCurrency++;
			ShipData data = new ShipData();
			// The second argument is true only when no test rooms are listed; otherwise the rooms
			// come from LoadDistribution below.
			data.LoadDataFromSku(testShip, testRooms.Count <= 0);

			if(testRooms.Count > 0)
			{
				string distributionParam = string.Empty;
				// Joins the room skus with commas and no trailing comma; for example, [a, b, c]
				// gives "a,b,c".
				for(int i = 0; i < testRooms.Count; ++i)
				{
					if(i != testRooms.Count - 1)
						distributionParam += testRooms[i] + ",";
					else
						distributionParam += testRooms[i];
				}

				if(!data.LoadDistribution(distributionParam))
				{
					Debug.LogError("Wrong Distribution");
				}
			}
			InstanceManager.MyUserData.currentShip = data;
		}
	}

	IEnumerator Start()
	{
		yield return new WaitForSeconds(1f);
		Debug.Log("NAVIGATE");
		step = 0;
		// The handler is subscribed before Navigate so that the first step-done callback is
		// caught.
		controller.onStepDone += onStepDone;
		controller.Navigate(5f, true);
	}

	void onStepDone ()
	{
		switch(eventTest)
		{
			case EventTest.BATTLE:
				BattleTest();
				break;
			case EventTest.WRECK:
				WreckTest();
				break;
			case EventTest.TRAP_WRECK:
				TrapWreckTest();
				break;
		}
		// step is incremented after the handler runs, so the first callback runs step 0.
		++step;
	}

	void BattleTest ()
	{
		switch(step)
		{
			case 0:
				controller.PrepareToEncounter(battleIsFront, enemySku, aiSku, 5f, false, hazardSku);
				break;

			case 1:
				controller.StartBattle(true, true, false, true);
				break;
		}
	}

	void WreckTest ()
	{
		switch(step)
		{
			case 0:
				controller.PrepareToWreck(10f);
				break;
			case 1:
				controller.DismissWreck();
				break;
		}
	}

	void TrapWreckTest ()
	{
		switch(step)
		{
			case 0:
				controller.PrepareToWreck( 10f);
				break;
			case 1:
				controller.PrepareToEncounter(false, enemySku, aiSku, 5f);
				break;
			case 2:
				controller.StartBattle(true, true, false, true);
				break;
		}
	}
}
