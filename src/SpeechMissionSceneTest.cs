/*
 * Test component for mission speech. When playTest is set, the next update does one of two things:
 * it builds the first main mission's presentation speech with its success reward attached, or, if
 * speechSku is set, it fetches that sku's first options page. The component then advances the held
 * task every frame. ShowTask hands the previous task back to the task manager before performing
 * the new one, so only one task is held at a time. Choosing an Info answer loads the same sku's
 * second page through that path. The other helpers log reputation rankings, reputation
 * transactions, mission difficulty and faction data, or build other speech tasks for manual
 * checks.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpeechMissionSceneTest : UIMonoBehaviour 
{
	//Fields
	public SpeechView speechView;
	public string prefabName;
	public string skin;
	public bool playTest;
	private SpeechTask task = null;
	public string characterSkuToTest;
	public string speechSku = null;

	/// <summary>
	/// Per-frame hook from UIMonoBehaviour; a task started this frame is also advanced in the same
	/// call.
	/// </summary>
	protected override void ExtendedUpdate()
	{
		if(playTest)
		{
            // An empty speechSku falls back to the main mission presentation, which resolves its
            // own speech sku from the rules.
            if(string.IsNullOrEmpty(speechSku))
            {
                ShowMainMissionPresentation();
            }
            else
            {
                SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(speechSku, RulesManager.ESpeechPage.P1);
			    if(speechTask != null)
			    {
				    ShowTask(speechTask);
			    }
			    else
			    {
				    Debug.LogError("No speech found for sku " + speechSku);
			    }
            }

			// Cleared after handling, so one toggle starts at most one task, even when no speech
			// was found.
			playTest = false;
		}

		if(task != null)
		{
			task.Update();
		}
	}

	/// <summary>
	/// Logs the upper and lower ranking sku for a spread of reputation values, most in groups of
	/// neighbouring numbers such as 89, 90 and 91.
	/// </summary>
	private void TestRepRanking()
	{
		PrintRepRanking(-30);
		PrintRepRanking(-20);
		PrintRepRanking(-21);

		PrintRepRanking(-6);
		PrintRepRanking(-5);
		PrintRepRanking(-4);

		PrintRepRanking(0);
		PrintRepRanking(4);
		PrintRepRanking(5);
		PrintRepRanking(6);

		PrintRepRanking(89);
		PrintRepRanking(90);
		PrintRepRanking(91);

		PrintRepRanking(99);
		PrintRepRanking(100);
		PrintRepRanking(101);

		PrintRepRanking(984);
		PrintRepRanking(985);
		PrintRepRanking(986);

		PrintRepRanking(999);
		PrintRepRanking(1000);
		PrintRepRanking(1001);

		PrintRepRanking(4979);
		PrintRepRanking(4980);
		PrintRepRanking(4981);

		PrintRepRanking(4999);
		PrintRepRanking(5000);
		PrintRepRanking(5001);

		PrintRepRanking(9999);
		PrintRepRanking(10000);
		PrintRepRanking(10001);
	}

	private void PrintRepRanking(int _repPoints)
	{
		string upperSku = RulesManager.Instance.GetRepRankingSkuForRepPoints(_repPoints, true);
		string lowerSku = RulesManager.Instance.GetRepRankingSkuForRepPoints(_repPoints, false);

		Debug.Log("repPoints = " + _repPoints + " upperSku = " + upperSku + " lowerSku = " + lowerSku);
	}

	private void TestRepTransactions()
	{
		// Six transactions for the same sku: +25, +1, then -1, -9, -1 and -1, each performed and
		// logged in turn, so their effects add up.
		string sku = "butchers";
		int repPoints = 25;
		Transaction transaction = Transaction.GetRepPointsTransaction(sku, repPoints);
		PrintRepTransaction(transaction);

		repPoints = 1;
		transaction = Transaction.GetRepPointsTransaction(sku, repPoints);
		PrintRepTransaction(transaction);

		repPoints = -1;
		transaction = Transaction.GetRepPointsTransaction(sku, repPoints);
		PrintRepTransaction(transaction);

		repPoints = -9;
		transaction = Transaction.GetRepPointsTransaction(sku, repPoints);
		PrintRepTransaction(transaction);

		repPoints = -1;
		transaction = Transaction.GetRepPointsTransaction(sku, repPoints);
		PrintRepTransaction(transaction);

		repPoints = -1;
		transaction = Transaction.GetRepPointsTransaction(sku, repPoints);
		PrintRepTransaction(transaction);
	}

	private void PrintRepTransaction(Transaction t)
	{
		if(t != null)
		{
			// Faction data is printed before and after Perform, so each pair of logs shows what
			// one transaction changed; a null transaction is skipped.
			UserData userData = InstanceManager.MyUserData;
			userData.PrintFactionDatas();
			Debug.Log("transaction = " + t.GetOriginalRaw());
			t.Perform(true);
			userData.PrintFactionDatas();
		}
	}

	private void TestMissionComb()
	{
		PrintMissionComb("easyBalance");
		PrintMissionComb("easyReputation");
		PrintMissionComb("midBalance");
		PrintMissionComb("hardReward");
	}

	private void PrintMissionComb(string _missionCombSku)
	{
		Mission.EDifficulty difficulty = RulesManager.Instance.MissionCombinationToEDifficulty(_missionCombSku);
		Debug.Log("missionComb = " + _missionCombSku + " diff = " + difficulty);
	}

	private void TestFactions()
	{
		// Walks every definition in the factions category and logs the user's stored data for each
		// key; a key with no stored data logs only the header.
		Dictionary<string, DefinitionNode> factions = DefinitionsManager.Instance.GetDefinitions("factions");
		foreach(KeyValuePair<string, DefinitionNode> item in factions)
		{
			PrintFactionData(item.Key);
		}
	}

	private void PrintFactionData(string _factionSku)
	{
		string text = "Faction data for " + _factionSku;

		UserData.FactionData factionData = InstanceManager.MyUserData.GetFactionDataBySku(_factionSku);
		if(factionData != null)
		{
			text += factionData.ToString();
		}

		Debug.Log(text);
	}

	private void ShowTask(SpeechTask _task)
	{
		// The old task is returned before the field is replaced, even by null, which also stops
		// the per-frame updates.
		if(task != null)
		{
			InstanceManager.TaskManager.ReturnTask(task);
		}

		task = _task;

		if(_task != null)
		{
			// An inspector override replaces the task's character before it starts.
			if(!string.IsNullOrEmpty(characterSkuToTest))
			{
				_task.CharacterSku = characterSkuToTest;
			}

			// OnTaskDone does nothing; only OnOption reacts, by opening follow-up pages.
			_task.Perform(OnTaskDone, OnOption);
		}
	}

	private void OnTaskDone()
	{
	}

	private void OnOption(int _optionId, SpeechTask.EAnswer _answer)
	{
		// Only the Info answer is handled; any other answer leaves the current task as it is.
		switch(_answer)
		{
			case SpeechTask.EAnswer.Info:
				// The second page replaces the current task through ShowTask, which returns the
				// first page's task.
				SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(speechSku, RulesManager.ESpeechPage.P2);
				if(speechTask != null)
				{
					ShowTask(speechTask);
				}
				else
				{
					Debug.LogError("No second page found for speech with sku " + speechSku);
				}
				break;
		}
	}

	private void ShowMainMissionPresentation()
	{
        // This local is separate from the speechSku field, which keeps its inspector value.
        string missionSku = GetMainMissionSku();
        string speechSku = GetMainMissionSpeechSku(missionSku);
        // With no speech sku for the mission, nothing is shown and the held task is left
        // unchanged.
        if (!string.IsNullOrEmpty(speechSku))
        {
            DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(missionSku);
            string reward = RulesManager.Instance.GetMissionSuccessReward(missionDef);

            // The success reward string is joined into a temporary transaction and set as the
            // task's outcome, which the mission player passes to the options body.
            Transaction transaction = Transaction.GetTransactionTemp();
            transaction.JoinRaw(reward, false);

            SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(speechSku, RulesManager.ESpeechPage.P1);
            speechTask.OutcomeTransaction = transaction;
        
            ShowTask(speechTask);
        }
	}

    private string GetMainMissionSpeechSku(string _missionSku)
    {
        string sku = null;

        // Returns null when the mission definition is missing; otherwise the sku comes from the
        // mission's speech context for the main type.
        DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
        if (missionDef != null)
        {
            string context = RulesManager.Instance.GetMissionSpeechContext(missionDef);
            sku = RulesManager.Instance.GetMissionSpeechSku(Mission.EType.Main, context); // We could have either main, secondary, hvt, ... but for now we only speak mains
        }

        return sku;
    }

	private string GetMainMissionSku()
	{
		return RulesManager.Instance.GetFirstMainMissionSku();
	}

	/// <summary>
	/// Uses the same reward lookup as the presentation, but requests a task whose body shows the
	/// mission reward on the completed-success page.
	/// </summary>
	private void ShowMainMissionCompleted()
	{
        string missionSku = GetMainMissionSku();
        string speechSku = GetMainMissionSpeechSku(missionSku);
        if (!string.IsNullOrEmpty(speechSku))
        {
            DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(missionSku);
            string reward = RulesManager.Instance.GetMissionSuccessReward(missionDef);

            Transaction transaction = Transaction.GetTransactionTemp();
            transaction.JoinRaw(reward, false);

            SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskEventRewardFromContent(SpeechStep.EBody.ShowMissionReward, speechSku, RulesManager.ESpeechPage.CompletedSuccess, transaction, true, null, false, null);

            ShowTask(speechTask);
        }
	}

	private void ShowTutorialGoToTavern()
	{
		SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTutorialGoToTavernTask();
		ShowTask(speechTask);
	}

	private void ShowJumpfailed()
	{
		SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechGoToLatestHangarTask(FlowManager.EGoToLatestHangarReason.Defeat);
		ShowTask(speechTask);
	}

	void OnPlaySequenceDone()
	{
		Debug.Log("Sequence is Done");
	}
}
