/*
 * Moves a unit along a path of navigation nodes and keeps the node manager's front registration in
 * step with the unit's target node. MoveTo records the target, picks a speed for the movement mode
 * and builds a path that starts at the current node. Update, called each frame, steps the
 * transform toward the next node and turns it toward its heading. Arrival, Stop, death and removal
 * each clear the path and velocity, and MoveTo, Stop and arrival notify the unit through
 * PathWasChanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitNavi
{
    public enum MoveMode
    {
        Walk,
        Run,
        FastRun,
        MoveBack,
        SquatWalk
    }

    /// <summary>
    /// Lower bound that GetSpeed applies to the speed of every mode.
    /// </summary>
    private const float MIN_SPEED = 0.5f;
    /// <summary>
    /// Degrees per second; at a deltaTime of 0.02 the unit turns at most 10.8 degrees per frame.
    /// </summary>
    private const float TURN_SPEED_DEG = 540.0f;

    private Unit _unit;
    private NavigationNode _bornNode;
    private List<NavigationNode> _movingPath;
    /// <summary>
    /// Index into _movingPath of the node the unit is currently heading for.
    /// </summary>
    private int _nextNodeIndex;
    private MoveMode _mode;
    private float _speed;
    private Vector3 _velocity = Vector3.zero;
    private bool _isMoving;

    public UnitNavi()
    {
        FrontType = UnitFrontType.Far;
    }

    public NavigationNode CurrentNode { get; private set; }
    public NavigationNode TargetNode { get; private set; }
    public UnitFrontType FrontType { get; set; }

    public List<NavigationNode> MovingPath
    {
        get { return _movingPath; }
    }

    public bool IsMoving
    {
        get { return _isMoving; }
    }

    /// <summary>
    /// Places the unit on the spawn node with that node's rotation and registers it on the node's
    /// front. TargetNode matches this node, so the first MoveTo to another node removes this
    /// registration.
    /// </summary>
    public void Init(Unit unit, NavigationNode spawnNode)
    {
        _unit = unit;
        _bornNode = spawnNode;
        CurrentNode = spawnNode;
        TargetNode = spawnNode;
        _movingPath = null;
        _isMoving = false;

        _unit.transform.position = spawnNode.transform.position;
        _unit.transform.rotation = spawnNode.transform.rotation;

        World.NavNodeManager.AddToFront(_unit, spawnNode);
    }

    public int GetBornFloor()
    {
        return _bornNode != null ? _bornNode.Floor : 0;
    }

    public Vector3 GetSpeedDirection()
    {
        return _velocity;
    }

    public void MoveTo(NavigationNode destination, MoveMode mode)
    {
        if (null == destination)
            return;

        // Only a changed target moves the front registration, so repeated MoveTo calls to the same
        // node leave the manager untouched.
        if (TargetNode != destination)
        {
            if (TargetNode != null)
            {
                World.NavNodeManager.RemoveFromFront(_unit, TargetNode);
            }
            World.NavNodeManager.AddToFront(_unit, destination);
            TargetNode = destination;
        }

        _mode = mode;
        _speed = GetSpeed(mode);

        List<NavigationNode> path = null;
        if (CurrentNode != null && CurrentNode.NavPath != null && CurrentNode != destination)
        {
            path = CurrentNode.GetPath(destination);
        }
        // With no usable path, the fallback goes straight from the current node to the
        // destination. When CurrentNode is null the path holds just the destination, so the path
        // is never empty.
        if (path == null || path.Count == 0)
        {
            path = new List<NavigationNode>();
            if (CurrentNode != null)
                path.Add(CurrentNode);
            if (CurrentNode != destination)
                path.Add(destination);
        }
        // Makes sure the path begins at the node the unit stands on, so index 1 is the first node
        // still to be reached.
        if (CurrentNode != null && path[0] != CurrentNode)
        {
            path.Insert(0, CurrentNode);
        }

        _movingPath = path;
        // A one-node path, such as a move to the current node, targets index 0; the unit is
        // already there, so the next Update snaps onto it and finishes.
        _nextNodeIndex = path.Count > 1 ? 1 : 0;
        _isMoving = true;

        _unit.PathWasChanged();
    }

    public void Stop()
    {
        bool wasMoving = _isMoving;
        _isMoving = false;
        _velocity = Vector3.zero;
        _movingPath = null;

        if (wasMoving && _unit != null)
        {
            _unit.PathWasChanged();
        }
    }

    public void Update(float deltaTime)
    {
        if (!_isMoving || _movingPath == null)
            return;

        Transform unitTransform = _unit.transform;
        NavigationNode nextNode = _movingPath[_nextNodeIndex];
        Vector3 position = unitTransform.position;
        Vector3 target = nextNode.transform.position;
        Vector3 diff = target - position;
        float distance = diff.magnitude;
        float step = _speed * deltaTime;

        // Reaching or overshooting the node within this frame's step snaps the unit onto it; at
        // speed 4 and a deltaTime of 0.02 the step is 0.08. At most one node is consumed per
        // frame, and that frame ends without turning.
        if (distance <= step || distance < 1e-4f)
        {
            unitTransform.position = target;
            CurrentNode = nextNode;
            _nextNodeIndex++;
            if (_nextNodeIndex >= _movingPath.Count)
            {
                OnDestinationReached();
            }
            return;
        }

        Vector3 direction = diff / distance;
        unitTransform.position = position + direction * step;
        _velocity = direction * _speed;

        // In MoveBack mode the unit faces away from the direction it travels.
        Vector3 lookDirection = _mode == MoveMode.MoveBack ? -direction : direction;
        // Flattening keeps the turn around the vertical axis; purely vertical motion leaves the
        // rotation unchanged.
        lookDirection.y = 0.0f;
        if (lookDirection.sqrMagnitude > 1e-6f)
        {
            Quaternion lookRotation = Quaternion.LookRotation(lookDirection);
            unitTransform.rotation = Quaternion.RotateTowards(unitTransform.rotation, lookRotation, TURN_SPEED_DEG * deltaTime);
        }
    }

    private void OnDestinationReached()
    {
        _isMoving = false;
        _velocity = Vector3.zero;
        _movingPath = null;

        // On a Fire node the unit takes the node's own facing.
        if (CurrentNode != null && CurrentNode.Type == NavigationNode.NodeType.Fire)
        {
            _unit.transform.rotation = Quaternion.LookRotation(CurrentNode.transform.forward);
        }

        _unit.PathWasChanged();
    }

    private float GetSpeed(MoveMode mode)
    {
        UnitProp prop = _unit.GetProp();
        float speed;
        switch (mode)
        {
            case MoveMode.Walk: speed = prop.WalkSpeed; break;
            case MoveMode.FastRun: speed = prop.FastRunSpeed; break;
            case MoveMode.MoveBack: speed = prop.MoveBackSpeed; break;
            case MoveMode.SquatWalk: speed = prop.SquatWalkSpeed; break;
            // Run, and any mode not listed, uses RunSpeed.
            default: speed = prop.RunSpeed; break;
        }
        return Mathf.Max(speed, MIN_SPEED);
    }

    public void OnDeath()
    {
        _isMoving = false;
        _velocity = Vector3.zero;
        _movingPath = null;
    }

    /// <summary>
    /// After this _unit is null; Stop still tolerates the null unit, while Update and MoveTo use it
    /// directly.
    /// </summary>
    public void OnRemove()
    {
        OnDeath();
        _unit = null;
    }
}
