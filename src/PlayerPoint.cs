using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Navigation point. Links between points are kept two-way by the link methods below.
/// </summary>
public class PlayerPoint : MonoBehaviour
{
	private const float GIZMO_SIZE = 0.17f;

	private static readonly Color m_gizmoColorAttack = Color.yellow;
	private static readonly Color m_gizmoColorCrossThrough = Color.grey;
	private static readonly Color m_gizmoColorSpawn = Color.blue;
	private static readonly Color m_gizmoColorLine = Color.green;
	private static readonly Color m_gizmoColorView = Color.red;

	public enum EType
	{
		Attack,
		CrossThrough,
		Spawn,
	}

	public enum ECoverType
	{
		Sitting_left,
		Sitting_right,
		Standing_left,
		Standing_right,
		Sitting_left_center,
		Sitting_right_center,
	}

	public enum ENavigationFlag
	{
		NotProcessed,
		InOpenList,
		Processed
	}

	public enum EObjectiveType
	{
		Bomb,
		Cover,
		Final,
		FinalGhost,
		Defuse
	}

	public enum EAnimationType
	{
		None,
		Side,
		Forward,
	}

	public enum EReachableType
	{
		Reachable,
		Unreachable,
		Blocked
	}

	public Transform Transform { get; private set; }

	[SerializeField]
	private EType m_type;

	public EType Type { get { return m_type; } set { m_type = value; } }


	[SerializeField]
	private ECoverType m_coverType;

	public ECoverType CoverType { get { return m_coverType; } set { m_coverType = value; } }

	[SerializeField]
	private List<PlayerPoint> m_linkedPoints = new List<PlayerPoint>();

	public List<PlayerPoint> Link { get { return m_linkedPoints; } set { m_linkedPoints = value; } }


	/// <summary>
	/// Not serialized, so it starts as NotProcessed on every load.
	/// </summary>
	private ENavigationFlag m_navigationFlag = ENavigationFlag.NotProcessed;

	public ENavigationFlag NavigationFlag { get { return m_navigationFlag; } set { m_navigationFlag = value; } }

	[SerializeField]
	private bool _isObjective = false;

	[SerializeField]
	private EObjectiveType _objectiveType = EObjectiveType.Final;

	[SerializeField]
	private EReachableType _reachabilityType = EReachableType.Unreachable;
	[SerializeField]
	private bool _forceAnimationType = false;

	public List<NavigationNode> BlockingNodes = new List<NavigationNode>(); // nodes which can become unreachable by this point
	public List<NavigationNode> AttackNodes = new List<NavigationNode>();

	public EAnimationType RunAnimationType = EAnimationType.Forward;

	public bool ForceRunAnimation { get { return _forceAnimationType; } set { _forceAnimationType = value; } }

	public bool IsObjective { get { return _isObjective; } set { _isObjective = value; } }

	public EObjectiveType ObjectiveType { get { return _objectiveType; } set { _objectiveType = value; } }

	public EReachableType ReachableType { get { return _reachabilityType; } set { _reachabilityType = value; } }

	/// <summary>
	/// Only Reachable counts; Blocked and Unreachable both give false.
	/// </summary>
	public bool IsReachable { get { return _reachabilityType == EReachableType.Reachable; } }

	public bool IsBlocked { get { return _reachabilityType == EReachableType.Blocked; } }

	/// <summary>
	/// If we destroy some object, we must replace current target node. 
	/// </summary>
	public GameObject DestroyingSceneObject;

	/// <summary>
	/// Scene path for explosion prefab. If this value is not empty, ExplosionPosition and ExplosionTime 
	/// must point to some proper values. 
	/// </summary>
	public string ExplosionScenePath;

	public GameObject ExplosionPosition;

	/// <summary>
	/// Time in seconds after which explosion effect should be played. Value must be greater than zero.
	/// </summary>
	public float ExplosionTime;

	/// <summary>
	/// If true then the target point should be changed immediately after destruction 
	/// of object at the moment, even though there may be some new targets reachable at moment.
	/// 
	/// If false, the target should be replaced by next reachable target.
	/// 
	/// FYI:
	/// Some reachability system feature may be active which determines reachability 
	/// of nodes depending on destroyable scene objects. In this case, this value 
	/// should be set to true.
	/// </summary>
	public bool ReplaceTargetImmediately = false;

	public bool HideInTutorial = false;

	public PlayerPoint Parent { get; set; }
	public float Dist { get; set; }

	private Camera _firstPersonCamera;

	/// <summary>
	/// Projects onto the ground plane by dropping height, e.g. (3, 1, 5) gives (3, 5). Needs Awake
	/// to have run first, since Transform is set there.
	/// </summary>
	public Vector2 PosToVector2()
	{
		Vector3 pos = Transform.position;
		return new Vector2(pos.x, pos.z);
	}
	private int _guid = -1;
	public int ID;
	public int Front;

	public int GetGUID()
	{
		return _guid;
	}

	void Awake()
	{
		_guid = TinyGUID.Get();
		Transform cameraTransform = Utils.FindTransform(this.transform, "Camera", true);
		if (cameraTransform != null)
			_firstPersonCamera = cameraTransform.GetComponent<Camera>();
		// Child objects carrying a camera start inactive, so they do not render until switched on.
		foreach (Transform child in transform)
		{
			if (child.gameObject.camera != null)
				child.gameObject.active = false;
		}
		// The Transform property stays null until this line runs.
		Transform = transform;
    }

	public Camera GetPlayerCamera()
	{
		return _firstPersonCamera;
	}

	public bool IsLinkedWith(PlayerPoint point)
	{
		return m_linkedPoints.Contains(point);
	}

	/// <summary>
	/// Links both ways. The early return checks only this point's list.
	/// </summary>
	public void AddLinkedPoint(PlayerPoint point)
	{
		if (IsLinkedWith(point))
			return;

		m_linkedPoints.Add(point);
		point.m_linkedPoints.Add(this);
	}

	/// <summary>
	/// Removes one direction only. RemoveLink calls it on both sides.
	/// </summary>
	void RemoveLinkedPointImpl(PlayerPoint point)
	{
		if (!IsLinkedWith(point))
			return;

		m_linkedPoints.Remove(point);
	}

	public void RemoveLink(PlayerPoint point)
	{
		RemoveLinkedPointImpl(point);
		point.RemoveLinkedPointImpl(this);
	}

	public void RemoveAllLinks()
	{
		// Null entries, such as destroyed points, are skipped. The own list is cleared only after
		// every neighbour has dropped its back-link.
		foreach (PlayerPoint linkPoint in m_linkedPoints)
			if (linkPoint != null)
				linkPoint.RemoveLinkedPointImpl(this);
		m_linkedPoints.Clear();
	}

	public void CorrectLinks()
	{
		int i = 0;
		// The index is not advanced after a removal, because the next entry shifts into slot i.
		// Missing back-links are restored so every link ends up two-way.
		while (i < m_linkedPoints.Count)
		{
			PlayerPoint ppoint = m_linkedPoints[i];
			if (ppoint == null)
			{
				m_linkedPoints.Remove(ppoint);
				continue;
			}
			else if (!ppoint.IsLinkedWith(this))
				ppoint.m_linkedPoints.Add(this);
			++i;
		}
	}

}
