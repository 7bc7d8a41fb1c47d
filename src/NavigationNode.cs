/*
 * Represents one waypoint of an enemy navigation graph, with two-way links to its neighbours and
 * distances to them cached at Awake. NavigationPath.GetPath writes per-search scratch values into
 * the public path fields of each node. The node also tracks occupants, a spawn count, a lock flag
 * and candidate units ranked by squared distance. Designer-set flags decide patrol behaviour and
 * whether a stealth spawn is dropped for a difficulty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NavigationNode : MonoBehaviour
{
	#region Public
	/// <summary>
	/// NavigationPath.Init puts Spawn and EndlessSpawn nodes in its spawn list, rewriting
	/// EndlessSpawn to Spawn, and Fire nodes in its fire list.
	/// </summary>
	public enum NodeType
	{
		Spawn,
		Walk,
		Fire,
		Exit,
		Script,
		EndlessSpawn
	}

	public enum SpinType
	{
		Left,
		Center,
		Right
	}

	public enum NodeCoverType
	{
		None, 
		SitLeft,
		SitRight,
		SitStandLeft,
		SitStandRight,
		StandLeft,
		StandRight
	}

	private enum CoverSide
	{
		None,
		Left,
		Right
	}

	private const float GIZMO_SIZE = 0.17f;
	private static GUIStyle _frontLabelStyle;

	private Color _nodeColorWalk = Color.green;
	private Color _nodeColorAttackSafe = new Color(0.5f, 0f, 0f, 1f);
	private Color _nodeColorAttackUnSafe = new Color(1f, 0f, 0f, 1f);
	private Color _nodeColorAttackSniper = new Color(0.2f, 0f, 0f, 1f);
	private Color _nodeColorExit = Color.yellow;
	private Color _nodeColorSpawnStealth = Color.magenta;
	private Color _nodeColorSpawnSniper = new Color(0.3f, 0f, 0.3f, 1f);
	private Color _nodeColorSpawnAttack = Color.cyan;
	private Color _nodeColorScript = Color.blue;
	private Color _nodeColorEndlessSpawn = new Color(0f, 0.2f, 0f, 1f);

	public List<NavigationNode> m_linkedNodes = new List<NavigationNode>();
	/// <summary>
	/// Filled once in Awake in the same order as m_linkedNodes; GetPath reads it by that shared
	/// index.
	/// </summary>
	public float[] m_linkedNodeDistances;
	public NavigationNode.NodeType m_nodeType;
	public NavigationNode.NodeCoverType m_nodeCoverType = NodeCoverType.None;

	public NavigationNode PatrolEndPoint;
	public float PatrolWalkIdleTimeSec = 1f;
	public int PatrolStartIdleCount = 1;
	public int PatrolMeleeIdleCount = 1;
	
	private int _countOfSpawnedUnit;
	private NavigationPath _navPath;
	
    public int CountOfSpawnedUnit {
        get { return _countOfSpawnedUnit; }
    }
    public void RegisterSpawnUnit() {
        _countOfSpawnedUnit++;
    }

    public NavigationNode.NodeType Type
    {
        get { return m_nodeType; }
    }

    public List<NavigationNode> LinkedNodes
    {
        get { return m_linkedNodes; }
    }

    public NavigationNode.NodeCoverType CoverType
    {
        get { return m_nodeCoverType; }
    }

    private NavigationNode _nearestNode = null;
    public NavigationNode NearestNode
    {
        get { return _nearestNode; }
        set { _nearestNode = value; }
    }

	public Vector2 PosToVector2()
	{
		Vector3 pos = transform.position;
		return new Vector2(pos.x, pos.z);
	}

    public void SetParentNavPath(NavigationPath navPath)
    {
        _navPath = navPath;
    }

    public NavigationPath NavPath
    {
        get { return _navPath; }
    }
	
	public bool DamagePlayerAnyway;
	public bool Stealth;
	public int Front;
	public int Floor;
	public bool AssasinateSpawn;
	public bool PlayIdleInsteadGuard;
	public Difficulty.Type StealthSpawnDiffType;
	public bool Sniper;
	public bool Spin;
	public bool UseAsMissionIntro;
	public bool CanDisablePlayerDetectAbility;

	/// <summary>
	/// A patrol node must be a stealth node with an end point set.
	/// </summary>
	public bool IsPatrol()
	{
		if (!Stealth) return false;
		return PatrolEndPoint != null;
	}
   
	
	#endregion
	#region Locking
	private bool _locked;
	public void Lock()
	{
			_locked = true;
	}
	public void Unlock()
	{
		_locked = false;
	}
	
	public bool Locked
	{
		get
		{
			return _locked;
		}
	}
	#endregion

	#region Guard
	[SerializeField]
	private float _guardRadius = 3;
	public float GuardRadius
	{
		get
		{
			return _guardRadius;
		}

		set
		{
			_guardRadius = value;
		}
	}
	#endregion
	
	public List<NavigationNode> GetPath(NavigationNode target)
	{
		return _navPath.GetPath(this, target);
	}

	#region Occupants

	/// <summary>
	/// Scratch fields for GetPath: m_euristic of -1 marks a node not yet reached, and each search
	/// resets it and m_pathParentNode on all nodes of the path.
	/// </summary>
	public float m_passedDistance;
	public float m_distanceToFinish;
	public float m_euristic;
	public NavigationNode m_pathParentNode = null;
	public bool CheckerFlag = false;

	/// <summary>
	/// Duplicates are allowed and Remove takes out one entry, so an occupant added twice keeps the
	/// node occupied after a single removal.
	/// </summary>
	private List<object> m_occupants = new List<object>();
	public void AddOccupant(object occupant)
	{
			m_occupants.Add(occupant);
	}
	public void RemoveOccupant(object occupant)
	{			
			m_occupants.Remove(occupant);
	}
	public void RemoveAllOccupants()
	{
			m_occupants.Clear();
	}
	public bool IsOccupied()
	{
			return m_occupants.Count > 0;
	}
	#endregion
	
	/// <summary>
	/// Links both directions with no duplicate check, so linking the same pair twice adds each side
	/// twice.
	/// </summary>
	public void AddLinkedNode(NavigationNode linkedNode)
	{
		m_linkedNodes.Add(linkedNode);
		linkedNode.m_linkedNodes.Add(this);
	}
	
	public void RemoveLinkedNode(NavigationNode linkedNode)
	{
		m_linkedNodes.Remove(linkedNode);
		linkedNode.m_linkedNodes.Remove(this);
	}
	
	private int _guid = -1;
	public int GetGUID() { return _guid; }		
	
	#region Builtin
	public void Awake()
	{
		_guid = TinyGUID.Get();
				
		// Cache node distances
		m_linkedNodeDistances = new float[m_linkedNodes.Count];
		int index = 0;
		foreach (NavigationNode linkedNode in m_linkedNodes)
		{
			// Get distance
			
			m_linkedNodeDistances[index++] = SqrMagToNode(linkedNode);
		}
	}
	
	public void Start() 
	{
	}
	#endregion Builtin
	
	#region Node data container	
	public class UnitDist
	{
		public Unit Unit;
		public float Dist;
		
		public UnitDist(Unit unit, NavigationNode node)
		{
			// A null unit leaves Unit null and Dist at 0, which sorts ahead of every real
			// candidate.
			if (null == unit)
			{
				return;
			}
			Unit = unit;
			Dist = (Unit.transform.position - node.transform.position).sqrMagnitude;
		}
	}

	private readonly List<UnitDist> _unitDist = new List<UnitDist>();
	
	/// <summary>
	/// Returns the plain distance, not the squared one: nodes 3 apart on x and 4 apart on z give 5.
	/// </summary>
	public float SqrMagToNode(NavigationNode node)
	{
		return ((transform.position - node.transform.position).magnitude);
	}
	
	public void CleatUnitDist()
	{
		_unitDist.Clear();
	}
	
	public void AddUnitAsCandidate(Unit unit)
	{
		_unitDist.Add(new UnitDist(unit, this));
	}
	
	public void RemoveUnitAsCandidate(Unit unit)
	{
		_unitDist.RemoveAll((ud) => ud.Unit == unit);
	}
	
	/// <summary>
	/// Sorts ascending by squared distance; call after adding candidates so GetBestCandidate
	/// returns the nearest, or null when the list is empty.
	/// </summary>
	public void SortCandidate()
	{
		_unitDist.Sort((lhs, rhs) => lhs.Dist.CompareTo(rhs.Dist));
	}
	
	public UnitDist GetBestCandidate()
	{
		if (_unitDist.Count > 0)
		{
			return _unitDist[0];
		}
		return null;
	}
	#endregion

	#region Spin positions
	private float _spinStep = 1.0f;
	/// <summary>
	/// Left moves one unit along transform.right, Right one unit against it, and Center keeps the
	/// node position.
	/// </summary>
	public Vector3 GetSpinPos(SpinType type)
	{
		Vector3 step = transform.right * _spinStep;
		Vector3 res = transform.position;
		switch (type)
		{
			case SpinType.Left: res += step; break;
			case SpinType.Right: res -= step; break;
			default: break;
		}
		return res;
	}
	#endregion
	
	/// <summary>
	/// Only stealth spawn nodes qualify. Easy drops those tagged Expert or Veteran, Veteran drops
	/// Expert ones and Expert drops Veteran ones; any other setting keeps the node.
	/// </summary>
	public bool CanBeDeletedForDifficulty(Difficulty.Type type)
	{
		if (Type != NodeType.Spawn) return false;
		if (!Stealth) return false;
		switch (type)
		{
			case Difficulty.Type.Easy:
				if (StealthSpawnDiffType == Difficulty.Type.Expert || 
				   StealthSpawnDiffType == Difficulty.Type.Veteran) return true;
				break;
			case Difficulty.Type.Veteran:
				if (StealthSpawnDiffType == Difficulty.Type.Expert) return true;
				break;
			case Difficulty.Type.Expert:
				if (StealthSpawnDiffType == Difficulty.Type.Veteran) return true;
				break;
		}
		return false;
	}
}
