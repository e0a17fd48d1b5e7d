/*
 * Inspector toggles drive a battle feedback speech player: setting playTest plays a pooled string
 * for five seconds, setting exitTest makes the player exit, and each toggle clears itself after
 * one frame.
 */
using UnityEngine;

public class SpeechBattleFeedbackSceneTest : MonoBehaviour 
{
		//Fields
	public SpeechPlayerBattleFeedback speechPlayer;
	public bool playTest;
	public bool exitTest;
	private int playTestAmount = 0;
	private SSString ssString = null;

	void OnDestroy()
	{
		// Every play reuses the one pooled string, which goes back to the pool only here.
		if(ssString != null)
		{
			SSString.ReturnSSString(ssString);
			ssString = null;
		}
	}

	void Update()
	{
		if(speechPlayer != null)
		{
			if(playTest)
			{
				if(ssString == null)
				{
					ssString = SSString.GetSSString();
				}

				ssString.Tid = "TID_TUTORIAL_BATTLE_01";
				ssString.SetUParamTid(0, "TID_GENERAL_OK");
				speechPlayer.Play(ssString, 5, OnPlaySequenceDone);
				playTest = false;
				playTestAmount++;
			}

			if(exitTest)
			{
				speechPlayer.Exit();
				exitTest = false;
			}
		}
	}

	void OnPlaySequenceDone()
	{
		Debug.Log("Sequence is Done");
	}
}
