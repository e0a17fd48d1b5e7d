/*
 * Shows one exploration slot: whoever owns it sets fleetUI and explorationIndex, then calls the
 * Populate method for the slot's current state, and Update_Running to refresh only the timer while
 * the exploration runs. The widget keeps no exploration state of its own; each button just passes
 * explorationIndex to the matching FleetUI handler.
 */
using UnityEngine;

/// <summary>
/// One exploration slot in the fleet popup, in one of three looks: ready to send (tier loot and
/// duration), running (ship and time left) or completed (loot to collect). Its buttons call back
/// FleetUI with the slot index.
/// </summary>
public class FleetExploreWidget : MonoBehaviour
{
	/// <summary>
	/// Must be set before any button is clicked, since the click handlers call it without a null
	/// check.
	/// </summary>
	[HideInInspector]
	public FleetUI fleetUI;
	[HideInInspector]
	public int explorationIndex;

	public GameObject readyRoot;
	public UILabel Ready_RewardSCLabel;
	public UILabel Ready_TimeLabel;
	public UIButton buttonAccept;

	public GameObject runningRoot;
	public UILabel Running_ShipLabel;
	public UILabel Running_TimeLabel;
	public UIButton buttonCancel;

	public GameObject completedRoot;
	public UILabel Completed_RewardSCLabel;
	public UILabel Completed_RewardR1Label;
	public UILabel Completed_RewardR2Label;
	public UILabel Completed_RewardR3Label;
	public UIButton buttonCollect;

	/// <summary>
	/// Handlers are added once, so the three button fields must be assigned before the widget
	/// starts.
	/// </summary>
	void Start()
	{
		UIEventListener.Get(buttonAccept.gameObject).onClick += OnAcceptButton;
		UIEventListener.Get(buttonCancel.gameObject).onClick += OnCancelButton;
		UIEventListener.Get(buttonCollect.gameObject).onClick += OnCollectButton;
	}

	/// <summary>
	/// The slot is free; _canSend enables the send button.
	/// </summary>
	public void Populate_Ready(FleetRewardsDef _reward, bool _canSend)
	{
		ShowRoot(readyRoot);
		// With a null reward the two labels keep their earlier text, but the send button is still
		// set from _canSend.
		if(_reward != null)
		{
			Ready_RewardSCLabel.text = _reward.GetFullLootableSC().ToString();
			Ready_TimeLabel.text = MyUtils.formatTime(_reward.duration, 3, false);
		}
		buttonAccept.isEnabled = _canSend;
	}

	public void Populate_Running(float _timeLeft, string _shipSku)
	{
		ShowRoot(runningRoot);
		DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", _shipSku);
		// A sku with no ship definition is used as the Tid itself.
		Running_ShipLabel.Tid = (shipDef != null) ? shipDef.Get("tidName") : _shipSku;
		buttonCancel.isEnabled = true;
		// Fills the timer at once, so it does not show an old value until the next Update_Running
		// call.
		Update_Running(_timeLeft);
	}

	public void Update_Running(float _timeLeft)
	{
		Running_TimeLabel.text = MyUtils.formatTime(_timeLeft, 3, false);
	}

	public void Populate_CollectReward(int _sc, int _r1, int _r2, int _r3)
	{
		ShowRoot(completedRoot);
		Completed_RewardSCLabel.text = _sc.ToString();
		Completed_RewardR1Label.text = _r1.ToString();
		Completed_RewardR2Label.text = _r2.ToString();
		Completed_RewardR3Label.text = _r3.ToString();
		buttonCollect.isEnabled = true;
	}

	/// <summary>
	/// Keeps exactly one of the three roots active; any other object hides all three.
	/// </summary>
	private void ShowRoot(GameObject _root)
	{
		readyRoot.SetActive(_root == readyRoot);
		runningRoot.SetActive(_root == runningRoot);
		completedRoot.SetActive(_root == completedRoot);
	}

	private void OnAcceptButton(GameObject _go)
	{
		fleetUI.OnAcceptExploration(explorationIndex);
	}

	private void OnCancelButton(GameObject _go)
	{
		fleetUI.OnAskForCancelExploration(explorationIndex);
	}

	private void OnCollectButton(GameObject _go)
	{
		fleetUI.OnCollectExplorationReward(explorationIndex);
	}
}
