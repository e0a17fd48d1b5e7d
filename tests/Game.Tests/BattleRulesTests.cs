using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The battle rules, worked out by OfflineAuthorizationService and the ship and room models: the
/// player's ship (ship_dps_001: laser, shield, kamikaze) meets an enemy prepared by the navigation
/// scene's NavigationController. Both sides are played here, through the fight manager as the
/// player's controls and the computer's AI do, and no hit is critical.
/// </summary>
public class BattleRulesTests
{
	[Fact]
	public void FlaresStopBlockableShotsAndShieldsTakeTheDamageFirst()
	{
		PvPFightManager fight = Fight("enm_carrier_001");
		ShipController me = Me(fight), enemy = Enemy(fight);
		RoomView laser = Room(me, "laser_001"), target = Room(enemy, "shield_001");
		GameRun.Frames(6.5f);
		Use(fight, Room(enemy, "flare_001"), null);
		Use(fight, target, null);
		GameRun.Frames(0.2f);
		Assert.Equal(2, enemy.model.currentFlares);
		Assert.Equal(8, enemy.model.currentShield);

		// Each flare stops a shot whole.
		Fire(fight, me, laser, target);
		Fire(fight, me, laser, target);
		Assert.Equal(0, enemy.model.currentFlares);
		Assert.Equal(8, enemy.model.currentShield);
		Assert.Equal(20, target.model.currentHP);

		// The shield takes 6 of 6, then its last 2: 4 reach the room and the hull.
		Fire(fight, me, laser, target);
		Assert.Equal(2, enemy.model.currentShield);
		Assert.Equal(20, target.model.currentHP);
		Assert.Equal(120, enemy.model.currentHP);
		Fire(fight, me, laser, target);
		Assert.Equal(0, enemy.model.currentShield);
		Assert.Equal(16, target.model.currentHP);
		Assert.Equal(116, enemy.model.currentHP);
	}

	[Fact]
	public void RoomsCostEnergyThatComesBackOverTimeAndWeaponsFireAfterTheirCharge()
	{
		PvPFightManager fight = Fight("enm_raider_001");
		ShipController me = Me(fight), enemy = Enemy(fight);
		RoomView laser = Room(me, "laser_001"), target = Room(enemy, "laser_001");
		RoomModel special = Room(me, "special_kamikaze_001").model;

		// Without energy the authority refuses, and the player gets back what was paid.
		Assert.False(me.IsRoomReady(laser));
		Use(fight, laser, target);
		Assert.True(me.model.currentEnergy < 0);
		GameRun.Frames(0.1f);
		Assert.InRange(me.model.currentEnergy, 0f, 0.2f);
		Assert.Equal(0f, special.GetLoading());
		Assert.False(laser.model.IsActivated());

		// Energy comes back at energyGenRate a second, up to maxEnergy.
		GameRun.Frames(12);
		Assert.Equal(10f, me.model.currentEnergy);

		// The laser costs 3, which also loads the special room; its shot lands after chargingTime.
		Use(fight, laser, target);
		GameRun.Frames(0.5f);
		Assert.InRange(me.model.currentEnergy, 7.4f, 7.6f);
		Assert.Equal(3f / 12f, special.GetLoading(), 3);
		Assert.Equal(20, target.model.currentHP);
		GameRun.Frames(0.7f);
		Assert.Equal(14, target.model.currentHP);
		Assert.Equal(94, enemy.model.currentHP);
	}

	[Fact]
	public void DronesFireOnTheirOwnUpToTheShipsMaximumAndCanBeShotDown()
	{
		PvPFightManager fight = Fight("enm_carrier_001");
		ShipController me = Me(fight), enemy = Enemy(fight);
		RoomView launcher = Room(enemy, "drone_attack_001");
		int roomsHP = me.model.rooms.Sum(r => r.currentHP);
		WaitReady(enemy, launcher);
		Use(fight, launcher, null);
		GameRun.Frames(0.1f);
		DroneView drone = Object.FindObjectOfType<DroneView>();
		Assert.Equal(enemy.model.drones.Single(), drone.model);
		Assert.Contains(Object.FindObjectsOfType<ContextHUD>(), m => m.drone == drone);

		// After its attack delay it fires droneFireRate shots a second of droneDamage at rooms.
		GameRun.Frames(3);
		int lost = roomsHP - me.model.rooms.Sum(r => r.currentHP);
		Assert.InRange(lost, 2, 6);
		Assert.Equal(0, lost % 2);
		Assert.Equal(100, me.model.currentHP);

		// maxDrones (2) fly at most: the launcher is of no use with two.
		WaitReady(enemy, launcher);
		Use(fight, launcher, null);
		GameRun.Frames(0.1f);
		Assert.Equal(2, enemy.model.drones.Count);
		Assert.False(launcher.model.IsUseful());

		// The laser shoots a drone down (10 HP, 6 a shot): it is gone from the ship and the scene,
		// and another can be launched.
		RoomView laser = Room(me, "laser_001");
		Fire(fight, me, laser, drone);
		Assert.Equal(4, drone.model.currentHP);
		Fire(fight, me, laser, drone);
		Assert.Single(enemy.model.drones);
		Assert.True(drone == null);
		Assert.True(launcher.model.IsUseful());
	}

	[Fact]
	public void TheSpecialRoomLoadsFromTheEnergySpentAndTheKamikazeCrashesTheDronesThroughShields()
	{
		PvPFightManager fight = Fight("enm_carrier_001");
		ShipController me = Me(fight), enemy = Enemy(fight);
		RoomView launcher = Room(enemy, "drone_attack_001"), special = Room(enemy, "special_kamikaze_001");
		RoomView shield = Room(me, "shield_001");

		// Two drones and a shield: 4 + 4 + 4 spent load costLoading (12). The player's shield
		// takes the drones' first shots.
		WaitReady(me, shield);
		Use(fight, shield, null);
		WaitReady(enemy, launcher);
		Use(fight, launcher, null);
		WaitReady(enemy, launcher);
		Use(fight, launcher, null);
		Assert.Equal(8f / 12f, special.model.GetLoading(), 3);
		Assert.False(enemy.IsRoomReady(special));
		WaitReady(enemy, Room(enemy, "shield_001"));
		Use(fight, Room(enemy, "shield_001"), null);
		Assert.True(enemy.IsRoomReady(special));

		// The player's shield does not stop the blast: each drone hits the hull for 30 (the drones'
		// shots only hit rooms).
		WaitReady(me, shield);
		Use(fight, shield, null);
		WaitReady(enemy, special);
		Use(fight, special, null);
		GameRun.Frames(0.2f);
		Assert.Empty(enemy.model.drones);
		Assert.Empty(Object.FindObjectsOfType<DroneView>());
		Assert.Equal(40, me.model.currentHP);
		Assert.True(me.model.currentShield > 0);
		Assert.Equal(0f, special.model.GetLoading());
	}

	[Fact]
	public void AShipWithoutHullLosesAndASurrenderLosesAtOnce()
	{
		// The player's ship comes in with 10 HP; the enemy's laser hits room and hull for 6.
		PvPFightManager fight = Fight("enm_raider_001", 10);
		ShipController me = Me(fight), enemy = Enemy(fight);
		EndFight end = null;
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, new GameRun.Listener(e => end = e as EndFight));
		Fire(fight, enemy, Room(enemy, "laser_001"), Room(me, "laser_001"));
		Assert.Equal(4, me.model.currentHP);
		Fire(fight, enemy, Room(enemy, "laser_001"), Room(me, "laser_001"));
		Assert.Equal(0, me.model.currentHP);
		// The end waits for the ship's end (3 s at most), then is told.
		EventManager.Instance.DispatchEvent(EventManager.EventName.RetreatFight);
		Assert.True(GameRun.Until(() => end != null, 5));
		Assert.Equal(enemy.GetOwner(), end.winner);
		Assert.Equal(0, end.reason);
		Assert.Equal(PvPFightManager.EFightState.END, fight.state);
		Assert.Equal(0, InstanceManager.MyUserData.currentShip.currentHP);

		// A fight without countdown offers the surrender in the pause menu; confirmed, it ends the
		// fight at once.
		fight = Fight("enm_raider_001", -1, false);
		end = null;
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, new GameRun.Listener(e => end = e as EndFight));
		ExternalViewUI hud = fight.GetHud();
		Assert.True(hud.pauseBtn.activeInHierarchy);
		GameRun.Click(hud.pauseBtn);
		SettingsUI pause = null;
		Assert.True(GameRun.Until(() => (pause = InstanceManager.PopupManager.GetLastPopup() as SettingsUI) != null, 2));
		Assert.True(pause.isPauseMenu);
		Assert.Equal(0f, Time.timeScale);
		GameRun.Click(pause.surrenderButton);
		GameRun.Frames(0.5f);
		PopupMessage confirm = InstanceManager.PopupManager.GetLastPopup() as PopupMessage;
		GameRun.Click(confirm.yesButton);
		Assert.True(GameRun.Until(() => end != null, 2));
		Assert.Equal(Enemy(fight).GetOwner(), end.winner);
		Assert.Equal(2, end.reason);
		Assert.Equal(1f, Time.timeScale);
	}

	// ---- helpers ----

	/// <summary>
	/// Starts the game, goes to the navigation scene and fights the enemy there (the player's ship
	/// with the given HP, else whole), with no computer player and no critical hits.
	/// </summary>
	private static PvPFightManager Fight(string _enemySku, int _hp = -1, bool _useCountdown = true)
	{
		GameRun.StartInCity();
		if(_hp >= 0)
		{
			InstanceManager.MyUserData.currentShip.SetHP(_hp);
		}
		UISceneController.Instance.FlowStartGoingToScene(FlowManager.EScene.WorldMapAndNavigation);
		NavigationController navigation = null;
		Assert.True(GameRun.Until(() => (navigation = Object.FindObjectOfType<NavigationController>()) != null, 5));
		GameRun.Frames(0.5f);
		navigation.PrepareToEncounter(true, _enemySku, null, 0, _useCountdown);
		navigation.StartBattle(true, true, false, false);
		PvPFightManager fight = Object.FindObjectOfType<PvPFightManager>();
		foreach(PVPAI ai in Object.FindObjectsOfType<PVPAI>())
		{
			ai.enabled = false;
		}
		Me(fight).model.shipData.criticalShipChance = 0;
		Enemy(fight).model.shipData.criticalShipChance = 0;
		Assert.True(GameRun.Until(() => fight.state == PvPFightManager.EFightState.FIGHT, 10));
		return fight;
	}

	private static ShipController Me(PvPFightManager _fight)
	{
		return _fight.GetShipById(InstanceManager.RequestNetwork.i_uid);
	}

	private static ShipController Enemy(PvPFightManager _fight)
	{
		return _fight.GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
	}

	private static RoomView Room(ShipController _ship, string _sku)
	{
		return _ship.view.slots.Select(s => s.roomView).First(r => r != null && r.model.roomData.sku == _sku);
	}

	/// <summary>Asks for the room, on the target when given, as the controls and the AI do.</summary>
	private static void Use(PvPFightManager _fight, RoomView _room, MonoBehaviour _target)
	{
		if(_target is RoomView)
		{
			_fight.AuthActivateRoomOn(_room, (RoomView)_target);
		}
		else if(_target is DroneView)
		{
			_fight.AuthActivateRoomOn(_room, (DroneView)_target);
		}
		else
		{
			_fight.AuthActivateRoom(_room);
		}
		if(_target != null)
		{
			_room.PreactivationOn(_target.gameObject);
		}
		else
		{
			_room.Preactivation();
		}
	}

	/// <summary>
	/// Waits until the scene's copy of the ship shows the room ready, and a frame more: the
	/// authority's copy starts a frame behind (the fight starts after its update), so the controls
	/// and the AI, which update before the scene's ships, ask a frame later as well.
	/// </summary>
	private static void WaitReady(ShipController _ship, RoomView _room)
	{
		Assert.True(GameRun.Until(() => _ship.IsRoomReady(_room), 10));
		GameRun.Frames(Program.FrameTime);
	}

	/// <summary>Fires the weapon at the target once it is ready, and waits for the shot.</summary>
	private static void Fire(PvPFightManager _fight, ShipController _ship, RoomView _weapon, MonoBehaviour _target)
	{
		WaitReady(_ship, _weapon);
		Use(_fight, _weapon, _target);
		GameRun.Frames(_weapon.model.roomData.weapon.charge + 0.2f);
	}
}
