using UnityEngine;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// The result of one battle action as the authority reports it: who acted (owner, subjectId), on
/// what (targetUserId, targetId), why (origin), and the changes per player in usersDelta. Pooled:
/// take one from pool, Reset it and return it when done.
/// </summary>
public class DeltaState
{
	public static Pool<DeltaState> pool = new Pool<DeltaState>();

	public long owner;
	public int subjectId;
	public long targetUserId;
	public int targetId = -1;
	public GameMessage.Delayed.DelayedOrigin origin;
	/// <summary>
	/// Set by the local authority when the shot was a critical hit; the views only use it for the
	/// damage popup.
	/// </summary>
	public bool critical;
	public Dictionary<long, UserDelta> usersDelta = new Dictionary<long, UserDelta>();

	/// <summary>
	/// Makes sure usersDelta has an entry for the user, so callers can add to it directly.
	/// </summary>
	public void AddUser(long user)
	{
		if (!usersDelta.ContainsKey(user))
		{
			usersDelta.Add(user, new UserDelta());
		}
	}

	public UserDelta GetUser(long user)
	{
		UserDelta res = null;
		usersDelta.TryGetValue(user, out res);
		return res;
	}

	public void Reset()
	{
		owner = 0;
		subjectId = 0;
		targetUserId = 0;
		targetId = -1;
		origin = default(GameMessage.Delayed.DelayedOrigin);
		critical = false;
		usersDelta.Clear();
	}

	/// <summary>
	/// Fills the per-user changes from the server's deltaState message; a null message leaves the
	/// state empty.
	/// </summary>
	public void FromMessage(GameMessage.DeltaState message)
	{
		if (message == null || message.usersDelta == null)
		{
			return;
		}
		foreach (GameMessage.UserDelta user in message.usersDelta)
		{
			AddUser(user.userId);
			UserDelta delta = usersDelta[user.userId];
			delta.shipHP += user.shipHP;
			delta.shield += user.shield;
			delta.flare += user.flare;
			if (user.roomsHP != null)
			{
				foreach (GameMessage.BodyDelta body in user.roomsHP)
				{
					delta.AddRoomHP(body.id, body.hp);
				}
			}
			if (user.dronesHP != null)
			{
				foreach (GameMessage.BodyDelta body in user.dronesHP)
				{
					delta.AddDroneHP(body.id, body.hp);
				}
			}
		}
	}

	public void Dump()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("DeltaState origin:").Append(origin).Append(" owner:").Append(owner).Append(" subject:").Append(subjectId);
		sb.Append(" targetUser:").Append(targetUserId).Append(" target:").Append(targetId);
		foreach (KeyValuePair<long, UserDelta> pair in usersDelta)
		{
			UserDelta d = pair.Value;
			sb.Append(" | user ").Append(pair.Key).Append(" hp:").Append(d.shipHP).Append(" shield:").Append(d.shield).Append(" flare:").Append(d.flare);
			foreach (KeyValuePair<int, int> room in d.roomsHP)
			{
				sb.Append(" room").Append(room.Key).Append(":").Append(room.Value);
			}
			foreach (KeyValuePair<int, int> drone in d.dronesHP)
			{
				sb.Append(" drone").Append(drone.Key).Append(":").Append(drone.Value);
			}
		}
		Debug.Log(sb.ToString());
	}
}
