/*
 * Meters enemy movement and firing frame by frame so units do not crowd together or all shoot at
 * once. Update first prunes dead or neutralizing units from every queue. It then assigns
 * destinations through up to four placement passes, and finally grants shot permission to a
 * limited number of queued shooters and forbids the rest. Shooters are split by mind type into an
 * immediate list, a sniper list and three ground lists keyed by front band. The shot rotation
 * index and the sniper alternation flag persist between frames.
 */
using UnityEngine;
using System.Collections.Generic;

// класс, контролирующий перемещение и выстрелы юнитов, чтобы обеспечить плавный геймплей
// в большинстве случаев скопление юнитов недопустимо
public class UnitScheduler
{
    /// <summary>
    /// Length of the rotation in ShotImpl: ids 0, 2 and 4 pick Near, 1 and 3 pick Middle, and 5
    /// picks Far, so every ground queue and the sniper queue are visited within six steps.
    /// </summary>
    private const int MAGIC_PERIOD = 6;

    private List<Unit> _moveQueue = new List<Unit>();
    private List<Unit>[] _shotQueueGround = new List<Unit>[3];
    private List<Unit> _shotQueueSniper = new List<Unit>();
    private List<Unit> _shotQueueImmediate = new List<Unit>();

    private int[] _shotQueueGroundProgress = new int[3] { 0, 0, 0 };
    private int _shotQueueSniperProgress;

    /// <summary>
    /// How many fronts ahead of the player destination searches begin. Only ShiftFrontOffset
    /// changes it, and nothing in this class sets it back to 1.
    /// </summary>
    private int _commonFrontOffset = 1;
    private int _shotID = -1;
    /// <summary>
    /// Set when a ground shot is allowed and cleared when a sniper shot is allowed. At a Far slot,
    /// a waiting sniper gets priority once some ground unit has fired since the last sniper shot.
    /// </summary>
    private bool _sniperShot;

    public UnitScheduler()
    {
        for (int i = 0; i < 3; ++i)
            _shotQueueGround[i] = new List<Unit>();
    }

    public int FrontOffset { get { return _commonFrontOffset; } }
    public void ShiftFrontOffset()
    {
        if (!Singleton.MissionManager.ActiveMission.IsSniper())
            _commonFrontOffset = 2;
    }

    public void AddToMoveQueue(Unit unit)
    {
        _moveQueue.Add(unit);
    }

    public void AddToShotQueue(Unit unit)
    {
        if (unit.GetProp().MindType == UnitMindType.Commando)
            AddToSniperShotQueue(unit);
        else
            AddToGroundShotQueue(unit);
    }

    private bool CanMakeImmediateShot(Unit unit)
    {
        return unit.GetProp().MindType == UnitMindType.Special || 
            UnitMindType.Grunt == unit.GetProp().MindType;
    }

    private void AddToSniperShotQueue(Unit unit)
    {
        _shotQueueSniper.Add(unit);
    }

    private void AddToGroundShotQueue(Unit unit)
    {
        // Special and Grunt units bypass the front bands and are allowed to shoot on every update
        // without counting against the fire limit.
        if (CanMakeImmediateShot(unit))
        {
            _shotQueueImmediate.Add(unit);
            return;
        }

        int frontNear = World.NavNodeManager.GetFrontNumberByType(UnitFrontType.Near);
        int frontMiddle = World.NavNodeManager.GetFrontNumberByType(UnitFrontType.Middle);
        int frontFar = World.NavNodeManager.GetFrontNumberByType(UnitFrontType.Far);

        int unitFront = unit.GetNavi().CurrentNode.Front;
        UnitFrontType unitFrontType = UnitFrontType.Far;
        // Bands are tested from far to near against each band's starting front. With Near 2,
        // Middle 4 and Far 6, front 5 is Middle and front 7 is Far, while front 1, below every
        // band, keeps the Far default.
        if (unitFront >= frontFar)
        {
            unitFrontType = UnitFrontType.Far;
        }
        else if (unitFront >= frontMiddle)
        {
            unitFrontType = UnitFrontType.Middle;
        }
        else if (unitFront >= frontNear)
        {
            unitFrontType = UnitFrontType.Near;
        }
        // Recorded so RemoveFromShotQueue removes the unit from the list it was added to, even if
        // its node has changed since.
        unit.GetNavi().FrontType = unitFrontType;
        _shotQueueGround[(int)unitFrontType].Add(unit);
    }

    public void RemoveFromMoveQueue(Unit unit)
    {
        _moveQueue.Remove(unit);
    }

    public void RemoveFromShotQueue(Unit unit)
    {
        if (CanMakeImmediateShot(unit))
        {
            _shotQueueImmediate.Remove(unit);
        }
        else if (unit.GetProp().MindType == UnitMindType.Commando)
        {
            _shotQueueSniper.Remove(unit);
        }
        else
        {
            _shotQueueGround[(int)unit.GetNavi().FrontType].Remove(unit);
        }
    }

    public void Update()
    {
        RemoveDeadUnits();
        // Each pass runs only if the previous one returned false: grouped strict, grouped relaxed,
        // then per-front strict and per-front relaxed. A strict per-front pass that runs out of
        // fronts empties the move queue, so the relaxed pass after it returns true at once.
        if (!CalcDestinationPointGroup(true))
            if (!CalcDestinationPointGroup(false))
                if (!CalcDestinationPointFool(true))
                    CalcDestinationPointFool(false);
        UpdateShotQueue();
    }

    private void UpdateShotQueue()
    {
        if (CanSkipShotQueueUpdate())
            return;

        // Progress indices restart at zero on each update, so permission is handed out again from
        // the head of every queue.
        ClearShotQueueProgress();

        AllowShotImpl();
        ForbidShotImpl();
    }

    private bool CanSkipShotQueueUpdate()
    {
        
        for (int i = 0; i < 3; ++i)
            if (_shotQueueGround[i].Count > 0)
                return false;

        if (_shotQueueSniper.Count > 0)
            return false;

        if (_shotQueueImmediate.Count > 0)
            return false;

        return true;
    }

    private void ClearShotQueueProgress()
    {
        for (int i = 0; i < 3; ++i)
            _shotQueueGroundProgress[i] = 0;
        _shotQueueSniperProgress = 0;
    }

    private void AllowShotImpl()
    {
        foreach (Unit unit in _shotQueueImmediate)
        {
            unit.GetMind().OnShotAllowed();
        }

        int candidateForShotInFrameAmount = 0;
        for (int i = 0; i < 3; ++i)
            candidateForShotInFrameAmount += _shotQueueGround[i].Count;
        candidateForShotInFrameAmount += _shotQueueSniper.Count;

        int simultaneouslyFireCount = Singleton.CommonConfig.SimultaneouslyFireCount;
        if (World.IsCoverFire())
            simultaneouslyFireCount = 20;

        // The counter advances only when ShotImpl grants a shot. Because the six-step rotation
        // reaches every queue, some step succeeds while an unallowed candidate remains. Starting
        // from id 0, with a budget of 3, two Near units and one sniper: ids 0 and 2 allow the Near
        // units, ids 1, 3 and 4 find nothing, and id 5 allows the sniper.
        for (int i = 0; i < simultaneouslyFireCount && i < candidateForShotInFrameAmount; )
        {
            _shotID++;
            _shotID %= MAGIC_PERIOD;

            if (ShotImpl())
            {
                i++;
            }
        }
    }

    /// <summary>
    /// Every ground or sniper unit past its queue's progress index was not picked this update and
    /// is told so. Immediate shooters are never forbidden.
    /// </summary>
    private void ForbidShotImpl()
    {
        // just forbid
        for (int i = 0; i < 3; ++i)
        {
            List<Unit> queue = _shotQueueGround[i];
            int shotQueueProgress = _shotQueueGroundProgress[i];
            for (int j = shotQueueProgress; j < queue.Count; ++j)
            {
                queue[j].GetMind().OnShotForbidden();
            }
        }

        int shotSniperQueueProgress = _shotQueueSniperProgress;
        for (int j = shotSniperQueueProgress; j < _shotQueueSniper.Count; ++j)
        {
            _shotQueueSniper[j].GetMind().OnShotForbidden();
        }
    }

    private bool ShotImpl()
    {
        UnitFrontType currentQueueId = UnitFrontType.Middle;
        if (_shotID % 2 == 0)
            currentQueueId = UnitFrontType.Near;
        else if (_shotID % 5 == 0)
            currentQueueId = UnitFrontType.Far;
            
        int queueProgress = _shotQueueGroundProgress[(int)currentQueueId];
        List<Unit> queue = _shotQueueGround[(int)currentQueueId];

        if (currentQueueId == UnitFrontType.Far)
        {
            bool hasSniper = _shotQueueSniperProgress < _shotQueueSniper.Count;
            bool hasGround = queueProgress < queue.Count;
            // A sniper is picked at a Far slot when a ground shot came after the last sniper shot,
            // or when the Far ground queue has nobody left. Otherwise the Far ground queue is
            // served.
            if ((_sniperShot && hasSniper) || (!_sniperShot && !hasGround && hasSniper))
            {
                _shotQueueSniper[_shotQueueSniperProgress].GetMind().OnShotAllowed();
                _shotQueueSniperProgress++;
                _sniperShot = false;
                return true;
            }
        }

        return HandleGroundQueue(currentQueueId, queue, queueProgress);
    }

    // return true, if queue is not empty
    private bool HandleGroundQueue(UnitFrontType type, List<Unit> queue, int id)
    {
        if (id < queue.Count)
        {
            queue[id].GetMind().OnShotAllowed();

            _shotQueueGroundProgress[(int)type]++;
            _sniperShot = true;
            return true;
        }
        return false;
    }

    private void RemoveDeadUnitsImpl(List<Unit> queue)
    {
        // Null, neutralized and currently neutralizing units are dropped before any scheduling
        // step uses the lists.
        queue.RemoveAll((unit) =>
        {
            return null == unit || unit.IsNeutralized() || unit.IsDuringNeutralization;
        });
    }

    private void RemoveDeadUnits()
    {
        RemoveDeadUnitsImpl(_moveQueue);
        RemoveDeadUnitsImpl(_shotQueueSniper);
        RemoveDeadUnitsImpl(_shotQueueImmediate);
        for (int i = 0; i < 3; ++i)
            RemoveDeadUnitsImpl(_shotQueueGround[i]);
    }

    /// <summary>
    /// Counts living enemies that are in combat or were alerted and whose target node lies on the
    /// given front.
    /// </summary>
    private int GetAlertedUnitAlreadyOnFront(int front)
    {
        int result = 0;
        foreach (Unit unit in World.EnemiesManager.Units)
        {
            if (null != unit && (!unit.IsNeutralized()) && (!unit.IsDuringNeutralization))
            {
                if (unit.IsInWar || unit.WasAlerted)
                {
                    if (null != unit.GetNavi().TargetNode && unit.GetNavi().TargetNode.Front == front)
                      result++;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Greedy matching by group: each loop pass pairs the closest node and unit among all
    /// candidates and repeats until the group is placed or no node fits. Returns true only if the
    /// queue was empty or both groups were fully placed. Units placed before a failure keep their
    /// destinations.
    /// </summary>
    bool CalcDestinationPointGroup(bool isStrictRule)
    {
        if (_moveQueue.Count == 0)
            return true;
        
        bool result = true;

        for (int i = 0; i < 2; ++i)
        {
            // Only GroupID 0 and 1 are matched here, and group 1's front limit is one further than
            // group 0's: with the player on front 3 and offset 1, the limits are 4 and 5.
            List<Unit> queue = _moveQueue.FindAll((Unit u) => { return u.GroupID == i; });
            int rightmostFrontUnitCanMove = World.PlayerController.Front + _commonFrontOffset + i;

            while(queue.Count > 0)
            {
                List<NavigationNode> destinationCandidates = World.NavNodeManager.GetUnoccupiedFireNode(rightmostFrontUnitCanMove, 0);
                foreach(NavigationNode node in destinationCandidates)
                {
                    node.CleatUnitDist();
                    foreach(Unit unit in queue)
                    {
                        if (unit.CanUseNode(node, isStrictRule))
                        {
                            node.AddUnitAsCandidate(unit);
                        }
                    }
                    node.SortCandidate();
                }
                destinationCandidates.RemoveAll((NavigationNode node) =>
                {
                    return null == node.GetBestCandidate();
                });
                if (destinationCandidates.Count == 0)
                {
                    int frontPosition = World.PlayerPointsController.FarawyFront() - World.PlayerController.Front;
                    if (frontPosition > 1)
                    {
                        AssertionFailDontHaveEnoughtPoint(rightmostFrontUnitCanMove);
                    }
                    result = false;
                    // The break leaves only the while loop, so group 1 is still tried after group
                    // 0 fails, though the method will return false.
                    break; 
                }
                    
                NavigationNode bestNode = null;
                Unit bestUnit = null;
                DefineBestNodeAndBestCandidate(ref bestNode, ref bestUnit, destinationCandidates);
                if (null != bestNode && null != bestUnit)
                {
                    bestUnit.GetMind().OnDestinationSelected(bestNode);
                    // The unit leaves both the shared move queue and this group's copy, so it is
                    // not placed twice by later passes or methods.
                    _moveQueue.Remove(bestUnit);
                    queue.Remove(bestUnit);
                }
                else
                {
                    result = false;
                    break;
                }
            }
        }
        return result;
    }

    public void AssertionFailDontHaveEnoughtPoint(int front)
    {
    }

    private void DefineBestNodeAndBestCandidate(ref NavigationNode node, ref Unit unit, List<NavigationNode> nodeCandidates)
    {
        if(nodeCandidates.Count == 0)
            return;

        float minDist = float.MaxValue;
        foreach(NavigationNode candidateNode in nodeCandidates)
        {
            NavigationNode.UnitDist dist = candidateNode.GetBestCandidate();
            if (null == dist)
                continue;
            // The strict comparison keeps the earliest node when distances are equal. When no node
            // has a candidate, the ref arguments are left as passed in.
            if (minDist > dist.Dist)
            {
                node = candidateNode;
                unit = dist.Unit;
                minDist = dist.Dist;
            }
        }
    }

    /// <summary>
    /// Fallback placement that ignores groups. It searches fronts outward from the common offset
    /// and takes a random free node suited to the first queued unit. The node goes to whichever
    /// queued unit on the node's floor is closest, which may be a different unit.
    /// </summary>
    bool CalcDestinationPointFool(bool isStrictRule)
    {
        int frontPosition = World.PlayerPointsController.FarawyFront() - World.PlayerController.Front;
        if (frontPosition > 1)
        {
        }        

        if (_moveQueue.Count == 0)
            return true;

        int frontPositionFromPlayer = _commonFrontOffset;
        while (_moveQueue.Count > 0)
        {
            // Past the last front, a relaxed pass gives up and leaves the queue for a later
            // update, while a strict pass sends every remaining unit a null destination and
            // empties the queue.
            if (World.PlayerController.Front + frontPositionFromPlayer > World.Gameplay.MaxFront)
            {
                if (!isStrictRule)
                {
                    return false;
                }
                else
                {
                    foreach (Unit u in _moveQueue)
                        u.GetMind().OnDestinationSelected(null);
                    _moveQueue.Clear();
                    return false;
                }
            }

            NavigationNode node = World.NavNodeManager.GetRandomUnoccupiedNavigationNodeOnFront(
                    World.PlayerController.Front + frontPositionFromPlayer, _moveQueue[0], isStrictRule);
            if (null == node)
            {
                // The front advances only when no node is found, so after a placement the next
                // unit is tried on the same front first.
                ++frontPositionFromPlayer;
            }
            else
            {
                Unit u = GetCloseUnit(node);
                u.GetMind().OnDestinationSelected(node);
                _moveQueue.Remove(u);
            }
        }
        _moveQueue.Clear();
        return true;
    }

    private Unit GetCloseUnit(NavigationNode node)
    {
        Unit closeUnit = null;
        float minDist = float.MaxValue;
        foreach (Unit unit in _moveQueue)
        {
            // Units born on a different floor than the node are never chosen; null is returned if
            // none match.
            if (unit.GetNavi().GetBornFloor() != node.Floor)
                continue;

            Vector3 diff = node.transform.position - unit.transform.position;
            float dist = Vector3.Dot(diff, diff);
            if (dist < minDist)
            {
                minDist = dist;
                closeUnit = unit;
            }
        }
        return closeUnit;
    }

    /// <summary>
    /// Empties every queue but keeps the front offset, the shot rotation index and the sniper flag.
    /// </summary>
    public void Stop()
    {
        _moveQueue.Clear();
        _shotQueueSniper.Clear();
        _shotQueueImmediate.Clear();
        for (int i = 0; i < 3; ++i)
            _shotQueueGround[i].Clear();
    }
}
