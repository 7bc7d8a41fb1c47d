/*
 * Decides what a unit does by running one Executor at a time and choosing the next when the
 * current one reports back through OnExecutorFinished. Tick starts behaviour on its first call,
 * raises alerts once peacetime is over, runs the retry timer and forwards time to the executor;
 * clip completions and world events arrive through the public On methods. A unit moves through
 * scripted tasks from its ScriptSequence, peacetime guarding or patrolling, alert, and war, where
 * it repeatedly obtains a navigation node, moves there and attacks, with variations per
 * UnitMindType. When no node is found, the unit idles in the world scheduler's move queue or
 * retries after a delay.
 */
using System;
using System.Collections.Generic;
using NAI;
using UnityEngine;

public class UnitMind
{
    /// <summary>
    /// Delay before Tick asks again for a destination after WaitAndRetry.
    /// </summary>
    private const float DESTINATION_RETRY_TIME_SEC = 1.0f;
    /// <summary>
    /// A BonusTarget flees after finishing an attack once it has reached this many nodes in war.
    /// </summary>
    private const int BONUS_TARGET_NODES_BEFORE_ESCAPE = 3;

    private Unit _unit;
    private UnitMindType _mindType;
    private ScriptSequence _sequence;
    private Executor _executor;

    private bool _started;
    private bool _isDead;
    private bool _isInWar;
    private bool _isScripted;
    private bool _isEscaping;
    private bool _isPatrolling;
    private bool _waitingForDestination;
    /// <summary>
    /// Counts down only while positive; -1 means no retry is pending.
    /// </summary>
    private float _destinationRetryTimeLeft = -1.0f;
    /// <summary>
    /// Front requested by OnNeedToChangeFront, consumed once by RequestDestination; -1 means none.
    /// </summary>
    private int _requestedFront = -1;
    /// <summary>
    /// Nodes reached in war, used by the BonusTarget escape rule.
    /// </summary>
    private int _visitedNodesCount;
    /// <summary>
    /// Script tasks started since an executor last finished; guards against endless instant tasks.
    /// </summary>
    private int _immediateTasksInRow;

    private NavigationNode _patrolFrom;
    private NavigationNode _patrolTo;

    /// <summary>
    /// Each node moved to, kept once, and given to the special fire node search.
    /// </summary>
    private readonly List<NavigationNode> _visitedNodes = new List<NavigationNode>();

    public UnitMind()
    {
    }

    /// <summary>
    /// Only stores its inputs; behaviour begins on the first Tick.
    /// </summary>
    public void Init(Unit unit, UnitMindType mindType, ScriptSequence sequence)
    {
        _unit = unit;
        _mindType = mindType;
        _sequence = sequence;
    }

    public Unit GetUnit()
    {
        return _unit;
    }

    public T GetExecutorWithType<T>() where T : Executor
    {
        // Null when there is no executor or it is of another type.
        return _executor as T;
    }

    public bool HasExecutorOfType<T>() where T : Executor
    {
        return _executor is T;
    }

    public bool HasExecutorWithName(string name)
    {
        return _executor != null && _executor.GetName() == name;
    }

    // ---------------------------------------------------------------
    // Frame

    public void Tick(float deltaTimeSec)
    {
        if (_isDead)
            return;

        // Start is deferred to the first Tick.
        if (!_started)
        {
            _started = true;
            Start();
        }

        // Once peacetime is over, a unit that can react and is not alerting, stunned or dying
        // raises its own alert.
        if (!_isInWar && !World.PeaceTime && CanReact() && !IsAlerting() && !IsBusy())
        {
            StartAlert();
        }

        if (_destinationRetryTimeLeft > 0.0f)
        {
            _destinationRetryTimeLeft -= deltaTimeSec;
            if (_destinationRetryTimeLeft <= 0.0f)
            {
                // The timer is cleared before asking again, so RequestDestination can arm a new
                // one.
                _destinationRetryTimeLeft = -1.0f;
                RequestDestination();
            }
        }

        if (_executor != null)
        {
            // The executor ticks last, so one started earlier in this Tick gets this frame's time
            // too.
            _executor.OnTick(deltaTimeSec);
        }
    }

    private void Start()
    {
        switch (_mindType)
        {
            // Dummies idle with no limits; Heli units start nothing and wait for
            // OnDestinationSelected.
            case UnitMindType.Dummy:
                StartExecutor(() => new IdleExecutor(this, -1, -1.0f));
                return;
            case UnitMindType.Heli:
                return;
        }

        // A non-empty script takes precedence over peace and war behaviour.
        if (_sequence != null && _sequence.TaskCount > 0)
        {
            _isScripted = true;
            _sequence.Start();
            RunCurrentTask();
            return;
        }

        // Only units born in a stealth wave during peacetime start peacefully; the rest go to war
        // without an alert.
        if (_unit.WasBornInStealthWave && World.PeaceTime)
        {
            StartPeaceBehaviour();
        }
        else
        {
            GoToWar(false);
        }
    }

    // ---------------------------------------------------------------
    // Executors

    private void StartExecutor(Func<Executor> create)
    {
        // The old executor is cancelled before the factory runs, so the new one is built after
        // _executor is cleared.
        CancelCurrent();

        Executor executor = create();
        // Assigned before OnStart, so an executor that finishes inside OnStart passes the identity
        // check in OnExecutorFinished.
        _executor = executor;
        executor.OnStart();
    }

    private void CancelCurrent()
    {
        Executor executor = _executor;
        // Cleared before OnCancel, so a finish report raised during cancellation is ignored as
        // stale.
        _executor = null;
        if (executor != null)
        {
            executor.OnCancel();
        }
    }

    public void OnExecutorFinished(Executor executor, ExecutorResult result)
    {
        // Reports from executors that were already replaced or cancelled are ignored.
        if (executor != _executor)
            return;

        _executor = null;

        if (_isDead)
            return;

        // An executor reporting the end of peacetime ends it globally and sends this unit to war
        // as alerted.
        if (result == ExecutorResult.PeaceTimeEnded)
        {
            World.PeaceTime = false;
            GoToWar(true);
            return;
        }

        if (_isScripted)
        {
            // A task that ran through an executor resets the instant-task guard before the next
            // task.
            _immediateTasksInRow = 0;
            _sequence.NextTask();
            RunCurrentTask();
            return;
        }

        if (result == ExecutorResult.AttackWasCanceled)
        {
            RequestDestination();
            return;
        }

        // After a stun, a unit in war looks for a new node; otherwise it raises an alert.
        if (executor is StunExecutor)
        {
            if (_isInWar)
                RequestDestination();
            else
                StartAlert();
            return;
        }

        if (executor is MovementExecutor)
        {
            OnArrived();
            return;
        }

        if (executor is AttackExecutor)
        {
            OnAttackFinished();
            return;
        }

        // Any other finished executor during a patrol, such as an idle, resumes walking.
        if (_isPatrolling)
        {
            ContinuePatrol();
            return;
        }

        if (_isInWar)
            RequestDestination();
        else
            StartPeaceBehaviour();
    }

    public void OnAnimationComplete(bool isReverse, string animName)
    {
        if (_executor != null)
        {
            _executor.OnAnimationComplete(isReverse, animName);
        }
    }

    // ---------------------------------------------------------------
    // Peace time

    private void StartPeaceBehaviour()
    {
        NavigationNode node = _unit.GetNavi().CurrentNode;
        if (node != null && node.IsPatrol())
        {
            // A patrol starts with PatrolStartIdleCount idles at the start node before the first
            // walk.
            _isPatrolling = true;
            _unit.MarkAsPatrol();
            _patrolFrom = node;
            _patrolTo = node.PatrolEndPoint;
            StartExecutor(() => new IdleExecutor(this, node.PatrolStartIdleCount, -1.0f));
            return;
        }

        // Nodes that are not patrol nodes, or no node at all, mean guarding.
        int idleCount = GetGuardIdleCount(node);
        StartExecutor(() => new GuardExecutor(this, idleCount));
    }

    private void ContinuePatrol()
    {
        // Walks only when nothing runs and the unit stands at the patrol start node; otherwise
        // nothing happens.
        if (_executor == null && _unit.GetNavi().CurrentNode == _patrolFrom)
        {
            NavigationNode to = _patrolTo;
            StartExecutor(() => new MovementExecutor(this, to, UnitNavi.MoveMode.Walk));
        }
    }

    private void OnPatrolPointReached()
    {
        // Endpoints swap so the next walk goes back: after walking A to B, from is B and to is A.
        NavigationNode reached = _patrolTo;
        _patrolTo = _patrolFrom;
        _patrolFrom = reached;

        float idleTime = reached.PatrolWalkIdleTimeSec;
        // With no idle time at the reached point, the unit turns straight back.
        if (idleTime <= 0.0f)
        {
            ContinuePatrol();
            return;
        }
        StartExecutor(() => new IdleExecutor(this, -1, idleTime));
    }

    private int GetGuardIdleCount(NavigationNode node)
    {
        // Near means the node's front is at most one above the player's: player front 2, node 3 is
        // near, node 4 is far; a missing node or player means far.
        bool isNear = node != null && World.PlayerController != null && node.Front - World.PlayerController.Front <= 1;
        return isNear ? Singleton.CommonConfig.GuardIdleStartCountNear : Singleton.CommonConfig.GuardIdleStartCountFar;
    }

    private bool CanReact()
    {
        // Dummies, helicopters and units without navigation ignore alert triggers.
        return _mindType != UnitMindType.Dummy && _mindType != UnitMindType.Heli && _unit.GetNavi() != null;
    }

    private bool IsAlerting()
    {
        return _executor is AlertExecutor;
    }

    private bool IsBusy()
    {
        // Stun and melee death block automatic alerts and damage reactions.
        return _executor is StunExecutor || _executor is MeleeDeathExecutor;
    }

    private void StartAlert()
    {
        if (_isDead || _isInWar || IsAlerting() || !CanReact() || _executor is MeleeDeathExecutor)
            return;

        // An alert ends any script or patrol.
        _isScripted = false;
        _isPatrolling = false;

        _unit.GetSound().Play(UnitAudioChannel.Alerted);
        if (Singleton.Objective != null)
        {
            Singleton.Objective.OnEnemyAlerted(_unit);
        }
        StartExecutor(() => new AlertExecutor(this));
    }

    // ---------------------------------------------------------------
    // War time

    private void GoToWar(bool wasAlerted)
    {
        _isInWar = true;
        _isScripted = false;
        _isPatrolling = false;
        _unit.MarkInWar();
        _unit.GetSound().Play(UnitAudioChannel.Wartime);

        // An immediate attack needs an alert, a positive ImmediateAttackCount, the unit standing
        // at its node and a non-Commando type; a count of 2 starts StartAttack(2).
        if (wasAlerted && _unit.GetProp().ImmediateAttackCount > 0 && IsAtCurrentNode() && _mindType != UnitMindType.Commando)
        {
            StartAttack(_unit.GetProp().ImmediateAttackCount);
            return;
        }

        RequestDestination();
    }

    private void RequestDestination()
    {
        if (_isDead)
            return;

        // A fresh request cancels any pending retry.
        _destinationRetryTimeLeft = -1.0f;
        UnitNavi navi = _unit.GetNavi();

        switch (_mindType)
        {
            case UnitMindType.Commando:
                // A Commando moves to a free sniper node, else attacks if already on a fire node,
                // else retries in a second.
                if (TryMoveTo(World.NavNodeManager.GetRandomUnoccupiedSniperFireNode(navi.CurrentNode)))
                    return;
                if (navi.CurrentNode.Type == NavigationNode.NodeType.Fire)
                {
                    StartAttack(-1);
                    return;
                }
                WaitAndRetry();
                return;

            case UnitMindType.Boss:
                if (TryMoveTo(World.NavNodeManager.GetNextBossFireNode(_unit)))
                    return;
                break;

            case UnitMindType.Special:
                // If the first search finds nothing, it repeats with the last argument false.
                NavigationNode specialNode = World.NavNodeManager.GetNextSpecialFireNode(navi.CurrentNode, _visitedNodes, navi.GetBornFloor(), true);
                if (null == specialNode)
                    specialNode = World.NavNodeManager.GetNextSpecialFireNode(navi.CurrentNode, _visitedNodes, navi.GetBornFloor(), false);
                if (TryMoveTo(specialNode))
                    return;
                break;
        }

        // A requested front is tried once, then forgotten.
        if (_requestedFront >= 0)
        {
            int front = _requestedFront;
            _requestedFront = -1;
            if (TryMoveTo(World.NavNodeManager.GetRegroupNode(_unit, front)))
                return;
        }

        // The unit idles while waiting; an idle already running is kept.
        if (!(_executor is IdleExecutor))
        {
            StartExecutor(() => new IdleExecutor(this, -1, -1.0f));
        }
        // The flag keeps the unit from being queued twice; TryMoveTo, OnDestinationSelected and
        // OnDeath clear it.
        if (!_waitingForDestination)
        {
            _waitingForDestination = true;
            World.UnitScheduler.AddToMoveQueue(_unit);
        }
    }

    private void WaitAndRetry()
    {
        // Idles now; Tick calls RequestDestination again after DESTINATION_RETRY_TIME_SEC.
        StartExecutor(() => new IdleExecutor(this, -1, -1.0f));
        _destinationRetryTimeLeft = DESTINATION_RETRY_TIME_SEC;
    }

    public void OnDestinationSelected(NavigationNode node)
    {
        if (_isDead)
            return;

        // Helicopters take any answer, even null, as their target and enter war at once.
        if (_mindType == UnitMindType.Heli)
        {
            _isInWar = true;
            StartExecutor(() => new HeliExecutor(this, node));
            return;
        }

        _waitingForDestination = false;

        if (null == node)
        {
            // With no node, the unit attacks if it stands at a fire node, otherwise retries later.
            if (IsAtCurrentNode() && _unit.GetNavi().CurrentNode.Type == NavigationNode.NodeType.Fire)
                StartAttack(-1);
            else
                WaitAndRetry();
            return;
        }

        TryMoveTo(node);
    }

    private bool TryMoveTo(NavigationNode node)
    {
        // Returns false on null so callers can try their next fallback.
        if (null == node)
            return false;

        // A found destination takes the unit out of the move queue.
        if (_waitingForDestination)
        {
            _waitingForDestination = false;
            World.UnitScheduler.RemoveFromMoveQueue(_unit);
        }

        UnitNavi navi = _unit.GetNavi();
        // When already standing at the target, arrival is handled at once without movement.
        if (node == navi.CurrentNode && IsAtCurrentNode())
        {
            OnArrived();
            return true;
        }

        // Special units walk; in war, not escaping, a target on a higher front than the current
        // node means backing off, e.g. front 1 to 2; double-speed units fast-run; otherwise run.
        UnitNavi.MoveMode mode = UnitNavi.MoveMode.Run;
        if (_mindType == UnitMindType.Special)
        {
            mode = UnitNavi.MoveMode.Walk;
        }
        else if (_isInWar && !_isEscaping && navi.CurrentNode != null && node.Front > navi.CurrentNode.Front)
        {
            mode = UnitNavi.MoveMode.MoveBack;
        }
        else if (_unit.IsDoubleSpeed)
        {
            mode = UnitNavi.MoveMode.FastRun;
        }

        if (!_visitedNodes.Contains(node))
            _visitedNodes.Add(node);

        StartExecutor(() => new MovementExecutor(this, node, mode));
        return true;
    }

    private void OnArrived()
    {
        if (_isEscaping)
        {
            // Marking the unit dead stops Tick and events before it is removed from the scene.
            _isDead = true;
            CancelCurrent();
            _unit.Invoke("RemoveFromScene", 0.0f);
            return;
        }

        if (_isPatrolling)
        {
            OnPatrolPointReached();
            return;
        }

        // Arriving outside war resumes peace behaviour.
        if (!_isInWar)
        {
            StartPeaceBehaviour();
            return;
        }

        _requestedFront = -1;
        _visitedNodesCount++;

        NavigationNode node = _unit.GetNavi().CurrentNode;
        // Near cover means the reached node has any cover type.
        _unit.IsNearCover = node.CoverType != NavigationNode.NodeCoverType.None;

        if (_mindType == UnitMindType.Commando)
        {
            StartAttack(-1);
            return;
        }

        int repeatTimes = _unit.GetProp().FireAttackCount;
        // Sergeant and SergeantSniper at a cover node pass -1 instead of FireAttackCount.
        if (node.CoverType != NavigationNode.NodeCoverType.None && IsHoldingCover())
            repeatTimes = -1;

        StartAttack(repeatTimes);
    }

    private bool IsHoldingCover()
    {
        return _mindType == UnitMindType.Sergeant || _mindType == UnitMindType.SergeantSniper;
    }

    private void StartAttack(int repeatTimes)
    {
        NavigationNode node = _unit.GetNavi().CurrentNode;

        // Commando gets the sniper attack, Special and Boss the special one, others the safe
        // attack at cover or the unsafe one in the open.
        if (_mindType == UnitMindType.Commando)
        {
            StartExecutor(() => new AttackSniperExecutor(this));
        }
        else if (_mindType == UnitMindType.Special || _mindType == UnitMindType.Boss)
        {
            StartExecutor(() => new AttackSpecialExecutor(this, repeatTimes));
        }
        else if (node.CoverType != NavigationNode.NodeCoverType.None)
        {
            StartExecutor(() => new AttackSafeExecutor(this, repeatTimes));
        }
        else
        {
            StartExecutor(() => new AttackUnsafeExecutor(this, repeatTimes));
        }
    }

    private void OnAttackFinished()
    {
        // With 3 nodes reached, a BonusTarget flees instead of looking for another node.
        if (_mindType == UnitMindType.BonusTarget && _visitedNodesCount >= BONUS_TARGET_NODES_BEFORE_ESCAPE)
        {
            Escape();
            return;
        }

        RequestDestination();
    }

    private void Escape()
    {
        NavigationNode exit = World.NavNodeManager.GetClosestExitPoint(_unit);
        // Without an exit, the unit keeps fighting.
        if (null == exit)
        {
            RequestDestination();
            return;
        }

        // Set before moving, so OnArrived removes the unit at the exit.
        _isEscaping = true;
        _unit.MarkAsRunAway();
        StartExecutor(() => new MovementExecutor(this, exit, UnitNavi.MoveMode.FastRun));
    }

    private void Retreat()
    {
        NavigationNode current = _unit.GetNavi().CurrentNode;
        if (current == null)
            return;

        // Falls back one front to a regroup node, or to the most remote node on its own front;
        // TryMoveTo ignores a null result.
        NavigationNode node = World.NavNodeManager.GetRegroupNode(_unit, current.Front + 1);
        if (node == null)
            node = World.NavNodeManager.GetMostRemoteNodeOnFront(current.Front, _unit, false);

        TryMoveTo(node);
    }

    private bool IsAtCurrentNode()
    {
        UnitNavi navi = _unit.GetNavi();
        // A unit still moving never counts as being at its node.
        if (navi == null || navi.CurrentNode == null || navi.IsMoving)
            return false;

        Vector3 diff = navi.CurrentNode.transform.position - _unit.transform.position;
        // Within 0.5 units of the node, compared as a squared distance of 0.25.
        return diff.sqrMagnitude <= 0.25f;
    }

    // ---------------------------------------------------------------
    // Script

    private void RunCurrentTask()
    {
        // Instant tasks recurse back into RunCurrentTask; once more tasks start than the sequence
        // holds with no executor finishing, the unit settles into guarding.
        _immediateTasksInRow++;
        if (_immediateTasksInRow > _sequence.TaskCount)
        {
            _immediateTasksInRow = 0;
            StartExecutor(() => new TutorialGuardExecutor(this, -1.0f));
            return;
        }

        ScriptSequence.Task task = _sequence.CurrentTask;
        if (task == null)
        {
            // Without a current task, the unit guards during peacetime, otherwise it leaves the
            // script and goes to war.
            if (World.PeaceTime)
            {
                StartExecutor(() => new TutorialGuardExecutor(this, -1.0f));
                return;
            }
            _isScripted = false;
            GoToWar(false);
            return;
        }

        switch (task.Type)
        {
            case "move":
            case "walk":
                RunMoveTask(task, UnitNavi.MoveMode.Walk);
                break;
            case "run":
                RunMoveTask(task, UnitNavi.MoveMode.Run);
                break;
            case "rotate":
                // Rotation is queued as a smooth turn and the next task starts at once without
                // waiting for it.
                _unit.GetBodyHuman().Rotate(task.GetRotationAngle(_unit), true);
                _sequence.NextTask();
                RunCurrentTask();
                break;
            case "wait":
            case "idle":
                // The value is parsed as seconds in invariant culture, -1 when absent; a malformed
                // value throws.
                float timeSec = task.Value != null ? float.Parse(task.Value, System.Globalization.CultureInfo.InvariantCulture) : -1.0f;
                StartExecutor(() => new TutorialGuardExecutor(this, timeSec));
                break;
            case "guard":
                StartExecutor(() => new TutorialGuardExecutor(this, -1.0f));
                break;
            case "alert":
                _isScripted = false;
                StartAlert();
                break;
            case "attack":
                _isScripted = false;
                // An attack task ends peacetime for the whole world.
                World.PeaceTime = false;
                GoToWar(false);
                break;
            default:
                // Unknown task types are logged and skipped.
                Debug.LogWarning("UnitMind: unknown script task type " + task.Type);
                _sequence.NextTask();
                RunCurrentTask();
                break;
        }
    }

    private void RunMoveTask(ScriptSequence.Task task, UnitNavi.MoveMode mode)
    {
        NavigationNode node = task.GetTargetNode();
        // A move task without a target node is skipped.
        if (null == node)
        {
            _sequence.NextTask();
            RunCurrentTask();
            return;
        }
        StartExecutor(() => new MovementExecutor(this, node, mode));
    }

    // ---------------------------------------------------------------
    // Events

    public void OnSeePlayer()
    {
        if (_isDead || _isInWar || !CanReact())
            return;

        StartAlert();
    }

    public void OnSeeUnit(Unit unit)
    {
        if (_isDead || _isInWar || IsAlerting() || !CanReact() || unit == null)
            return;

        // An unhidden body makes the unit suspicious and alerted; an alerted or warring unit
        // spreads its alert.
        if (unit.IsNeutralized() && !unit.IsHideAfterDeath)
        {
            _unit.GetSound().Play(UnitAudioChannel.Suspicious);
            StartAlert();
        }
        else if (unit.WasAlerted || unit.IsInWar)
        {
            StartAlert();
        }
    }

    public void OnHitMissed()
    {
        if (_isDead || _isInWar || IsAlerting() || !CanReact())
            return;

        _unit.GetSound().Play(UnitAudioChannel.Suspicious);
        StartAlert();
    }

    public void OnReceiveDamage(HitParams hitParams)
    {
        if (_isDead || !CanReact() || IsBusy())
            return;

        // Damage before war only alerts; in war it may suppress the unit and make it fall back a
        // front.
        if (!_isInWar)
        {
            StartAlert();
            return;
        }

        if (_unit.CanBeSupressed())
        {
            _unit.MarkAsSupressed();
            Retreat();
        }
    }

    public void OnStunned(int sourceGUID)
    {
        if (_isDead || !CanReact() || _executor is MeleeDeathExecutor)
            return;

        // A stun replaces any executor except melee death and ends script and patrol; its finish
        // decides what follows.
        _isScripted = false;
        _isPatrolling = false;
        int cycles = _unit.GetProp().StunCycleCount;
        StartExecutor(() => new StunExecutor(this, cycles));
    }

    public void OnNeedToChangeFront(int front)
    {
        if (_isDead)
            return;

        // The front is kept for the next RequestDestination and also passed to the running
        // executor.
        _requestedFront = front;
        if (_executor != null)
        {
            _executor.OnNeedToChangeFront(front);
        }
    }

    public void OnShotAllowed()
    {
        if (_executor != null)
            _executor.OnShotAllowed();
    }

    public void OnShotForbidden()
    {
        if (_executor != null)
            _executor.OnShotForbidden();
    }

    public void OnPlayerMovementCompleted()
    {
        if (_executor != null)
            _executor.OnPlayerMovementCompleted();
    }

    public void OnSelectedAsTarget()
    {
        _unit.MarkAsTarget();
    }

    public void OnMeleeKilled(MeleeKillWeapon weapon)
    {
        if (_isDead)
            return;

        // Melee death replaces any executor but does not mark the mind dead.
        _isScripted = false;
        _isPatrolling = false;
        StartExecutor(() => new MeleeDeathExecutor(this, weapon));
    }

    public void OnMeleeKilledFailed(MeleeKillWeapon weapon)
    {
        if (_isDead)
            return;

        _unit.MarkAsMeleeFailed();
        // A failed melee kill halts the unit's movement, then alerts it if not already in war.
        if (_unit.GetNavi() != null)
            _unit.GetNavi().Stop();

        if (!_isInWar)
            StartAlert();
    }

    public void OnDeath(HitParams hitParams)
    {
        // A repeat call after death with nothing running does nothing.
        if (_isDead && _executor == null)
            return;

        _isDead = true;
        // A dead unit leaves the move queue before its executor is cancelled.
        if (_waitingForDestination)
        {
            World.UnitScheduler.RemoveFromMoveQueue(_unit);
            _waitingForDestination = false;
        }
        CancelCurrent();
    }
}
