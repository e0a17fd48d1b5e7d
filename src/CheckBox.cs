/*
 * Toggles the tick object on each click of this object, starting in the checked state;
 * DestroyCheckBox removes the click handler that Awake added.
 */
using UnityEngine;

public class CheckBox : MonoBehaviour{
	public GameObject tick;
	public UILabel text;
	private bool boxChecked;

	void Awake(){
		boxChecked = true;
		UIEventListener.Get(gameObject).onClick += OnClickCheckBox;
	}

	public void DestroyCheckBox(){
		UIEventListener.Get(gameObject).onClick -= OnClickCheckBox;
	}

	void OnClickCheckBox(GameObject go){
		SetChecked(!boxChecked);
	}


	public bool IsChecked{
		get{
			return boxChecked;
		}
	}

	public void SetChecked(bool value){
		boxChecked = value;
		tick.SetActive(boxChecked);
	}
}
