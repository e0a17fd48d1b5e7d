/*
 * Extends the player view for the battle results screen with a score and its change, a
 * most-used-rooms label, a rank separator and background, and a stamp for a disconnected or
 * surrendered player. Setters store amounts and flags that the overridden
 * SetPlayerComponentsVisible and ShowingRoutine read later. For that reason SetScoreInfo, the
 * stamp methods, LoadRoomsAligned and the rank setters must run before the reveal.
 * LoadRoomsAligned pads the row with empty slots up to three, and the staged reveal shows the
 * first rooms one by one before turning on the padding together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

public class PlayerInfoViewInBattleResults : PlayerInfoView {
	public UISprite scoreIcon;
	public UILabel score;
	public UILabel scoreDiff;

	/// <summary>
	/// Set by SetScoreInfo; gates the score icon, score and diff in both reveal paths.
	/// </summary>
	bool showScore;

	public UILabel mostUsedRoomsLabel;
	public GameObject rankSeparator;
	public GameObject rankBg;

	public GameObject stampRoot;
	public UILabel stampLabel;

	/// <summary>
	/// Number of padding slots added by the latest LoadRoomsAligned; zero until then.
	/// </summary>
	private int emptyRoomsAmount;

	private long scoreAmount;
	private int scoreDiffAmount;

	/// <summary>
	/// Set only when a stamp label exists to receive the text.
	/// </summary>
	private bool stampIsAvailable;

	public override void OnDestroy() 
	{
		base.OnDestroy ();

		scoreIcon = null;
		score = null;
		scoreDiff = null;
		mostUsedRoomsLabel = null;
		rankSeparator = null;
		rankBg = null;
		stampRoot = null;
		stampLabel = null;
	}

	public void ShowStampDisconnected() {
		ShowStamp("TID_BATTLE_SUMMARY_SIGN_DISCONNECTED");
	}

	public void ShowStampRetreated() {
		ShowStamp("TID_BATTLE_SUMMARY_SIGN_SURRENDERED");
	}

	private void ShowStamp(string _tid) {
		if (stampLabel != null) {
			stampLabel.Tid = _tid;
			stampIsAvailable = true;
		}
	}

	/// <summary>
	/// Stores the values for later reveals. The diff text gets a plus sign only when positive, e.g.
	/// 25 gives "(+25)" and -10 gives "(-10)"; a diff of 0 gives "(0)" but stays hidden.
	/// </summary>
	public void SetScoreInfo (long _score, int _scoreDiff, bool _show) {
		scoreAmount = _score;

		if (score != null) {
			score.SetText(_score + "", true);
		}

		scoreDiffAmount = _scoreDiff;
		showScore = _show;

		if (scoreDiff != null) {
			scoreDiff.enabled = showScore && _scoreDiff != 0;
			string _bracket = _scoreDiff > 0 ? "(+" : "(";
			scoreDiff.SetText(_bracket + _scoreDiff + ")", true);
			// Negative diffs use one color; zero and positive diffs use the other.
			string _color = _scoreDiff < 0 ? "d9542e" : "0ec9c6";
			scoreDiff.color = MyUtils.HexToColor(_color);
		}
	}

	/// <summary>
	/// After the base toggle, the score parts show only when the score is nonzero and showScore is
	/// set. The diff shows only when it is nonzero. The separator and background need a rank, and
	/// the stamp needs a stamp to have been set.
	/// </summary>
	public override void SetPlayerComponentsVisible(bool _value) {
		base.SetPlayerComponentsVisible(_value);

		bool _active = _value && scoreAmount != 0;
		if (scoreIcon != null) {
			scoreIcon.enabled = _active && showScore;
		}
		if (score != null) {
			score.enabled = _active && showScore;
		}
		if (scoreDiff != null) {
			scoreDiff.enabled = _value && scoreDiffAmount != 0 && showScore;
		}
		if (mostUsedRoomsLabel != null) {
			mostUsedRoomsLabel.enabled = _value;
		}

		_active = _value && rankIsAvailable;
		if (rankSeparator != null) {
			NGUITools.SetActiveSelf(rankSeparator.gameObject, _active);
		}
		if (rankBg != null) {
			NGUITools.SetActiveSelf(rankBg.gameObject, _active);
		}

		_active = _value && stampIsAvailable;
		if (stampRoot != null) {
			NGUITools.SetActiveSelf(stampRoot.gameObject, _active);
		}
	}

	/// <summary>
	/// The virtual call already reaches this class's routine, so this matches the base behaviour.
	/// </summary>
	public override void StartShowing (bool completeIntro) {
		StartCoroutine(ShowingRoutine(completeIntro));
	}

	/// <summary>
	/// The full intro shows, in order, the profile, the label, the rooms, the name, the icon, the
	/// ship details, the stamp, the score with its count-up, and then the rank. Without the intro,
	/// everything turns on at once through ShowPlayerComponents.
	/// </summary>
	public override IEnumerator ShowingRoutine (bool completeIntro)
	{
		float time = 0.1f;
		if (completeIntro) {
			profileRoot.SetActive(true);
			yield return new WaitForSeconds(time);

			if (mostUsedRoomsLabel != null) {
				mostUsedRoomsLabel.enabled = true;
				yield return new WaitForSeconds(time);
			}

			//rooms
			roomButtonsGridAttack.gameObject.SetActive(true);
			roomsBack.enabled = true;

			// The background fades to full alpha here, where the base fades to 0.5.
			TweenAlpha ta = TweenAlpha.Begin(roomsBack.gameObject, 0.1f, 1);
			ta.from = 0;
			
			foreach (GameObject _obj in rooms) {
				_obj.SetActive(false);
			}

			yield return new WaitForSeconds(0.1f);
			
			// Working rooms at left
			int _roomsCount = rooms.Count;
			// E.g. one room loaded with padding gives three buttons and two empties: the first
			// button appears with its own delay, and the other two appear together.
			int _count = _roomsCount - emptyRoomsAmount;
			int i = 0;
			for (i = 0; i < _count; i++) {
				rooms[i].SetActive(true);
				roomButtonsGridAttack.Reposition();
				yield return new WaitForSeconds(0.1f);
			}
			
			// Empty rooms
			if (emptyRoomsAmount > 0) {
				while (i < _roomsCount) {
					rooms[i].SetActive(true);
					i++;
				}
				roomButtonsGridAttack.Reposition();
			}
			
			// Name
			nameLabel.enabled = true;
			yield return new WaitForSeconds(time);
			
			// Ship icon
			shipIcon.enabled = true;
			yield return new WaitForSeconds(time);
			
			// Ship
			ship.enabled = true;

			if (shipPower != null) {
				shipPower.gameObject.SetActive(true);
			}
			if (iconShipPower != null) {
				iconShipPower.enabled = true;
			}

			level.enabled = true;
			yield return new WaitForSeconds(time);

			if (stampRoot!=null && stampIsAvailable) {
				NGUITools.SetActiveSelf(stampRoot.gameObject, true);
				yield return new WaitForSeconds(time);
			}

			if (scoreAmount != 0 && showScore) {
				if (scoreIcon != null) {
					scoreIcon.enabled = true;
				}
				if (score != null) {
					score.enabled = true;
				}
				yield return new WaitForSeconds(time);
			}

			// The diff is hidden here and shown again only after the count-up below, so a negative
			// or zero diff stays hidden in this path.
			if (scoreDiff != null) {
				scoreDiff.enabled = false;
			}
			if (scoreDiffAmount > 0 && showScore && score != null && scoreDiff != null) {
				// Counts the score up from its old value over one second of frame time. E.g. a
				// score of 1200 with a diff of 100 starts at 1100 and shows about 1150 after half
				// a second. The last frame clamps the time, so the count reaches the full diff.
				long _scoreAmountBefore = scoreAmount - scoreDiffAmount;
				float _time = 0;
				float _timeTarget = 1f;
				
				while (_time < _timeTarget) {
					_time += Time.deltaTime;
					if (_time > _timeTarget) {
						_time = _timeTarget;
					}

					int _currentScoreTime = (int)(scoreDiffAmount * _time / _timeTarget);
					score.SetText((_scoreAmountBefore + _currentScoreTime) + "", true);

					yield return null;
				}

				// Written after the loop so the label ends exactly on the stored score.
				score.SetText(scoreAmount + "", true);
				scoreDiff.SetText("(+" + scoreDiffAmount + ")", true);
				scoreDiff.SetText("(+" + scoreDiffAmount + ")", true);
				scoreDiff.enabled = true;
			}
			yield return new WaitForSeconds(time);

			//Position
			if (rankValue != null && rankIsAvailable) {
				// This block needs a value label and a positive rank. A league change is shown
				// instead of the title and value.
				if (rankSeparator != null) {
					NGUITools.SetActiveSelf(rankSeparator.gameObject, true);
				}
				yield return new WaitForSeconds(time);

				if (rankBg != null) {
					NGUITools.SetActiveSelf(rankBg.gameObject, true);
				}
				yield return new WaitForSeconds(time);

				if (rankHasChanged) {
					if (rankChange != null) {
						rankChange.enabled = true;
					}
					yield return new WaitForSeconds(time);
				} else {
					if (rankTitle != null) {
						rankTitle.enabled = true;
					}
					yield return new WaitForSeconds(0.2f);
					rankValue.enabled = true;
					yield return new WaitForSeconds(time);
				}
			}
		} else {
			ShowPlayerComponents();
			yield return new WaitForSeconds(time);
		}
	}

	/// <summary>
	/// Rebuilds the attack grid with every given room in BASIC mode, special and empty ones
	/// included, then pads it to three with empty slots. The padding goes after the rooms when left
	/// aligned and before them otherwise. E.g. one room gives one filled and two empty buttons;
	/// four rooms get no padding. A null list leaves no buttons.
	/// </summary>
	public void LoadRoomsAligned (List<RoomData> _rooms, bool _leftAligned = true) {
		foreach (GameObject _old in rooms) {
			NGUITools.Destroy(_old);
		}
		rooms.Clear();
		emptyRoomsAmount = 0;
		if (_rooms != null) {
			int i;
			int _roomCount = _rooms.Count;
			int _maxRooms = GetMaxRoomsAmount();
			emptyRoomsAmount = Mathf.Max(0, _maxRooms - _rooms.Count);
			if (emptyRoomsAmount > 0 && !_leftAligned) {
				AddEmptyRooms(emptyRoomsAmount);
			}
			for (i = 0; i < _roomCount; i++) {
				AddRoom(_rooms[i], RoomButton.EButtonViewMode.BASIC, roomButtonsGridAttack.gameObject);				
			}
			if (emptyRoomsAmount > 0 && _leftAligned) {
				AddEmptyRooms(emptyRoomsAmount);
			}
		}
	}

	/// <summary>
	/// Fixed slot count used for padding.
	/// </summary>
	private int GetMaxRoomsAmount() {
		return 3;
	}

	private void AddEmptyRooms(int _amount) {
		for (int i = 0; i < _amount; i++) {
			AddRoom(null, RoomButton.EButtonViewMode.EDIT_EMPTY, roomButtonsGridAttack.gameObject);
		}
	}

	/// <summary>
	/// Moves the new button and its children to the grid's layer so it is drawn on the same layer
	/// as the grid.
	/// </summary>
	protected override RoomButton AddRoom (RoomData _room, RoomButton.EButtonViewMode _mode, GameObject _grid) {
		RoomButton room = base.AddRoom(_room, _mode, _grid);
		NGUITools.SetLayer(room.gameObject, _grid.gameObject.layer, true);
		return room;
	}
}
