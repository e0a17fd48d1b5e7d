/*
 * Shows the PvP match summary for two players, with an optional league bonus, driven by a small
 * state machine. Open hides everything, the end of the open animation moves to Showing, and Update
 * starts ShowingRoutine once the header animator has loaded. The routine reveals the title,
 * players, VS badge and bonus in turn, then enters Ready. Taps skip ahead to Ready, then either
 * play the bonus reward animation or close. SetupVictory or SetupDefeat must run before Start,
 * because the header prefab loaded there depends on isVictory.
 */
using UnityEngine;
using System.Collections;

public class PopupPvPBattleResults : Popup {
	// Interface
	public enum EReason {
		KO,
		Disconnected,
		Retreat
	}
	private enum EState {
		None,
		Opening,
		Showing,
		Ready,
		PlayingBonusAnimation,
		End,
	}

	/// <summary>
	/// Countdown in seconds, used only by PlayingBonusAnimation. Any value at or below zero means
	/// no timer is running, and SetState resets it to -1 on every transition.
	/// </summary>
	private float time = -1;

	public UILabel title;
	public PlayerInfoViewInBattleResults player1;
	public PlayerInfoViewInBattleResults player2;
	public GameObject tapToContinue;

	Animator headerAnimator;
	public AudioClip headerSound;

	// VS related
	public GameObject vsRoot;
	public GameObject vsLabel;
	public GameObject vsCircle;
	public TweenRotation vsCircleRotation;

	private bool isVictory = false;
	private bool playingShowingAnimation = false;
	/// <summary>
	/// Ensures the header animation and sound play once, whether ShowingRoutine or a skip to Ready
	/// starts them.
	/// </summary>
	private bool headerStarted = false;

	// Reward Related
	public GameObject bonusRoot;
	public GameObject bonusTitle;
	public VALLARAButton bonusButton;
	public GameObject bonusRewardRoot;
	public UISprite bonusRewardCurrency;
	public UILabel bonusRewardAmount;
	/// <summary>
	/// Null when there is no bonus. SetupVictory turns an empty string into null, so the class only
	/// checks for null.
	/// </summary>
	private string bonusRawTransaction = null;
	
	private EState state = EState.None;

	private EReason reason = EReason.KO;

	/// <summary>
	/// Click sound played when a tap leaves the Ready state.
	/// </summary>
	private string sfx = "sfx/Click_A";

	#region Unity Methods	
	// Use this for initialization
	protected override void Start () {
		base.Start();
		// Started on InstanceManager, so StopAllCoroutines in OnTap does not cancel the header
		// load.
		InstanceManager.Instance.StartCoroutine(LoadHeaderPrefab());
	}

	public override void OnDestroy() {
		base.OnDestroy();
		title = null;
		player1 = null;
		player2 = null;
		tapToContinue = null;
		headerAnimator = null;
		headerSound = null;
		vsRoot = null;
		vsLabel = null;
		vsCircle = null;
		vsCircleRotation = null;
		sfx = null;
	}

	private void SetState(EState _value) {
		state = _value;
		time = -1f;
		
		switch(state) {
		case EState.Opening:
			// Opening hides all content so nothing shows during the open animation.
			SetVisible(false);
			break;
		case EState.Ready:
			if(!headerStarted) {
				StartHeader();
			}

			// Making everything visible here also covers a ShowingRoutine that was cut short by a
			// tap.
			SetVisible(true);
			break;
		case EState.PlayingBonusAnimation:
			if (bonusRewardAmount != null)
			{
				// Add currency
				Transaction _t = Transaction.GetTransactionTemp();
				_t.JoinRaw(bonusRawTransaction, false);
				_t.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.league_reward);
				_t.Perform(false);

				string _currency	= Transaction.GetCurrencyInRawTransaction(bonusRawTransaction);
				long _amount		= Transaction.GetAmountInRawTransactionAsLong(bonusRawTransaction);
				int layer = MyUtils.GetMaxPanelDepth(gameObject) + 1;
				UISceneController.Instance.PlayCurrencies(_currency, _amount, bonusRewardAmount.transform.position, true, "Over2D", layer);

				if (bonusButton != null)
					bonusButton.isEnabled = false;

				// The popup closes after 1.5 s of currency animation.
				time = 1.5f;
			}
			else
			{
				// Without the amount label, the smallest positive timer makes Update end the popup
				// on the next frame.
				time = float.Epsilon;
			}
			break;
		case EState.End:
			Close();
			break;
		}
	}
	#endregion

	#region Setup Methods
	public void SetPlayer1Info(string _name, string _fbId) {
		if(player1 != null) {
			player1.SetPlayerInfo(_name, _fbId);
		}
	}
	
	public void SetPlayer1Rank(long _rank, bool promoted, bool demoted) {
		if(player1 != null) {
			if (promoted) {
				player1.SetPromoted();
			} else if (demoted) {
				player1.SetDemoted();
			}
			player1.SetRankPosition(_rank);
		}
	}
	
	public void SetPlayer1Score(long _score, int _scoreDiff) {
		if(player1 != null) {
			player1.SetScoreInfo(_score, _scoreDiff, true);
		}
	}

	public void SetPlayer1ShipInfo(ShipData _ship, System.Collections.Generic.List<RoomData> _rooms) {
		if(player1 != null) {
			player1.SetShipInfo(_ship);
			player1.LoadRoomsAligned(_rooms, true);
		}
	}

	public void SetPlayer2Info(string _name, string _fbId) {
		if(player2 != null) {
			player2.SetPlayerInfo(_name, _fbId);
		}
	}

	public void SetPlayer2ShipInfo(ShipData _ship, System.Collections.Generic.List<RoomData> _rooms) {
		if(player2 != null) {
			player2.SetShipInfo(_ship);
			player2.LoadRoomsAligned(_rooms, false);
		}
	}

	public void SetPlayer2Rank(long _rank, bool promoted, bool demoted) {
	}
			
	public void SetPlayer2Score(long _score, int _scoreDiff) {
		if(player2 != null) {
			player2.SetScoreInfo(_score, _scoreDiff, false);
		}
	}
	
	public void SetupVictory(EReason _reason, string _bonusRawTransaction = null) {
		isVictory = true;
		
		if(title != null) {
			title.Tid = "TID_BATTLE_SUMMARY_VICTORY_TITLE";
		}
		
		// On a victory the opponent, player2, gets the retreat or disconnect stamp; on a defeat
		// player1 does. KO adds no stamp.
		SetupPlayerAccordingToReason(player2, _reason);

		if (string.IsNullOrEmpty(_bonusRawTransaction))
		{
			_bonusRawTransaction = null;
		}

		bonusRawTransaction = _bonusRawTransaction;
		if (bonusRawTransaction != null)
		{
			// Fills the bonus currency icon and amount from the raw transaction.
			InstanceManager.ResourcesCatalog.SetReward(bonusRewardCurrency, bonusRewardAmount, bonusRawTransaction);
		}
	}
	
	public void SetupDefeat(EReason _reason) {
		isVictory = false;
		
		if(title != null) {
			title.Tid = "TID_BATTLE_SUMMARY_DEFEAT_TITLE";
		}
			
		SetupPlayerAccordingToReason(player1, _reason);
	}
			
	private void SetupPlayerAccordingToReason(PlayerInfoViewInBattleResults _player, EReason _reason) {
		switch(_reason) {
		case EReason.Disconnected:
			_player.ShowStampDisconnected();
			break;
		case EReason.Retreat:
			_player.ShowStampRetreated();
			break;
		}
	}

	public bool IsVictory {
		get {return isVictory;}
	}
	#endregion

	#region Input
	public void OnTap() {
		// In Showing, a tap stops the coroutines on this component, snaps the VS circle to its
		// final rotation and enters Ready. In Ready, a tap plays the bonus animation if there is a
		// bonus, otherwise it closes. Taps in other states are ignored.
		switch(state) {
		case EState.Showing:
			if(playingShowingAnimation) {
				StopAllCoroutines();
			}
			
			if(vsCircleRotation != null) {
				vsCircleRotation.enabled = false;
				vsCircleRotation.transform.localRotation = Quaternion.Euler(vsCircleRotation.to);
			}
			
			SetState(EState.Ready);
			break;
		case EState.Ready:
			if(!string.IsNullOrEmpty(sfx)) {
				InstanceManager.AudioManager.PlayClip(sfx);
			}
			
			if (bonusRawTransaction != null) {
				SetState(EState.PlayingBonusAnimation);
			} else {
				SetState(EState.End);
			}
			break;
		}
	}
	#endregion

	#region Init
	public override void Open() {
		base.Open();
		SetState(EState.Opening);
	}
	
	protected override void OnOpenAnimationDone() {
		base.OnOpenAnimationDone();
		SetState(EState.Showing);
	}
	#endregion

	#region Showing
	/// <summary>
	/// The title scales from 7x down to its original size over 0.5 s, then player1 is shown. The VS
	/// label goes to 1.5x and the circle to 1x, with rotation starting when the label tween ends.
	/// Then player2 appears, followed by the bonus title, reward and button 0.1 s apart, or
	/// tap-to-continue when there is no bonus.
	/// </summary>
	IEnumerator ShowingRoutine() {
		yield return new WaitForSeconds(0.1f);
		
		StartHeader();
			
		if(title != null) {
			bool _isDone = false;
			NGUITools.SetActiveSelf(title.gameObject, true);
			Vector3 _originalScale = title.transform.localScale;
			title.transform.localScale = Vector3.one*7;
			TweenScale ts = TweenScale.Begin(title.gameObject, 0.5f, _originalScale);
			// Waits on the tween's finished callback instead of a fixed delay.
			ts.AddOnFinished(() => { _isDone = true; });
			while(!_isDone) {
				yield return null;
			}
		}
		
		yield return new WaitForSeconds(0.1f);
		
		if(player1 != null) {
			yield return StartCoroutine(player1.ShowingRoutine(true));
		}
		
		if(vsRoot != null) {
			NGUITools.SetActiveSelf(vsRoot, true);
			
			if(vsLabel != null) {
				float _time = DEFAULT_ANIM_DURATION;
				vsLabel.transform.localScale = Vector3.one*7;
				vsCircle.transform.localScale = Vector3.one*7;
				TweenScale ts = TweenScale.Begin(vsLabel, _time, Vector3.one*1.5f);
				ts.AddOnFinished(StartRotating);
				TweenScale.Begin(vsCircle, _time, Vector3.one);
			}
			
			yield return new WaitForSeconds(0.1f);
		}
		
		if(player2 != null) {
			yield return StartCoroutine(player2.ShowingRoutine(false));
		}

		if (bonusRawTransaction != null) {
			if (bonusRoot != null) {
				if(bonusTitle != null)
					NGUITools.SetActiveSelf(bonusTitle, false);
				if(bonusRewardRoot != null)
					NGUITools.SetActiveSelf(bonusRewardRoot, false);
				if(bonusButton != null)
					NGUITools.SetActiveSelf(bonusButton.gameObject, false);
				NGUITools.SetActiveSelf(bonusRoot, true);
			}
				

			yield return new WaitForSeconds(0.1f);
			if (bonusTitle != null)
				NGUITools.SetActiveSelf(bonusTitle, true);
			yield return new WaitForSeconds(0.1f);
			if (bonusRewardRoot != null)
				NGUITools.SetActiveSelf(bonusRewardRoot, true);
			yield return new WaitForSeconds(0.1f);
			if (bonusButton != null)
				NGUITools.SetActiveSelf(bonusButton.gameObject, true);
		} else if (tapToContinue != null) {
			NGUITools.SetActiveSelf(tapToContinue, true);
		}
		
		SetState(EState.Ready);
		yield return null;
	}
	
	void StartRotating() {
		if(vsCircleRotation != null) {
			vsCircleRotation.enabled = true;
		}
	}
	
	IEnumerator LoadHeaderPrefab() {
		// isVictory is read when Start runs, so a victory set afterwards still loads the defeat
		// header.
		string _name = isVictory ? "victory_header" : "defeat_header";
		string _prefabName = "Prefabs/victory_defeat_headers/" + _name;
		ResourceRequest request = Resources.LoadAsync (_prefabName);
		yield return request;
		GameObject _go = GameObject.Instantiate(request.asset) as GameObject;
		if (_go != null) {
			if(root != null) {
				_go.transform.parent = root.transform;
			}
			_go.transform.localPosition = new Vector3(-23,178f,0f);
			_go.transform.localScale = new Vector3(70,70,1f);
			// Moved to the Over2D layer, the same layer the bonus currencies fly on.
			NGUITools.SetChildLayer(_go.transform, LayerMask.NameToLayer("Over2D"), false);
			headerAnimator = _go.GetComponentInChildren<Animator>();
	
			// Stays hidden until StartHeader activates it.
			_go.SetActive(false);
		}
		yield return null;
	}
	
	private void StartHeader() {
		if(headerAnimator != null && !headerStarted) {
			headerStarted = true;
			headerAnimator.gameObject.SetActive(true);
			headerAnimator.SetBool("PlayEnter", true);

			if(headerSound != null) {
				InstanceManager.AudioManager.PlayClip(headerSound);
			}
		}
	}
	#endregion

	#region Other Methods
	protected override void Update() {
		base.Update();

		bool _timerFinished = false;

		// Counts down only while a timer is set. Reaching zero fires once and resets the timer to
		// -1.
		if (time > 0f)
		{
			time -= Time.deltaTime;
			if (time <= 0f)
			{
				time = -1f;
				_timerFinished = true;
			}
		}

		switch(state) {
		case EState.Showing:
			// The routine starts only after the header loads, and playingShowingAnimation keeps it
			// from starting twice. Until the header loads, only a tap leaves Showing.
			if(headerAnimator != null && !playingShowingAnimation) {
				playingShowingAnimation = true;
				StartCoroutine(ShowingRoutine());
			}
			break;

		case EState.PlayingBonusAnimation:
			if (_timerFinished)
				SetState(EState.End);
			break;
		}
	}

	private void SetVisible(bool _value) {
		if(title != null) {
			NGUITools.SetActiveSelf(title.gameObject, _value);
		}
		
		if(player1 != null) {
			player1.SetPlayerComponentsVisible(_value);
		}
		
		if(player2 != null) {
			player2.SetPlayerComponentsVisible(_value);
		}
		
		if(vsRoot != null) {
			NGUITools.SetActiveSelf(vsRoot, _value);
		}

		// When shown, exactly one of tap-to-continue and the bonus block is visible, depending on
		// whether there is a bonus. When hidden, both are off.
		bool _tapToContinue = _value;
		bool _bonusRoot = _value;
		if (_value)
		{
			if (bonusRawTransaction != null)
				_tapToContinue = false;
			else
				_bonusRoot = false;
		}

		if(tapToContinue != null) {
			NGUITools.SetActiveSelf(tapToContinue, _tapToContinue);
		}

		if (bonusRoot != null)
		{
			NGUITools.SetActiveSelf(bonusRoot, _bonusRoot);
		}
	}
	#endregion
}
