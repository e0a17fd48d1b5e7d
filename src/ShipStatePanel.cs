/*
 * Shows a ship's repair or upgrade progress on a panel that uses Follow3D to track an object.
 * Update polls the assigned ship each frame. It shows or hides the root only when the state
 * changes, and updates the fill bar every frame. Event handlers destroy the panel when the
 * followed object is destroyed, and hide it while the blur curtain is shown. isActive records
 * whether the ship's state wants the panel visible, so that removing the curtain does not reveal
 * an idle panel.
 */
using UnityEngine;

public class ShipStatePanel : MonoBehaviour, EventListener 
{
	public GameObject 	root;
	public UILabel 		stateLabel;
	public UISprite 	fill;
	public GameObject 	fillBarSection;

	private ShipData 	ship;
	private Follow3D 	follower;

	public ShipData.EState	lastKnownState;

	private bool			isActive = true;

	private void Awake() 
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.GameObjectDestroyed, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.UIShowBlurFrom3DCurtain, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.UIHideBlurFrom3DCurtain, this);

		follower = GetComponent<Follow3D>();
	}

	private void OnDestroy()
	{
		if( EventManager.Instance != null )
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.GameObjectDestroyed, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowBlurFrom3DCurtain, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideBlurFrom3DCurtain, this);
		}
	}
	
	void Update () 
	{
		if( ship != null )
		{
			// Label and visibility are touched only on a state change; the fill below runs every
			// frame.
			if( lastKnownState != ship.CurrentState )
			{
				if( ship.CurrentState != ShipData.EState.IDLE )
				{
					SetActive( true );

					if( ship.CurrentState == ShipData.EState.REPAIRING )
					{
						stateLabel.text = "REPAIRING";
						fillBarSection.SetActive( true );
					}
					else
					{
						// Every non-idle state other than REPAIRING is labelled UPGRADING.
						stateLabel.text = "UPGRADING";
						fillBarSection.SetActive( true );
					}
				}
				else
				{
					SetActive(false);
				}

				lastKnownState = ship.CurrentState;
			}

			// The fill is set only for REPAIRING and UPGRADING; in any other state it keeps its
			// last value.
			if( ship.CurrentState == ShipData.EState.REPAIRING )
			{
				fill.fillAmount = (float)ship.GetRepairDelta();
			}
			else
			if( ship.CurrentState == ShipData.EState.UPGRADING )
			{
				fill.fillAmount = (float)ship.GetUpgradeDelta();
			}
		}
	}

	public void SetShip( ShipData _ship )
	{
		ship = _ship;
	}

	public void OnCustomEvent (EventManager.EventName type, CustomEvent ev)
	{
		switch( type )
		{
		   case EventManager.EventName.GameObjectDestroyed:
			{ 
			    GameObjectDestroyed goD = ev as GameObjectDestroyed;
				// Matches by transform, and drops the follow target before destroying this panel.
				if( follower.follow == goD.go.transform )
				{
					follower.follow = null;
					Destroy( gameObject );
				}
			}
		   break;
		   
		   case EventManager.EventName.UIShowBlurFrom3DCurtain:
		   {
				// The curtain events change only root visibility and leave isActive alone, so the
				// panel's own state is kept across the curtain.
				if( isActive )
					SetRootActive( false );
		   }
		   break;
		   
		   case EventManager.EventName.UIHideBlurFrom3DCurtain:
		   {
		   		if( isActive )
					SetRootActive( true );
		   }
		   break;
		}
	}
	
	private void SetActive( bool _value )
	{
		isActive = _value;
		SetRootActive( isActive );
	}
	
	private void SetRootActive( bool _value )
	{
		if( root != null )
			root.SetActive( _value );
	}
}
