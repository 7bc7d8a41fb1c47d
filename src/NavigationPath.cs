/*
 * Gathers the NavigationNode children of its object into one graph, sorts them into spawn and fire
 * lists, and answers queries: free nodes, random, nearest or farthest nodes, and routes. Init must
 * run before any query and needs Singleton.Objective set. GetPath runs a best-first search whose
 * progress is stored in the nodes' own fields, overwritten by each search.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavigationPath : MonoBehaviour
{
	private List<NavigationNode> m_nodes;
	private List<NavigationNode> m_spawnNodes;
	private List<NavigationNode> m_fireNodes;
	
	public List<NavigationNode> Nodes
	{ 
		get { return m_nodes; }
	}
	
	public List<NavigationNode> SpawnNodes
	{
		get { return m_spawnNodes; }
	}
	
	public List<NavigationNode> FireNodes
	{
		get { return m_fireNodes; }
	}
	
	public void Init()
	{
		m_nodes = new List<NavigationNode>(GetComponentsInChildren<NavigationNode>());

		// Outside endless objectives EndlessSpawn nodes are dropped; in endless ones they stay and
		// are retyped to Spawn below, a change kept on the node.
		if(Singleton.Objective.Type != ObjectiveType.EndLess)
		{
			// remove endless nodes when not in endless
			m_nodes.RemoveAll((NavigationNode node) => { return node.m_nodeType == NavigationNode.NodeType.EndlessSpawn; });
		}

		m_spawnNodes = new List<NavigationNode>();
		m_fireNodes = new List<NavigationNode>();
		
		foreach (NavigationNode node in m_nodes)
		{
			switch (node.m_nodeType)
			{
				case NavigationNode.NodeType.Spawn:
				case NavigationNode.NodeType.EndlessSpawn:
                    node.m_nodeType = NavigationNode.NodeType.Spawn;
					m_spawnNodes.Add(node);
					break;
				case NavigationNode.NodeType.Fire:
					m_fireNodes.Add(node);
					break;
				default:
					break;
			}
            node.SetParentNavPath(this);
		}
	}

	void Start()
	{
	}

	void Update()
	{
	}
	
	/// <summary>
	/// Moves every child node, nested ones included, under the other path's transform and stamps
	/// the given floor on each; this path's own lists are left unchanged.
	/// </summary>
	public void MovePointsToPath(NavigationPath path, int floor)
	{
		NavigationNode[] points = GetComponentsInChildren<NavigationNode>();
		
		foreach (NavigationNode p in points)
		{
			p.transform.parent = path.transform;
			p.Floor = floor;
		}
	}
	
	private List<NavigationNode> FilterUnnocupiedNodes(List<NavigationNode> nodes)
	{
		return nodes.FindAll((node) => !node.IsOccupied());
	}
	
	public List<NavigationNode> GetUnoccupiedSpawnNodes()
	{
		return FilterUnnocupiedNodes(m_spawnNodes);
	}
	
	public List<NavigationNode> GetUnoccupiedFireNodes()
	{
		return FilterUnnocupiedNodes(m_fireNodes);
	}

    /// <summary>
    /// Returns null for an empty list; on ties the earliest node wins because only a strictly
    /// larger distance replaces it.
    /// </summary>
    public static NavigationNode GetFarestNode(List<NavigationNode> nodes, Vector3 posFrom)
    {
        float dist = Mathf.NegativeInfinity;
        NavigationNode farest = null;
        foreach (NavigationNode node in nodes)
        {
            float nextDist = Vector3.SqrMagnitude(node.transform.position - posFrom);
            if (nextDist > dist)
            {
                dist = nextDist;
                farest = node;
            }
        }
        return farest;
    }

    public static NavigationNode GetClosestNode(List<NavigationNode> nodes, Vector3 posFrom)
    {
        float dist = Mathf.Infinity;
        NavigationNode closest = null;
        foreach (NavigationNode node in nodes)
        {
            float nextDist = Vector3.SqrMagnitude(node.transform.position - posFrom);
            if (nextDist < dist)
            {
                dist = nextDist;
                closest = node;
            }
        }
        return closest;
    }

	public NavigationNode GetRandomSpawnNode()
	{
		// Integer Random.Range excludes its maximum, so the index runs from 0 to Count - 1; an
		// empty list gives index 0, which is out of range.
		return m_spawnNodes[Random.Range(0, m_spawnNodes.Count)];
	}
	
	public NavigationNode GetRandomFireNode()
	{
		return m_fireNodes[Random.Range(0, m_fireNodes.Count)];
	}

	/// <summary>
	/// Queue order is passed distance plus straight-line distance to the finish; e.g. a link of 2
	/// from the start to a node 3 from the finish scores 5. Each node is queued at most once,
	/// keeping its first parent; ties stay in arrival order.
	/// </summary>
	public List<NavigationNode> GetPath(NavigationNode nodeStart, NavigationNode nodeFinish)
	{
		foreach (var nextNode in m_nodes)
		{
			nextNode.m_euristic = -1;
			nextNode.m_pathParentNode = null;
		}

		nodeStart.m_passedDistance = 0;
		nodeStart.m_distanceToFinish = nodeStart.SqrMagToNode(nodeFinish);
		nodeStart.m_euristic = nodeStart.m_passedDistance + nodeStart.m_distanceToFinish;

		List<NavigationNode> priorityQueue = new List<NavigationNode>();
		priorityQueue.Add(nodeStart);

		while(priorityQueue.Count > 0)
		{
			NavigationNode currNode = priorityQueue[0];
			
			if (currNode == nodeFinish)
			{
				break;
			}

			priorityQueue.RemoveAt(0);

			int index = 0;
			foreach (var nextNode in currNode.m_linkedNodes)
			{
				if (nextNode.m_euristic >= 0)
				{
					++index;
					continue;
				}

				nextNode.m_passedDistance = currNode.m_passedDistance + currNode.m_linkedNodeDistances[index];
				nextNode.m_distanceToFinish = nextNode.SqrMagToNode(nodeFinish);
				nextNode.m_euristic = nextNode.m_passedDistance + nextNode.m_distanceToFinish;

				int pos = 0;
				while (pos < priorityQueue.Count && priorityQueue[pos].m_euristic < nextNode.m_euristic)
				{
					++pos;
				}

				nextNode.m_pathParentNode = currNode;
				priorityQueue.Insert(pos, nextNode);

				++index;
			}
		}

		// Covers an unreachable finish and also a start equal to the finish, whose parent was
		// reset to null.
		if (null == nodeFinish.m_pathParentNode)
		{
			Debug.LogError("cannot reach finish node");
			return null;
		}

		List<NavigationNode> path = new List<NavigationNode>();
		// Walks parents back to the start, whose parent is null, inserting at the front so the
		// list reads from start to finish.
		while (nodeFinish)
		{
			path.Insert(0, nodeFinish);
			nodeFinish = nodeFinish.m_pathParentNode;
		}

		return path;
	}
}
