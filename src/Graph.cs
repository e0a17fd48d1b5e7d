using System.Collections.Generic;

/// <summary>
/// The world map (or one sector of it) as nodes joined by two-way edges. An edge can be locked by a
/// requirement (e.g. "mission:mm_002") that the player does not meet yet.
/// </summary>
public class Graph
{
	private class Link
	{
		public string nodeSku;
		public string requirement;
	}

	// Nodes in the order they were added, each with its links in the order they were added.
	private Dictionary<string, List<Link>> links = new Dictionary<string, List<Link>>();

	public void AddNode(string _nodeSku)
	{
		if(!string.IsNullOrEmpty(_nodeSku) && !links.ContainsKey(_nodeSku))
		{
			links.Add(_nodeSku, new List<Link>());
		}
	}

	/// <summary>
	/// Joins both nodes, adding them if needed. A second edge between the same nodes is ignored.
	/// </summary>
	public void AddEdge(string _nodeSkuA, string _nodeSkuB, string _requirement)
	{
		if(string.IsNullOrEmpty(_nodeSkuA) || string.IsNullOrEmpty(_nodeSkuB) || _nodeSkuA == _nodeSkuB)
		{
			return;
		}

		AddNode(_nodeSkuA);
		AddNode(_nodeSkuB);
		AddLink(_nodeSkuA, _nodeSkuB, _requirement);
		AddLink(_nodeSkuB, _nodeSkuA, _requirement);
	}

	private void AddLink(string _from, string _to, string _requirement)
	{
		List<Link> list = links[_from];
		for(int i = 0; i < list.Count; i++)
		{
			if(list[i].nodeSku == _to)
			{
				return;
			}
		}

		Link link = new Link();
		link.nodeSku = _to;
		link.requirement = _requirement;
		list.Add(link);
	}

	public bool ContainsNode(string _nodeSku)
	{
		return _nodeSku != null && links.ContainsKey(_nodeSku);
	}

	public List<string> GetNodeSkus()
	{
		return new List<string>(links.Keys);
	}

	private static bool IsLinkOpen(Link _link, bool _useLockedEdges)
	{
		if(_useLockedEdges || string.IsNullOrEmpty(_link.requirement))
		{
			return true;
		}

		UserData userData = InstanceManager.MyUserData;
		return userData == null || userData.MeetsRequirement(_link.requirement);
	}

	/// <summary>
	/// The nodes one edge away (locked edges only when _useLockedEdges); null for an unknown node.
	/// </summary>
	public List<string> GetNodeSkusDirectlyLinked(string _nodeSku, bool _useLockedEdges)
	{
		List<string> result = null;
		List<Link> list;
		if(_nodeSku != null && links.TryGetValue(_nodeSku, out list))
		{
			result = new List<string>();
			for(int i = 0; i < list.Count; i++)
			{
				if(IsLinkOpen(list[i], _useLockedEdges))
				{
					result.Add(list[i].nodeSku);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Fewest edges from _from to every node it reaches (itself at 0).
	/// </summary>
	private Dictionary<string, int> GetDistances(string _from, bool _useLockedEdges, Dictionary<string, string> _previous)
	{
		Dictionary<string, int> distances = new Dictionary<string, int>();
		if(!ContainsNode(_from))
		{
			return distances;
		}

		Queue<string> queue = new Queue<string>();
		distances.Add(_from, 0);
		queue.Enqueue(_from);
		while(queue.Count > 0)
		{
			string node = queue.Dequeue();
			List<Link> list = links[node];
			for(int i = 0; i < list.Count; i++)
			{
				string next = list[i].nodeSku;
				if(!distances.ContainsKey(next) && IsLinkOpen(list[i], _useLockedEdges))
				{
					distances.Add(next, distances[node] + 1);
					if(_previous != null)
					{
						_previous[next] = node;
					}
					queue.Enqueue(next);
				}
			}
		}
		return distances;
	}

	/// <summary>
	/// The nodes exactly _steps edges away from _nodeSku by the shortest way (locked edges
	/// included); empty when there are none.
	/// </summary>
	public List<string> GetNodesAtSteps(string _nodeSku, int _steps)
	{
		List<string> result = new List<string>();
		Dictionary<string, int> distances = GetDistances(_nodeSku, true, null);
		foreach(KeyValuePair<string, int> pair in distances)
		{
			if(pair.Value == _steps)
			{
				result.Add(pair.Key);
			}
		}
		return result;
	}

	/// <summary>
	/// Fewest edges between both nodes; -1 when one cannot be reached from the other.
	/// </summary>
	public int GetDistance(string _from, string _to, bool _useLockedEdges)
	{
		int distance;
		if(!GetDistances(_from, _useLockedEdges, null).TryGetValue(_to ?? string.Empty, out distance))
		{
			distance = -1;
		}
		return distance;
	}

	/// <summary>
	/// A shortest path from _from to _to, both included; null when there is none.
	/// </summary>
	public List<string> SearchPath(string _from, string _to, bool _useLockedEdges)
	{
		Dictionary<string, string> previous = new Dictionary<string, string>();
		Dictionary<string, int> distances = GetDistances(_from, _useLockedEdges, previous);
		if(_to == null || !distances.ContainsKey(_to))
		{
			return null;
		}

		List<string> path = new List<string>();
		string node = _to;
		path.Add(node);
		while(node != _from)
		{
			node = previous[node];
			path.Add(node);
		}
		path.Reverse();
		return path;
	}
}
