/*
 * Defines the payload classes that EventManager routes to listeners, each a CustomEvent subclass
 * holding the data for one event name. Most constructors set the inherited type to their own
 * EventName and reset their fields, so a fresh instance is ready to fill and dispatch. Several
 * classes add Clear and Setup methods, so one instance can be refilled and dispatched again.
 * PopupEvent, MissionEvent and UICameraEvent do not pick a name in their constructors. For the
 * last two, the caller passes the event name to Setup.
 */
using UnityEngine;

/// <summary>
/// Sent when a hit lands on a ship slot; the sender fills in the target slot and the hit details
/// before dispatch.
/// </summary>
public class ShipDamageImpact : CustomEvent
{
	public SlotView to;
	public bool isFromShip;
	public bool isCritical;
	public bool hitShield;
	/// <summary>
	/// Starts as Vector3.one, which is not unit length (about 1.73), so the sender sets a real
	/// surface normal before dispatch.
	/// </summary>
	public Vector3 normal;
	public Vector3 position;

	public ShipDamageImpact()
	{
		type = EventManager.EventName.ShipDamageImpact;
		isFromShip = false;
		isCritical = false;
		hitShield = false;
		normal = Vector3.one;
		position = Vector3.zero;
	}
}

public class DroneDamageImpact : CustomEvent
{
	/// <summary>
	/// Drone that takes the hit; it stays null until the sender sets it.
	/// </summary>
	public DroneView to;
	public bool isCritical;
	
	public DroneDamageImpact()
	{
		type = EventManager.EventName.DroneDamageImpact;
		to = null;
		isCritical = false;
	}
}


/// <summary>
/// Carries the GameObject to highlight as a target.
/// </summary>
public class ShowTarget : CustomEvent
{
	public GameObject target;
	
	public ShowTarget()
	{
		type = EventManager.EventName.ShowTarget;
		target = null;
	}
}

/*******************************************************************************
 * HANGAR
 * 
 * ****************************************************************************/

public class HangarShowUpgrade : CustomEvent
{
	/// <summary>
	/// Ship data to show in the hangar upgrade view.
	/// </summary>
	public ShipData shipUpgrade;
	
	public HangarShowUpgrade()
	{
		type = EventManager.EventName.HangarShowUpgrade;
		shipUpgrade = null;
	}
}

public class HangarUpgradeShip : CustomEvent
{
	public ShipData upgrade;
	
	public HangarUpgradeShip()
	{
		type = EventManager.EventName.HangarUpgradeShip;
		upgrade = null;
	}
}

public class HangarSellRoom : CustomEvent
{
	/// <summary>
	/// Tells a listener where the sold room came from; a new event starts as Inventory.
	/// </summary>
	public enum EOrigin
	{
		Inventory,
		CurrentShip,
		Shop
	}

	public RoomData	room;
	public EOrigin	from;
	
	public HangarSellRoom()
	{
		// Dispatched under the HangarSellShip name, so listeners registered for that name receive
		// this payload.
		type = EventManager.EventName.HangarSellShip;
		room = null;
		from = EOrigin.Inventory;
	}
}

/*******************************************************************************
 * PVE
 * 
 * ****************************************************************************/

public class RoomPreActivated : CustomEvent
{
	/// <summary>
	/// The field initializer and the constructor both set null, so the field is null whichever one
	/// runs last.
	/// </summary>
	public RoomView room = null;

	public RoomPreActivated()
	{
		type = EventManager.EventName.RoomPreActivated;
		room = null;
	}
}

public class RoomActivated : CustomEvent
{
	public RoomView room;
	public GameObject target;

	public RoomActivated()
	{
		type = EventManager.EventName.RoomActivated;
		room = null;
		target = null;
	}
}

public class RoomDestroyed : CustomEvent
{
	public RoomView room;

	public RoomDestroyed()
	{
		type = EventManager.EventName.RoomDestroyed;
		room = null;
	}
}


public class ShieldEvent : CustomEvent
{
	public ShipView ship;
	/// <summary>
	/// Count carried with the shield event; starts at 0.
	/// </summary>
	public int ammount;
	  
	public ShieldEvent()
	{
		type = EventManager.EventName.ShieldEvent;
		ship = null;
		ammount = 0;
	}
}

public class FlaresEvent : CustomEvent
{
	public ShipView ship;
	public int     ammount;
	
	public FlaresEvent()
	{
		type = EventManager.EventName.FlaresEvent;
		ship = null;
		ammount = 0;
	}
}

public class MissileCommand : CustomEvent
{
	/// <summary>
	/// NONE is the starting value, so a listener can tell that the sender never set a command.
	/// </summary>
	public enum ECommand
	{
		NONE,
		START,
		DESTROY,
		BLOCKED,
		INTERCEPTED
	}
	/// <summary>
	/// The constructor leaves this unset, so by C# default it starts null.
	/// </summary>
	public Missile missile;
	public ECommand command;
	
	public MissileCommand()
	{
		type = EventManager.EventName.MissileCommand;
		command = ECommand.NONE;
	}
}

public class DroneCommand : CustomEvent
{
	public DroneView drone;
	/// <summary>
	/// Free-form command text; the constructor does not set it, so it starts null.
	/// </summary>
	public string	command;
	
	public DroneCommand()
	{
		type = EventManager.EventName.DroneCommand;
		drone = null;
	}
}


public class RepairSpecial : CustomEvent
{
	public long	owner;
	public int	repairValue;
	
	public RepairSpecial()
	{
		type = EventManager.EventName.RepairSpecial;
		// Starts at -100 instead of 0; a receiver sees -100 whenever the sender did not assign an
		// owner.
		owner = -100;
		repairValue = 0;
	}
}

public class RepairRoom : CustomEvent
{
	public RoomView	rv;
	/// <summary>
	/// The constructor does not set this, so it starts at 0 by C# default.
	/// </summary>
	public int	repairValue;
	
	public RepairRoom()
	{
		type = EventManager.EventName.RepairRoom;
		rv = null;
	}
}

public class TravelerMovesBack : CustomEvent
{
	/// <summary>
	/// Distance to move back; starts at 0.
	/// </summary>
	public float	distance;

	public TravelerMovesBack()
	{
		type = EventManager.EventName.TravelerMovesBack;
		distance = 0.0f;
	}
}

public class EndFight : CustomEvent
{
	/// <summary>
	/// Not set in the constructor, so it starts at 0; winner also starts at 0.
	/// </summary>
	public int   						reason;
	public long  						winner;
	/// <summary>
	/// PvP player records stay null unless the sender fills them.
	/// </summary>
	public SceneManager.PvPPlayerInfo	pvpUserInfo;
	public SceneManager.PvPPlayerInfo	pvpRivalInfo;
	
	public EndFight()
	{
		type				 = EventManager.EventName.EndFight;
		winner				 = 0;
		pvpUserInfo			 = null;
		pvpRivalInfo		 = null;
	}
}

/*******************************************************************************
 * HAZARD SKILL
 * 
 * ****************************************************************************/

public class HazardEvent : CustomEvent
{
	/// <summary>
	/// Starts as UNKNOWN together with a null hazard definition, both in the initializer and in the
	/// constructor.
	/// </summary>
	public SceneManager.HazardCommand	command = SceneManager.HazardCommand.UNKNOWN;
	public DefinitionNode				hazard = null;

	public HazardEvent()
	{
		type = EventManager.EventName.HazardEvent;
		command = SceneManager.HazardCommand.UNKNOWN;
		hazard = null;
	}
}

/*******************************************************************************
 * COLLISION
 * 
 * ****************************************************************************/

public class ShipsCollision : CustomEvent
{
	/// <summary>
	/// The two ships involved in the collision, in the order the sender gives them.
	/// </summary>
	public ShipView	ship1;
	public ShipView	ship2;
	
	public ShipsCollision()
	{
		type = EventManager.EventName.ShipsCollision;
		ship1 = null;
		ship2 = null;
	}
}

public class SpecialReplaced : CustomEvent
{
	public RoomModel	room;
	
	public SpecialReplaced()
	{
		type = EventManager.EventName.SpecialReplaced;
		room = null;
	}
}

/*******************************************************************************
 * WORLD MAP
 * 
 * ****************************************************************************/

public class WorldMapGoToBattle : CustomEvent
{
	/// <summary>
	/// Sku strings for the player's ship and the opponent; both start null.
	/// </summary>
	public string shipSku;
	public string	aiSku;
	
	public WorldMapGoToBattle()
	{
		type = EventManager.EventName.WorldMapGoToBattle;
		shipSku = null;
		aiSku = null;
	}
}

public class WorldMapClickOnNode : CustomEvent
{	
	/// <summary>
	/// Sku of the clicked map node; starts null.
	/// </summary>
	public string nodeSku;
	
	public WorldMapClickOnNode()
	{
		type = EventManager.EventName.WorldMapClickOnNode;
		nodeSku = null;
	}
}

public class WorldMapDoubleClickOnNode : CustomEvent
{	
	public string nodeSku;
	
	public WorldMapDoubleClickOnNode()
	{
		type = EventManager.EventName.WorldMapDoubleClickOnNode;
		nodeSku = null;
	}
}

public class WorldMapGoToNode : CustomEvent
{	
	public string nodeSku;

	public WorldMapGoToNode()
	{
		type = EventManager.EventName.WorldMapGoToNode;
		nodeSku = null;
	}
}

/*******************************************************************************
 * SPEECH
 * 
 * ****************************************************************************/

public class SpeechClickOnOption : CustomEvent
{	
	public int		optionId;
	public GameObject optionsContainer;
	
	public SpeechClickOnOption()
	{
		type = EventManager.EventName.SpeechClickOnOption;
		// Calls the same Clear that callers can use later, so a new instance and a cleared one are
		// in the same state.
		Clear();
	}
	
	/// <summary>
	/// Resets to -1 and null, so a reused instance carries no option from an earlier click.
	/// </summary>
	public void Clear()
	{
		optionId = -1;
		optionsContainer = null;
	}
}

public class SpeechExitSequence : CustomEvent
{
	/// <summary>
	/// Callback from SpeechPlayer to run when the sequence ends; Clear drops it together with the
	/// task.
	/// </summary>
	public SpeechPlayer.OnPlaySequenceDone	onPlaySequenceDone;
	public SpeechTask						speechTask;
	
	public SpeechExitSequence()
	{
		type = EventManager.EventName.SpeechExitSequence;
		Clear();
	}

	public void Clear()
	{
		onPlaySequenceDone = null;
		speechTask = null;
	}
}

public class PrepareEncounterEvent : CustomEvent
{
	/// <summary>
	/// Flag for the encounter setup; starts false.
	/// </summary>
	public bool front;
	
	public PrepareEncounterEvent()
	{
		type = EventManager.EventName.PrepareEncounter;
		front = false;
	}
	
}

/*******************************************************************************
 * POPUPS
 * 
 * ****************************************************************************/

public class PopupEvent : CustomEvent
{
	public Popup popup;
	
	/// <summary>
	/// This constructor does not set type, so the event name comes from the base constructor or
	/// from the sender before dispatch.
	/// </summary>
	public PopupEvent() : base()
	{
		popup = null;
	}
}

/*******************************************************************************
 * DEBUG
 * 
 * ****************************************************************************/

public class DebugCommand : CustomEvent
{
	public string command;
	
	public DebugCommand()
	{
		type = EventManager.EventName.DebugCommand;
		command = string.Empty;
	}
}

/*******************************************************************************
 * SOCIAL
 * 
 * ****************************************************************************/

public class MissionEvent : CustomEvent
{
	public Mission	mission = null;
	public bool 	accepted = false;
	
	/// <summary>
	/// No event name is set here; Setup supplies it, so one class can be sent under several mission
	/// event names.
	/// </summary>
	public MissionEvent() : base()
	{
	}
	
	private void Clear()
	{
		mission = null;
		accepted = false;
	}
	
	/// <summary>
	/// Clears first and then writes all three fields, so nothing is left over from an earlier
	/// dispatch.
	/// </summary>
	public void Setup(EventManager.EventName _type, Mission _mission, bool _accepted)
	{
		Clear();
		
		type = _type;
		accepted = _accepted;
		mission = _mission;
	}
}

/*******************************************************************************
 * UI
 * 
 * ****************************************************************************/

public class UIFadeEvent : CustomEvent
{
	/// <summary>
	/// None is the cleared state; the other values mark the start or end of a fade in or fade out.
	/// </summary>
	public enum EAction
	{
		None = 0,
		StartIn,
		FinishIn,
		StartOut,
		FinishOut,
	}

	public EAction action;
	/// <summary>
	/// Component that started the fade, so a listener can tell who asked for it.
	/// </summary>
	public MonoBehaviour dispatcher;
	public bool			 showLoading;
	
	public UIFadeEvent()
	{
		type = EventManager.EventName.UIFadeEvent;
		Clear();
	}
	
	private void Clear()
	{
		action		= EAction.None;
		dispatcher	= null;
		showLoading	= false;
	}
	
	/// <summary>
	/// Builds a fade-out start in one call: it clears first, then sets StartOut, the dispatcher and
	/// the loading flag.
	/// </summary>
	public void SetupStartOut(MonoBehaviour _dispatcher, bool _showLoading)
	{
		Clear();
		
		action = EAction.StartOut;
		dispatcher = _dispatcher;
		showLoading = _showLoading;
	}

}

public class UIButtonSceneEvent : CustomEvent
{
	public enum EAction
	{
		None = 0,
		Teach,
		Unlock,
		SetActive,
		SetInactive,
		SetVisible,
		SetInvisible,
		SetVisibleAll,
		SetInvisibleAll,
	}
	
	public EAction action;
	public UIMonoBehaviour.EButtonSceneId buttonId;
	/// <summary>
	/// Clear does not reset this callback, but Setup always overwrites it, so a Setup call never
	/// keeps an old callback.
	/// </summary>
	public EventDelegate.Callback onDone;
	
	public UIButtonSceneEvent()
	{
		type = EventManager.EventName.UIButtonSceneEvent;
		Clear();
	}
	
	private void Clear()
	{
		action = EAction.None;
		buttonId = UIMonoBehaviour.EButtonSceneId.None;
	}
	
	/// <summary>
	/// Clears first and then sets action, button and completion callback, so the instance can be
	/// reused for any button action.
	/// </summary>
	public void Setup(EAction _action, UIMonoBehaviour.EButtonSceneId _buttonId, EventDelegate.Callback _onDone)
	{
		Clear();
		
		action		= _action;
		buttonId	= _buttonId;
		onDone		= _onDone;
	}
}

public class UINoButton : CustomEvent
{
	/// <summary>
	/// Screen position for this event; the constructor does not set it, so it starts as
	/// Vector2.zero.
	/// </summary>
	public Vector2 screenPosition;
	
	public UINoButton()
	{
		type = EventManager.EventName.UINoButton;
	}	
}

/*******************************************************************************
 * TUTORIAL
 * 
 * ****************************************************************************/

public class TutorialEvent : CustomEvent
{
	public enum EAction
	{
		None = 0,
		Start,
		Finish,
	}
	
	public EAction action;	
	public FlowManager.ETutorialType		tutorialType;

	public TutorialEvent()
	{
		type = EventManager.EventName.TutorialEvent;
		Clear();
	}
	
	private void Clear()
	{
		action = EAction.None;
		tutorialType = FlowManager.ETutorialType.None;
	}
	
	/// <summary>
	/// Clears first and then stores the action and tutorial type, so a reused instance never mixes
	/// values from two dispatches.
	/// </summary>
	public void Setup(EAction _action, FlowManager.ETutorialType _tutorialType)
	{
		Clear();
		
		action = _action;
		tutorialType = _tutorialType;
	}
}

public class MissionInLogClicked : CustomEvent
{
	public long	id;

	public MissionInLogClicked()
	{
		type = EventManager.EventName.MissionInLogClicked;
		Clear();
	}
	
	public void Clear()
	{
		// -1 is the cleared id value.
		id = -1;
	}	
	
	/// <summary>
	/// Sets only the id, the only field, so no Clear call is needed first.
	/// </summary>
	public void Setup(long _id)
	{
		id = _id;
	}
}

public class MissionCancel : CustomEvent
{
	public long	id;
	
	public MissionCancel()
	{
		type = EventManager.EventName.MissionCancel;
		Clear();
	}
	
	public void Clear()
	{
		id = -1;
	}	
	
	public void Setup(long _id)
	{
		id = _id;
	}
}

public class ChapterProgress : CustomEvent
{
	public int progress;
	public string chapterSku;
	
	public ChapterProgress()
	{
		type = EventManager.EventName.ChapterProgress;
		Clear();
	}

	public void Clear()
	{
		progress = 0;
		chapterSku = string.Empty;
	}	
	
	/// <summary>
	/// Takes the sku first and the progress second, the opposite of the field order.
	/// </summary>
	public void Setup(string _chapterSku, int _progress)
	{
		progress = _progress;
		chapterSku = _chapterSku;
	}
}

public class UICameraEvent : CustomEvent
{
	/// <summary>
	/// Only Setup and Clear can change this, because the setter is private.
	/// </summary>
	public UICamera UICamera { get; private set; }

	public UICameraEvent()
	{
		Clear();	
	}

	private void Clear()
	{
		UICamera = null;
	}
	
	/// <summary>
	/// The caller picks the event name here, because the constructor leaves type unset.
	/// </summary>
	public void Setup(EventManager.EventName _event, UICamera _uiCamera)
	{
		type = _event;
		UICamera = _uiCamera;
	}
}
