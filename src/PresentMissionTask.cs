/// <summary>
/// Presents a mission through its speech (first page, with the success reward) and keeps the
/// answer. Info shows the second page and then the first one again. Outside the tavern a Yes
/// accepts the main mission here; in the tavern the caller accepts it.
/// </summary>
public class PresentMissionTask : Task
{
	private Mission missionToPresent;
	private bool isInTavern;
	private SpeechTask speechTask;
	private RulesManager.ESpeechPage currentPage = RulesManager.ESpeechPage.P1;
	private SpeechTask.EAnswer speechPageAnswer = SpeechTask.EAnswer.None;

	public PresentMissionTask(Mission _mission, bool _isInTavern)
	{
		missionToPresent = _mission;
		isInTavern = _isInTavern;
	}

	public Mission MissionToPresent { get { return missionToPresent; } }
	public SpeechTask.EAnswer SpeechPageAnswer { get { return speechPageAnswer; } }

	protected override void ExtendedPerform()
	{
		speechPageAnswer = SpeechTask.EAnswer.None;
		PlayPage(RulesManager.ESpeechPage.P1);
	}

	private void PlayPage(RulesManager.ESpeechPage _page)
	{
		ReturnSpeechTask();
		currentPage = _page;

		if(missionToPresent != null)
		{
			DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(missionToPresent.Sku);
			string context = RulesManager.Instance.GetMissionSpeechContext(missionDef);
			string speechSku = RulesManager.Instance.GetMissionSpeechSku(missionToPresent.Type, context);
			speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(speechSku, _page);
			if(speechTask != null)
			{
				missionToPresent.ProcessTags(speechTask);
				string reward = RulesManager.Instance.GetMissionSuccessReward(missionDef);
				if(!string.IsNullOrEmpty(reward))
				{
					Transaction transaction = Transaction.GetTransaction();
					transaction.JoinRaw(reward, false);
					speechTask.OutcomeTransaction = transaction;
				}
				speechTask.Perform(OnSpeechDone);
				return;
			}
		}

		NotifyDone();
	}

	public override void Update()
	{
		if(speechTask != null)
		{
			speechTask.Update();
		}
	}

	private void OnSpeechDone()
	{
		SpeechTask.EAnswer answer = speechTask.Answer;
		if(currentPage == RulesManager.ESpeechPage.P1 && answer == SpeechTask.EAnswer.Info)
		{
			PlayPage(RulesManager.ESpeechPage.P2);
			return;
		}

		// The second page only informs; unless it is answered, the first page comes back.
		if(currentPage == RulesManager.ESpeechPage.P2 && (answer == SpeechTask.EAnswer.None || answer == SpeechTask.EAnswer.Info || answer == SpeechTask.EAnswer.Back))
		{
			PlayPage(RulesManager.ESpeechPage.P1);
			return;
		}

		speechPageAnswer = answer;
		if(speechPageAnswer == SpeechTask.EAnswer.Yes && !isInTavern && missionToPresent.Type == Mission.EType.Main)
		{
			InstanceManager.MyUserData.missionData.AcceptMainMission(missionToPresent.Id, false);
		}

		ReturnSpeechTask();
		NotifyDone();
	}

	private void ReturnSpeechTask()
	{
		if(speechTask != null)
		{
			InstanceManager.TaskManager.ReturnTask(speechTask);
			speechTask = null;
		}
	}

	public override void Clear()
	{
		base.Clear();
		ReturnSpeechTask();
	}
}
