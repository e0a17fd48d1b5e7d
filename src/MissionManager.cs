/*
 * Keeps a registry of Mission objects indexed two ways: by an id it assigns itself and by
 * difficulty. RegisterMission gives each new mission the next id and adds it to both dictionaries,
 * UnregisterMission removes it from both, and the getters read them. Both dictionaries are created
 * on first registration, so every getter returns null until then.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class MissionManager
{
	/// <summary>
	/// Created on first registration; Clear empties it but keeps the instance, so GetMissions then
	/// returns an empty list rather than null.
	/// </summary>
	private Dictionary<long, Mission> missionsById = null;

	private Dictionary<Mission.EDifficulty, List<Mission>> missionsByDifficulty = null;

	/// <summary>
	/// Last id handed out; starting at -1 makes the first registered mission get id 0.
	/// </summary>
	private long latestId = -1;
	
	public MissionManager ()
	{

	}

	/// <summary>
	/// Passing true also hands each mission to Mission.ReturnMission before the id dictionary is
	/// emptied. The difficulty index is dropped entirely and rebuilt on the next registration, and
	/// ids restart at 0.
	/// </summary>
	public void Clear(bool _returnMissions)
	{
		latestId = -1;
		if(missionsById != null)
		{
			if(_returnMissions)
			{
				Mission mission;
				foreach(KeyValuePair<long, Mission> pair in missionsById)
				{
					mission = pair.Value;
					Mission.ReturnMission(mission);
				}
			}
			missionsById.Clear ();
		}

		if(missionsByDifficulty != null)
		{
			missionsByDifficulty = null;
		}
	}

	public void RegisterMission(Mission _mission)
	{
		if(_mission != null)
		{
			if(missionsById == null)
			{
				missionsById = new Dictionary<long, Mission> ();
			}

			// ContainsValue scans every entry, so registration cost grows with the number of
			// missions; a duplicate is logged and keeps its existing id.
			if(missionsById.ContainsValue(_mission))
			{
				Debug.LogError("Mission has already been registered.");
			}else
			{
				latestId += 1;
				_mission.Id = latestId;
				missionsById.Add(_mission.Id, _mission);

				if(missionsByDifficulty == null)
				{
					missionsByDifficulty = new Dictionary<Mission.EDifficulty, List<Mission>> ();
				}
				
				Mission.EDifficulty key = _mission.Difficulty;
				
				if(!missionsByDifficulty.ContainsKey(key))
				{
					missionsByDifficulty.Add (key, new List<Mission>());
				}
				
				List<Mission> theList = missionsByDifficulty[key];
				theList.Add (_mission);
			}
		}
	}

	public void UnregisterMission(Mission _mission)
	{
		if(missionsById == null)
		{
			Debug.LogWarning("Assert: You're trying to remove a mission but no missions have been registered yet.");
		}else
		{
			if(_mission == null)
			{
				Debug.LogWarning("Assert: You're trying to unregister a null mission.");
			}else
			{
				long key = _mission.Id;
				if(missionsById.ContainsKey(key))
				{
					missionsById.Remove(key);

					if(missionsByDifficulty != null)
					{
						// The list is looked up by the mission's current Difficulty, so that value
						// must still match the one it had when registered.
						Mission.EDifficulty difficulty = _mission.Difficulty;
						
						if(!missionsByDifficulty.ContainsKey(difficulty))
						{
							Debug.LogWarning("Assert: No missions with difficulty "+difficulty+" have been registered yet.");
						}else
						{
							List<Mission> theList = missionsByDifficulty[difficulty];
							if(theList.Contains(_mission))
							{
								theList.Remove(_mission);
							}else
							{
								Debug.LogWarning("Assert: Mission with id "+key+" hasn't been registered for difficulty "+difficulty);
							}
						}
					}
				}else
				{
					Debug.LogWarning("Assert: Mission with id "+_mission.Id+" hasn't been registered.");
				}
			}
		}
	}

	public Mission GetMissionById(long _id)
	{
		Mission returnMission = null;
		if(missionsById != null)
		{
			if(missionsById.ContainsKey(_id))
			{
				returnMission = missionsById[_id];
			}
		}

		return returnMission;
	}

	public List<Mission> GetMissions()
	{
		List<Mission> theList = null;
		if(missionsById != null)
		{
			theList = new List<Mission>();
			foreach(KeyValuePair<long, Mission> pair in missionsById)
			{
				theList.Add (pair.Value);
			}
		}

		return theList;
	}

	public List<Mission> GetMissionsByDifficulty(Mission.EDifficulty _difficulty)
	{
		List<Mission> theList = null;
		if(missionsByDifficulty != null)
		{
			if(missionsByDifficulty.ContainsKey(_difficulty))
			{
				// Returns the stored list itself, so changes to it alter the manager's index; null
				// when nothing of that difficulty was registered or after Clear.
				theList = missionsByDifficulty[_difficulty];
			}
		}

		return theList;
	}
}
