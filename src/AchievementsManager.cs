using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

using System.Xml.Serialization;

/// <summary>
/// Turns ship level and chapter progress events into achievement progress fractions for the score
/// service. Definitions must be loaded through AdquireDefinitions before any tracked event arrives,
/// since OnCustomEvent reads them without a null check.
/// </summary>
public class AchievementsManager : EventListener
{
	//-----------------------------------------------
	// Const
	//-----------------------------------------------
	private static readonly string ACHIEVEMENT_TYPE_KEY = "type";
	private static readonly string ACHIEVEMENT_TARGET_KEY = "target";
	private static readonly string ACHIEVEMENT_AMOUNT_KEY = "amount";

	//-----------------------------------------------
	// Attributes
	//-----------------------------------------------
	private Dictionary<string, DefinitionNode> definitions;


	//-----------------------------------------------
	// Methods
	//-----------------------------------------------
	public void Init()
	{
		//Track events to check achievements
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarUpgradeShip, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarRefreshShips, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.CheckShipAchievements, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.ChapterProgress, this, false);
	}

	public void AdquireDefinitions()
	{
		//Load definitions
		definitions = DefinitionsManager.Instance.GetDefinitions("achievements");
	}

	public void Unload()
	{
		//Remove events
		EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarUpgradeShip, this);
		EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarRefreshShips, this);
		EventManager.Instance.RemoveEventListener(EventManager.EventName.CheckShipAchievements, this);
		EventManager.Instance.RemoveEventListener(EventManager.EventName.ChapterProgress, this);

		//Clear definitions
		definitions = null;
	}

	public void OnCustomEvent(EventManager.EventName name, CustomEvent ev)
	{
		DefinitionNode achievementNode = null;
		IEnumerator<DefinitionNode> achievementsIterator = null;

		switch (name)
		{
		case EventManager.EventName.HangarRefreshShips:
		case EventManager.EventName.HangarUpgradeShip:
		case EventManager.EventName.CheckShipAchievements:
			// An empty upgradedShip means "check every shipLevel achievement", so refresh and
			// check events re-evaluate all ships from user data.
			achievementsIterator = (IEnumerator<DefinitionNode>)definitions.Values.GetEnumerator();

			string upgradedShip = string.Empty;

			//Extract ship info if event is upgrade
			if (ev is HangarUpgradeShip)
			{
				// On an upgrade only achievements whose target matches this ship type are
				// refreshed.
				upgradedShip = ((HangarUpgradeShip)ev).upgrade.type;
			}

			//Validate all achievements
			while (achievementsIterator.MoveNext())
			{
				achievementNode = achievementsIterator.Current;

				//Check only shipLevel achievements
				if (achievementNode.Get(ACHIEVEMENT_TYPE_KEY).Equals("shipLevel"))
				{
					string requiredShip = achievementNode.Get(ACHIEVEMENT_TARGET_KEY);

					//Refresh only if checking all or the upgraded ship is the needed one
					if (requiredShip.Equals(upgradedShip) || string.Empty.Equals(upgradedShip))
					{
						//Calculate progress
						int requiredLevel = System.Convert.ToInt32(achievementNode.Get(ACHIEVEMENT_AMOUNT_KEY));
						// Ships the user does not have count as level 0 and report nothing.
						int currentLevel = 0;

						//If upgrade event, the level we are going to achieve is on the event
						if (ev is HangarUpgradeShip)
						{
							// The event carries the level being reached, which may not yet be
							// stored in user data.
							currentLevel = ((HangarUpgradeShip)ev).upgrade.level;
						}
						//Otherwise we need the current level of the ship
						else
						{
							ShipData shipData = InstanceManager.MyUserData.GetAvailableShipByType(requiredShip);
							currentLevel = (shipData != null ? shipData.level : 0);
						}

						//Report progress if level greater than 0
						if (currentLevel > 0)
						{
							// Progress is a fraction of the required level, e.g. level 3 of
							// required 5 gives 0.6. It is not clamped, so a level above the
							// requirement reports more than 1.
							InstanceManager.ScoreManager.ReportAchievementProgress(achievementNode.Get("sku"), (double)currentLevel / (double)requiredLevel);
						}
					}
				}
			}

			break;

		case EventManager.EventName.ChapterProgress:
			//Get info
			achievementsIterator = (IEnumerator<DefinitionNode>)definitions.Values.GetEnumerator();
			ChapterProgress progress = (ChapterProgress)ev;

			//Validate all achievements
			while (achievementsIterator.MoveNext())
			{
				achievementNode = achievementsIterator.Current;

				//Check only completeChapter achievements
				if (achievementNode.Get(ACHIEVEMENT_TYPE_KEY).Equals("completeChapter"))
				{
					string requiredChapter = achievementNode.Get(ACHIEVEMENT_TARGET_KEY);

					//Refresh only if updating required chapter and progress is greater than 0
					if (requiredChapter.Equals(progress.chapterSku) && progress.progress > 0)
					{
						// Chapter progress arrives as a percentage, so 40 becomes 0.4.
						InstanceManager.ScoreManager.ReportAchievementProgress(achievementNode.Get("sku"), (double)progress.progress / 100.0);
					}
				}
			}
			break;
		}
	}
}
