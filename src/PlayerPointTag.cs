/*
 * Draws and updates the marker for one PlayerPoint. Init spawns a prefab with four parts (circle,
 * arrow, danger arrow, block) under this object and gives it a kinematic capsule collider. It also
 * adds a PlayerPointTagCollider pointing back here, so FromCollider can map a hit collider to its
 * tag. On every frame while visible, Update works out a TagState: it walks the Dijkstra path from
 * this point to the player's current point and tests each segment against the live enemies'
 * detection shapes. It then toggles the parts, cross-fades the two arrows' alpha and turns the
 * marker to face the main camera. Awake must run before Update, because it caches the camera.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PlayerPointTag : MonoBehaviour
{
	GameObject _parent;
	GameObject _circle;
	GameObject _arrow;
	GameObject _arrowDanger;
	GameObject _block;
	Transform _transform;
	PlayerPoint _point;
	MeshRenderer _meshRendererCircle;
	MeshRenderer _meshRendererArrow;
	MeshRenderer _meshRendererArrowDamage;
	MeshRenderer _meshRendererBlocked;

	float _colorBlendProgress;
	/// <summary>
	/// Seconds for a full alpha cross-fade between the normal and the danger arrow.
	/// </summary>
	float _colorBlendTime = 0.4f;

	public Color Color { get; private set; }
	public TagState State { get; private set; }

	public bool Visible
	{
		get { return _parent.active; }
		set { _parent.SetActiveRecursively(value); }
	}

	void Awake()
	{
		// Caching the camera needs a camera tagged MainCamera to exist at Awake.
		_mainCameraTransform = Camera.main.transform;
	}

	public PlayerPoint PlayerPoint
	{
		get { return _point; }
	}

	public void Init(GameObject tagObjectPrefab, int tagObjectLayer, PlayerPoint point)
	{
		// Spawned 0.1 units above the point and tilted -90 degrees about X.
		Vector3 arrowTransform = transform.position;
		arrowTransform.y += 0.1f;
		_parent = (GameObject)GameObject.Instantiate(tagObjectPrefab, arrowTransform, Quaternion.Euler(-90f, 0f, 0f));
		_transform = _parent.transform;
        // The prefab's child order is relied on: 0 circle, 1 arrow, 2 danger arrow, 3 block.
        _circle = _parent.transform.GetChild(0).gameObject;
        _arrow = _parent.transform.GetChild(1).gameObject;
        _arrowDanger = _parent.transform.GetChild(2).gameObject;
        _block = _parent.transform.GetChild(3).gameObject;
        _transform.parent = transform;
		_point = point;
		_meshRendererCircle = _circle.GetComponent<MeshRenderer>();
		_meshRendererArrow = _arrow.GetComponent<MeshRenderer>();
		_meshRendererArrowDamage = _arrowDanger.GetComponent<MeshRenderer>();
		_meshRendererBlocked = _block.GetComponent<MeshRenderer>();
		// In Unity, a capsule direction of 2 is the Z axis, so this gives a 3-unit-long,
		// 1-unit-radius capsule along the tilted prefab's local Z.
		CapsuleCollider coll = _parent.AddComponent<CapsuleCollider>();
		coll.radius = 1.0f;
		coll.height = 3.0f;
		coll.direction = 2;
		_parent.layer = tagObjectLayer;
		_parent.AddComponent<Rigidbody>().isKinematic = true;
		// This back-reference is what FromCollider reads.
		PlayerPointTagCollider childCollider = _parent.AddComponent<PlayerPointTagCollider>();
		childCollider.ColliderParent = this;
		_parent.isStatic = true;
		_normalColor = World.Instance.NormalCoverColor;
		_blockedColor = World.Instance.BlockedCoverColor;
		_meshRendererCircle.material.SetColor("_Color", _normalColor);
		_meshRendererArrow.material.SetColor("_Color", _normalColor);
		_meshRendererArrowDamage.material.SetColor("_Color", _normalColor);
		_meshRendererBlocked.material.SetColor("_Color", _normalColor);
	}

	void OnDestroy()
	{
		// The prefab instance is owned by this tag and destroyed with it.
		Destroy(_parent);
		_parent = null;
		_circle = null;
		_arrow = null;
        _arrowDanger = null;
        _block = null;
        _transform = null;
		_point = null;
		_meshRendererCircle = null;
		_meshRendererArrow = null;
		_meshRendererArrowDamage = null;
		_meshRendererBlocked = null;
	}

	public static PlayerPointTag FromCollider(Collider pointCollider)
	{
		// Expects a collider created by Init, which carries a PlayerPointTagCollider beside it.
		return pointCollider.GetComponent<PlayerPointTagCollider>().ColliderParent;
	}

	/// <summary>
	/// Outside peace time this always returns true; in peace time it returns false as soon as any
	/// non-neutralized enemy's vision cone covers a segment of the path to the player.
	/// </summary>
	bool DefineSafeness()
	{
		bool ret = true;
		if (World.PeaceTime)
		{
			List<PlayerPoint> path = World.PlayerPointsController.GetDijkstraPath(_point, World.PlayerController.CurrentPlayerPoint);
			for (int i = 1; i < path.Count; ++i)
			{
				Vector3 p1 = path[i].transform.position;
				Vector3 p2 = path[i - 1].transform.position;
				foreach (Unit unit in World.EnemiesManager.Units)
				{
					if (unit.IsNeutralized())
						continue;
					VisionCone cone = unit.GetBodyHuman().VisionCone;
					if (cone.SegmentInVisionCone(p2, p1))
					{
						ret = false;
						break;
					}
				}
				if (!ret)
					break;
			}
		}
		return ret;
	}

	public static bool CanShowUnsafeState()
	{
		// Danger is shown only in peace time and only when the active mission's DifficultyValue is
		// 0.
		if (World.PeaceTime == false)
			return false;
		if (Singleton.MissionManager.ActiveMission.DifficultyValue != 0)
			return false;
		return true;
	}

	TagState DefineState()
	{
        if (_point.ReachableType == PlayerPoint.EReachableType.Blocked) // Тэг недоступен в принципе, там всегда занято
            return TagState.Blocked;
        if (!CanShowUnsafeState()) // Если даже не показывать опасности
            return TagState.Safe;

        // A null or empty path means this is the player's own point.
        List<PlayerPoint> pointsFromStartToTarget = World.PlayerPointsController.GetDijkstraPath(_point, World.PlayerController.CurrentPlayerPoint);
        if (pointsFromStartToTarget == null || pointsFromStartToTarget.Count <= 0) // Тэг тот, где мы находимся и ходить сюда не надо
            return TagState.Safe;
        
        // Начинаем проверять, не угрожают ли линии от одного выбранного тэга до другого 
        
        Vector3 firstPoint, secondPoint;	// Координаты для рассчитывания пересечения
        // A sliding segment: for a three-node path, it checks segment 0-1, then 1-2.
        firstPoint = pointsFromStartToTarget[0].transform.position;
        
        for (int i = 1; i < pointsFromStartToTarget.Count; ++i)
        {
            secondPoint = pointsFromStartToTarget[i].transform.position;

            foreach (Unit unit in World.EnemiesManager.LiveUnits)
            {
                if (unit.GetNavi() == null)
                    continue;
                
                // Таргет стоит на проверяемом фронте, позиция занята, никак туда не сунуться...
                if (unit.GetNavi().CurrentNode.Front <= pointsFromStartToTarget[i].Front)
                    return TagState.Unsafe;

                switch (unit.PlayerDetectAbilityShape)
                {
                    case Unit.EDetectionShape.NONE:
                        continue;

                    case Unit.EDetectionShape.CIRCLE:
                        // The test is done in 2D on the XZ plane, with the role's visual cone
                        // range as the radius.
                        float circleRadius = unit.GetRole().GetVisualConeRange();
                        Vector3 circleCenter = unit.transform.position;

                        Segment2 segment = new Segment2(new Vector2(firstPoint.x, firstPoint.z), new Vector2(secondPoint.x, secondPoint.z));
                        if (segment.DoesIntersectWithCircle(new Vector2(circleCenter.x, circleCenter.z), circleRadius))
                            return TagState.Unsafe;
                        break;

                    // Same circle test, but it counts only when the segment's first point lies in
                    // front of the unit. For example, with forward (0,0,1) and the point 5 units
                    // ahead, the dot product is 5 > 0.
                    case Unit.EDetectionShape.SEMICIRCLE:
                        float circleSemiradius = unit.GetRole().GetVisualConeRange();
                        Vector3 circleSemicenter = unit.transform.position;

                        Segment2 fullSegment = new Segment2 (new Vector2(firstPoint.x, firstPoint.z), new Vector2(secondPoint.x, secondPoint.z));
                        if (fullSegment.DoesIntersectWithCircle(new Vector2(circleSemicenter.x, circleSemicenter.z), circleSemiradius))
                        {
                            Vector3 firstForwardOfTarget = unit.transform.forward;
                            Vector3 fivstVectorFromUnitToSegment = firstPoint - unit.transform.position;

                            if (Vector3.Dot (firstForwardOfTarget, fivstVectorFromUnitToSegment) > 0.0f) // Угол меньше 90
                                return TagState.Unsafe;
                        }
                        break;

                    case Unit.EDetectionShape.SECTOR:
                        VisionCone unitVisionCone = unit.GetBodyHuman().VisionCone;
                        // ищет с начала в текущих координатах
                        if (unitVisionCone.SegmentInVisionCone (firstPoint, secondPoint))
                            return TagState.Unsafe;

                        if (!unit.IsPatrolling)
                            continue; // Переход к следующему юниту, если это не патрулирующий юнит

                        List<NavigationNode> patrolMovingPath = unit.GetNavi().MovingPath;
                        if (patrolMovingPath == null || patrolMovingPath.Count <= 0)
                            continue;
                        
                        // For a unit moving between nodes, the segment is shifted back by the
                        // offset to the target node. This is the same as testing the cone as if
                        // the unit already stood at its target. The segment is also tested against
                        // the unit's remaining move line.
                        if (unit.GetNavi().CurrentNode != unit.GetNavi().TargetNode)
                        {
                            Vector3 oneCurrentPosition = unit.transform.position;
                            Vector3 oneTargetPosition = unit.GetNavi().TargetNode.transform.position;

                            Vector3 shift = oneTargetPosition - oneCurrentPosition;

                            // ищет со сдвигом (ставятся все линии на свои начальные координаты)
                            if (unitVisionCone.SegmentInVisionCone(firstPoint - shift, secondPoint - shift))
                                return TagState.Unsafe;

                            if (VisionCone.SegmentsIntersects(firstPoint, secondPoint, oneCurrentPosition, oneTargetPosition))
                                return TagState.Unsafe;
                        }

                        // проверяем, не пересекается ли отрезок с саямми линиями навигации
                        Vector3 previousPosition = patrolMovingPath[0].transform.position;
                        // Every leg of the patrol route is also tested, so crossing a patrol line
                        // marks the tag Unsafe even outside the cone.
                        for (int j = 1; j < patrolMovingPath.Count; j++)
                        {
                            Vector3 currentPosition = patrolMovingPath[j].transform.position;

                            if (VisionCone.SegmentsIntersects(firstPoint, secondPoint, previousPosition, currentPosition))
                                return TagState.Unsafe;

                            previousPosition = currentPosition;
                        }
                        break;
                }

            }
            firstPoint = secondPoint;
        }

        return TagState.Safe;
	}

    bool DefineSafenessSimple()
    {
        int aliveUnitCountOnFront = World.EnemiesManager.GetAliveUnitCountOnFront(_point.Front);
        // True when no live enemy stands on this point's front.
        return aliveUnitCountOnFront <= 0;
    }

	Color _normalColor;
	Color _blockedColor;
	Transform _mainCameraTransform;

	void UpdateColor(TagState newState)
	{
		// The objective's target point uses the objective color instead of the normal one.
		if (_point == Singleton.Objective.GetTargetPoint())
			_normalColor = World.Instance.ObjevtiveCoverColor;
		else
			_normalColor = World.Instance.NormalCoverColor;

		Color arrowColor = _normalColor;
		Color arrowDamageColor = _normalColor;

        float alpha = _normalColor.a;

		if (CanShowUnsafeState())
		{
            // Time.deltaTime is scaled, so dividing by timeScale keeps the fade at 0.4 real
            // seconds. For example, 0.01 / 0.4 = 0.025, and at a timeScale of 0.5 that becomes
            // 0.05. The division is skipped at timeScale 0, where dt is already 0.
            float dt = Time.deltaTime / _colorBlendTime;
            if (0.0f < Time.timeScale)
                dt /= (Time.timeScale);

			float damageAlpha = _meshRendererArrowDamage.material.GetColor("_Color").a;
			float arrowAlpha = _meshRendererArrow.material.GetColor("_Color").a;

            // The alphas are complementary: with a full alpha of 1, a danger alpha of 0.3 and a dt
            // of 0.05, Unsafe gives danger 0.35 and arrow 0.65. Other states keep the current
            // alphas, and when danger cannot be shown, both arrows get the full normal color.
            if (newState == TagState.Danger)
            {
                arrowAlpha = Mathf.Min(arrowAlpha + dt, alpha);
                damageAlpha = Mathf.Max(alpha - arrowAlpha, 0);
            }

            if (newState == TagState.Unsafe)
            {
                damageAlpha = Mathf.Min(damageAlpha + dt, alpha);
                arrowAlpha = Mathf.Max(alpha - damageAlpha, 0);
            }

            arrowColor.a = arrowAlpha;
            arrowDamageColor.a = damageAlpha;
		}

        State = newState;
		// The Color property switches to the blocked color only for Blocked; the block mesh is
		// always tinted white.
		Color = (State == TagState.Blocked) ? _blockedColor : _normalColor;
		_meshRendererCircle.material.SetColor("_Color", Color);
		_meshRendererArrow.material.SetColor("_Color", arrowColor);
		_meshRendererArrowDamage.material.SetColor("_Color", arrowDamageColor);
		_meshRendererBlocked.material.SetColor("_Color", Color.white);
	}

	void Update()
	{
		if (!Visible)
			return;
		if (Singleton.Objective == null)
			return;

		TagState state = DefineState();

        if ((state == TagState.Danger) || (state == TagState.Unsafe))
            _arrow.active = true;
        else
            _arrow.active = false;

        // The danger arrow also needs CanShowUnsafeState, while the plain arrow shows for Danger
        // and Unsafe alone.
        if (((state == TagState.Danger) || (state == TagState.Unsafe)) && CanShowUnsafeState())
            _arrowDanger.active = true;
        else
            _arrowDanger.active = false;

        if (state == TagState.Blocked)
            _block.active = true;
        else
            _block.active = false;

		UpdateColor(state);

        // The marker faces the camera only around the vertical axis, because the target is taken
        // at the tag's own height; the extra rotation then restores the prefab's tilt.
        Vector3 lookPoint = _mainCameraTransform.position;
        lookPoint.y = transform.position.y;
        _transform.LookAt(lookPoint);
		_transform.Rotate(-90f, 90f, 0f);
	}
}
