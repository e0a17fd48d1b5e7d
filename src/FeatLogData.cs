/*
 * Stores amounts in a tree of named nodes and answers path queries over it. LoadData builds the
 * tree from JSON, where a number is a leaf amount and an object holds children, with a "legacy"
 * key carrying the node's own amount; ToJSON writes the same shape back. GetAmount follows a path
 * of skus from the root and returns the total of the node it reaches plus everything below it,
 * with "any" matching every child at that level. SetAmount follows a path, creating missing nodes,
 * and sets the amount at its end. The root is created only by LoadData, so SetAmount does nothing
 * before LoadData has run.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

// Data structure turning a list of skus and values into a tree of values. Each logical portion of adds up its internal nodes by default
public class FeatLogData {
	public const string ATT_ALL = Node.ATT_ALL;
	public const string ATT_NONE = Node.ATT_NONE;

	const string DEBUG_TAG = "[FEAT] ";

	//----------------------------------------
	// Node Class
	//----------------------------------------
	class Node {
		private const string ATT_LEGACY = "legacy";
		public const string ATT_ALL = "any";
		public const string ATT_NONE = null;

		/// <summary>
		/// This node's own amount; totals add the amounts of all descendants on top of it.
		/// </summary>
		long amount;
		Dictionary<string, Node> nodes;

		//----------------------------------------
		// Properties
		//----------------------------------------

		public string Sku { get; set; }

		//----------------------------------------
		// Public Node Methods
		//----------------------------------------

		public void Clear() {
			Sku = null;
			amount = 0;
			if(nodes != null) {
				nodes.Clear();
			}
		}

		/// <summary>
		/// Checks this node's own sku and its direct children only, not deeper levels.
		/// </summary>
		public bool ContainsNode(string _sku) {
			bool result = Sku == _sku;
			if(!result && nodes != null) {
				foreach(KeyValuePair<string, Node> pair in nodes) {
					if(pair.Key == _sku) {
						result = true;
						break;
					}
				}
			}
			return result;
		}

		public void AddNode(string _sku, Node _node) {
			if(_node != null && _sku != null) {
				if(nodes == null) {
					nodes = new Dictionary<string, Node>();
				}
				// A duplicate name is logged and the new node is dropped, so the existing child is
				// kept.
				if(nodes.ContainsKey(_sku)) {
					LogError("This node already has a node called " + _sku);
				} else {
					_node.Sku = _sku;
					nodes.Add(_sku, _node);
				}
			}
		}

		private long GetAll() {
			long result = amount;
			if(nodes != null) {
				foreach(KeyValuePair<string, Node> pair in nodes) {
					result += pair.Value.GetAll();
				}
			}
			return result;
		}

		//Always sums up all the nodes below it unless explicitly specified
		public long GetAmount(string[] _skus, int _fromIndex) {
			// Example with tree {a:{b:3,c:4}}: path [a] ends at a and returns its total of 7. Path
			// [any,b] asks each root child from index 1, and child a finds b, giving 3. Path
			// [any,any] has only "any" left after the first, so it returns the root total of 7.
			long result = 0;
			string sku = null;

			if(_skus != null) {
				int l = _skus.Length;
				if(_fromIndex < l) {
					sku = _skus[_fromIndex];
					if(_fromIndex == l - 1) {
						if(nodes != null && nodes.ContainsKey(sku)) {
							result = nodes[sku].GetAll();
						} else if(sku == Node.ATT_ALL || (Sku == sku && (_fromIndex == 0 || _skus[_fromIndex - 1] != sku))) {
							result = GetAll();
						}
					} else {
						if(sku == Node.ATT_ALL) {
							int i = _fromIndex + 1;
							// Consecutive "any" entries collapse into one; if nothing but "any"
							// remains, the whole subtree total is returned at once.
							for(; i < l && _skus[i] == Node.ATT_ALL; i++); //Get rid of duplicate any's to avoid double adding
							if(i == l) {
								result = GetAll();
							} else if(nodes != null) {
								foreach(KeyValuePair<string, Node> pair in nodes) {
									result += pair.Value.GetAmount(_skus, _fromIndex + 1);
								}
							}
						} else {
							// A named sku with no matching child yields 0 and creates nothing.
							if(nodes != null && nodes.ContainsKey(sku)) {
								result = nodes[sku].GetAmount(_skus, _fromIndex + 1);
							}
						}
					}
				}
			}

			return result;
		}

		public void SetAmount(string[] _query, long _amount, int _fromIndex) {
			if(_query != null && _fromIndex < _query.Length) {
				string sku = _query[_fromIndex];
				if(_fromIndex == _query.Length - 1) {
					if(nodes != null && nodes.ContainsKey(sku)) {
						nodes[sku].amount = _amount;
					} else if(Sku == sku && (_fromIndex == 0 || _query[_fromIndex - 1] != sku)) {
						amount = _amount;
					} else {
						Node node = new Node();
						AddNode(sku, node);
						node.amount = _amount;
					}
				} else {
					if(nodes != null && nodes.ContainsKey(sku)) {
						nodes[sku].SetAmount(_query, _amount, _fromIndex + 1);
					} else {
						// Missing intermediate nodes are filled down to the end of the path before
						// being attached, and AddNode then gives each one its sku.
						Node node = new Node();
						if(_fromIndex < _query.Length - 1) {
							node.SetAmount(_query, _amount, _fromIndex + 1);
						} else {
							node.amount = _amount;
						}
						AddNode(sku, node);
					}
				}
			}
		}

		public void LoadData(JSONNode _data) {
			// Loading replaces the whole subtree, so existing children are cleared first.
			Clear();
			if(_data != null) {
				JSONClass jObj = _data.AsObject;
				if(jObj == null) {
					amount = _data.AsLong;
				} else {
					var jDict = jObj.m_Dict;
					foreach(KeyValuePair<string, JSONNode> pair in jDict) {
						// Example: {a:{legacy:2,b:3}} gives node a an amount of 2 and a child b of
						// 3, so GetAmount([a]) returns 5.
						if(pair.Key == ATT_LEGACY) {
							amount = pair.Value.AsLong;
						} else {
							Node node = new Node();
							node.LoadData(pair.Value);
							AddNode(pair.Key, node);
						}
					}
				}
			}
		}

		public JSONNode ToJSON() {
			JSONNode result = null;

			if(nodes != null) {
				result = new JSONClass();
				JSONNode jObj = new JSONClass();
				foreach(KeyValuePair<string, Node> pair in nodes) {
					jObj.Add(pair.Key, pair.Value.ToJSON());
				}
				// A zero own amount is left out of nested output, and loading that output again
				// leaves the amount at 0 as before.
				if(amount > 0) {
					jObj.Add(ATT_LEGACY, new JSONData((float)amount));
				}

				result = jObj;
			} else {
				// Leaf nodes are written as a bare number.
				result = new JSONData((float)amount);
			}

			return result;
		}
	}

	//----------------------------------------
	// Debug Methods
	//----------------------------------------
	public static void Log(string _msg) {
		Debug.Log(DEBUG_TAG + _msg);
	}

	//----------------------------------------
	// Debug Methods
	//----------------------------------------
	public static void LogError(string _msg) {
		Debug.LogError(DEBUG_TAG + _msg);
	}

	//----------------------------------------
	// Members
	//----------------------------------------
	Node graph;

	//----------------------------------------
	// Public Methods
	//----------------------------------------

	public void Clear() {
		// Keeps the root object and empties it, so later SetAmount calls still have a graph to
		// write to.
		if(graph != null) {
			graph.Clear();
		}
	}

	public void LoadData(JSONNode _data) {
		Clear();

		if(graph == null) {
			graph = new Node();
		}
		if(_data != null) {
			graph.LoadData(_data);
		}
	}

	public JSONNode ToJSON() {
		return graph != null ? graph.ToJSON() : null;
	}

	//Always sums up all the nodes below it unless explicitly specified
	public long GetAmount(string[] _pathArray) {
		return graph != null ? graph.GetAmount(_pathArray, 0) : 0;
	}

	public void SetAmount(string[] _pathArray, long _value) {
		if(graph != null) {
			graph.SetAmount(_pathArray, _value, 0);
		}
	}
}
