/*
 * Sorts the current zone's enemy navigation nodes into spawn, fire, exit, sniper and boss lists
 * and answers node queries for enemy units. It also tracks per-floor "fronts" by how many enemies
 * stand on them. Init must run first: InitNodes builds the node lists, and InitFront builds, for
 * each floor, an array of GameFront indexed by front number. AddToFront and RemoveFromFront keep
 * front enemy counts and node occupancy in step, flag a front check and refresh the numbers behind
 * GetFrontNumberByType. Update counts down the reset timers of emptied fronts, then recomputes
 * Front and tells the player controller when it changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class NavNodeManager
{
    /// <summary>
    /// Starts at MaxFront. After a check it holds the smallest front number that has enemies on any
    /// floor, or Int32.MaxValue when no front has any.
    /// </summary>
    public int Front { get; private set; }

    public NavigationNode NodeByName(string nodeName)
    {
        return _enemyNodes.Find(node => node.name.Equals(nodeName));
    }

    private const float FRONT_RESET_TIME = 2f; // sec

    /// <summary>
    /// InitNodes runs first because it prunes the zone's node list in place, and InitFront then
    /// reads that same pruned list.
    /// </summary>
    public void Init()
    {
        InitNodes();
        InitFront();
    }

    /// <summary>
    /// Timers are advanced before the front check. The flag is cleared afterwards, so many adds or
    /// removes in one frame cost a single check.
    /// </summary>
    public void Update()
    {
        UpdateFronts();
        if (_frontCheckNeeded)
        {
            CheckFrontChange();
            _frontCheckNeeded = false;
        }
    }

    public void CalcProperFireNodesForPlayerPoint()
    {
        // This shares the list reference rather than copying it. Fire queries return nothing until
        // this has been called, because the field starts as an empty list.
        _enemyProperFireNodes = _enemyFireNodes;
    }

    /// <summary>
    /// The enum's integer value indexes the array that UpdateFrontTypeNumbers fills. Any other type
    /// yields 0.
    /// </summary>
    public int GetFrontNumberByType(UnitFrontType type)
    {
        switch (type)
        {
            case UnitFrontType.Near:
            case UnitFrontType.Middle:
            case UnitFrontType.Far:
                return _frontNumByType[(int)type];
            default:
                return 0;
        }
    }


    public NavigationNode GetRandomIntroPoint()
    {
        if (_enemyFireIntro.Count == 0)
        {
            return null;
        }

        return _enemyFireIntro[Random.Range(0, _enemyFireIntro.Count)];
    }


    /// <summary>
    /// Assassination spawns are chosen whenever isSpecial is set and any exist, even if all of them
    /// are occupied or locked. In that case the result is null rather than a fallback to ordinary
    /// stealth nodes.
    /// </summary>
    public NavigationNode GetRandomStealthSpawnNodeGround(bool isSpecial)
    {
        List<NavigationNode> nodesList = null;
        if (isSpecial && _enemySpawnNodesStealthAssasinate.Count > 0)
        {
            nodesList = _enemySpawnNodesStealthAssasinate;
        }
        else
        {
            nodesList = _enemySpawnNodesStealth;
        }

        nodesList = nodesList.FindAll(node => !node.IsOccupied() && !node.Locked);
        if (nodesList.Count <= 0)
        {
            return null;
        }

        int minFront = Int32.MaxValue;
        NavigationNode spawn = null;
        // Prefers the node whose front holds the fewest enemies. It returns the first node on an
        // empty front at once, and on ties the earliest node is kept.
        foreach (NavigationNode node in nodesList)
        {
            // Index 0 of each floor's array is null, so a node's Front must be between 1 and
            // MaxFront.
            int enemiesCount = _fronts[node.Floor][node.Front]._enemiesCount;
            if (enemiesCount == 0)
            {
                return node;
            }

            if (enemiesCount < minFront)
            {
                minFront = enemiesCount;
                spawn = node;
            }
        }

        return spawn;
    }

    public NavigationNode GetRarelyUsedStealthSpawn(int floor)
    {
        List<NavigationNode> nodesList = _enemySpawnNodesStealth;
        // FindAll builds a new list, so the sort below does not reorder the stored stealth list.
        // The result is the free node on that floor with the lowest CountOfSpawnedUnit.
        nodesList = nodesList.FindAll(node => !node.IsOccupied() && !node.Locked && node.Floor == floor);
        nodesList.Sort((lhs, rhs) => lhs.CountOfSpawnedUnit.CompareTo(rhs.CountOfSpawnedUnit));
        if (nodesList.Count > 0)
        {
            NavigationNode spawn = nodesList[0];
            return spawn;
        }

        return null;
    }


    public NavigationNode GetRandomSniperSpawnNode()
    {
        List<NavigationNode> incativeNodes = new List<NavigationNode>();
        foreach (NavigationNode node in _enemySpawnNodesSniper)
        {
            // A spawn node is added once per free linked node, so one with two free links is twice
            // as likely to be picked. The final pick still drops spawn nodes that are themselves
            // occupied.
            foreach (NavigationNode linkedNode in node.LinkedNodes)
            {
                if (!linkedNode.IsOccupied())
                {
                    incativeNodes.Add(node);
                }
            }
        }

        if (incativeNodes.Count > 0)
        {
            return GetRandomUnoccupiedNode(incativeNodes);
        }

        return null;
    }


    public NavigationNode GetRandomUnoccupiedSniperFireNode(NavigationNode fromNode)
    {
        // For a fire node, its occupants are cleared and the search moves to its first linked
        // node, which must exist. The result is a random free node linked to that holder.
        if (fromNode.m_nodeType == NavigationNode.NodeType.Fire)
        {
            fromNode.RemoveAllOccupants();
            NavigationNode holder = fromNode.LinkedNodes[0];
            return GetRandomUnoccupiedNode(holder.LinkedNodes);
        }

        return GetRandomUnoccupiedNode(fromNode.LinkedNodes);
    }

    public NavigationNode GetAttackSpawnNodeLoop()
    {
        if (_enemySpawnNodesAttack.Count == 0)
        {
            return null;
        }

        // Round robin: with 3 attack spawns, calls return indexes 0, 1, 2, 0 and so on.
        NavigationNode spawn = _enemySpawnNodesAttack[_currentSpawnID];
        _currentSpawnID++;
        _currentSpawnID %= _enemySpawnNodesAttack.Count;

        return spawn;
    }

    public NavigationNode GetClosestAttackSpawnNode()
    {
        float minDist = float.MaxValue;
        NavigationNode point = null;
        foreach (NavigationNode node in _enemySpawnNodesAttack)
        {
            Vector3 dir = World.PlayerControllerTransform.position - node.transform.position;
            // Squared distance gives the same ordering as distance without a square root. The
            // result is null when there are no attack spawns.
            float mag = dir.sqrMagnitude;
            if (mag < minDist)
            {
                point = node;
                minDist = mag;
            }
        }

        return point;
    }

    /// <summary>
    /// Each FindAll returns a new list, so callers may change the result without touching the
    /// stored nodes.
    /// </summary>
    public List<NavigationNode> GetUnoccupiedFireNode(int front, int floor)
    {
        List<NavigationNode> nodes = _enemyProperFireNodes;
        nodes = nodes.FindAll(node => node.Front == front);
        nodes = nodes.FindAll(node => node.Floor == floor);
        nodes = nodes.FindAll(node => !node.IsOccupied());
        return nodes;
    }

    public List<NavigationNode> GetOccupiedFireNode(int front, int floor)
    {
        List<NavigationNode> nodes = _enemyProperFireNodes;
        nodes = nodes.FindAll(node => node.Front == front);
        nodes = nodes.FindAll(node => node.Floor == floor);
        nodes = nodes.FindAll(node => node.IsOccupied());
        return nodes;
    }

    public NavigationNode GetRandomFireNodeOnFront(int front, int floor)
    {
        List<NavigationNode> nodesList = _enemyProperFireNodes;
        nodesList = nodesList.FindAll(node => node.Front == front);
        nodesList = nodesList.FindAll(node => node.Floor == floor);

        if (nodesList.Count > 0)
        {
            return nodesList[Random.Range(0, nodesList.Count)];
        }

        return null;
    }

    /// <summary>
    /// Searches fronts one step at a time toward the player. It skips the first step when that step
    /// would land on the player's own front. For example, a unit on front 5 with the player on 2
    /// starts at 4, tries 4 and 3, and stops at 2, which is below player+1. A unit on 1 with the
    /// player on 2 stays at 1 and tries 1, 2 and 3.
    /// </summary>
    public NavigationNode GetNextBossFireNode(Unit unit)
    {
        int thisFront = unit.GetNavi().CurrentNode.Front;
        int enemyFront = World.PlayerController.CurrentPlayerPoint.Front; // Bosses don't use front, so it's a "cheat"
        int dif = 1;
        if (thisFront > enemyFront)
        {
            dif = -1;
        }
        else
        {
            dif = 1;
        }

        if (thisFront + dif != enemyFront)
        {
            thisFront += dif;
        }

        int minFront = enemyFront + 1;
        while (true)
        {
            // Since && binds tighter than ||, the MaxFront test stands alone, so front MaxFront
            // itself is never searched.
            if (dif < 0 && thisFront < minFront || thisFront >= World.Gameplay.MaxFront)
            {
                break;
            }

            if (dif > 0 && thisFront > minFront || thisFront >= World.Gameplay.MaxFront)
            {
                break;
            }

            NavigationNode node = GetRandomUnoccupiedNavigationNodeOnFront(thisFront, unit, true);
            if (null != node)
            {
                return node;
            }

            thisFront += dif;
        }

        return null;
    }

    public NavigationNode GetNextSpecialFireNode(NavigationNode currentNode, List<NavigationNode> visitedNodes,
                                                 int floor, bool isStrictRule)
    {
        int thisFront = currentNode.Front;
        // Searching stops above player front+2 in strict mode, player front+1 otherwise, or front
        // 1 on sniper missions. For example, from front 6 with the player on 2, strict mode tries
        // fronts 6 and 5 only.
        int enemyFront = World.PlayerController.CurrentPlayerPoint.Front + 2;

        if (!isStrictRule)
        {
            enemyFront = World.PlayerController.CurrentPlayerPoint.Front + 1;
        }

        if (Singleton.MissionManager.ActiveMission != null && Singleton.MissionManager.ActiveMission.IsSniper())
        {
            enemyFront = 1;
        }

        while (thisFront > enemyFront)
        {
            List<NavigationNode> nodesList = _enemyProperFireNodes;
            nodesList =
                nodesList.FindAll(
                    node =>
                    !node.IsOccupied() && thisFront == node.Front && floor == node.Floor && node.CoverType == NavigationNode.NodeCoverType.None &&
                    !visitedNodes.Contains(node));
            if (nodesList.Count > 0)
            {
                NavigationNode requiredNode = null;
                if (isStrictRule)
                {
                    requiredNode = GetPointInTraverseToPlayer(nodesList, currentNode);
                }
                else
                {
                    requiredNode = nodesList[Random.Range(0, nodesList.Count)];
                }

                // When the strict pick finds no node in the player's direction, the search drops
                // to the next lower front.
                if (null != requiredNode)
                {
                    return requiredNode;
                }
            }

            thisFront--;
        }

        return null;
    }

    /// <summary>
    /// Heights are zeroed, so only horizontal direction counts. A cosine of at least 0.5 keeps
    /// candidates within 60 degrees of the direction from the current node toward the player, and
    /// the nearest of those is returned. The result is null when none qualify.
    /// </summary>
    private NavigationNode GetPointInTraverseToPlayer(List<NavigationNode> nodes, NavigationNode currentNode)
    {
        Vector3 v1 = currentNode.transform.position - World.PlayerControllerTransform.position;
        v1.y = 0;
        v1 = Vector3.Normalize(v1);

        List<NavigationNode> filterNodes = new List<NavigationNode>();

        foreach (NavigationNode node in nodes)
        {
            Vector3 v2 = currentNode.transform.position - node.transform.position;
            v2.y = 0;
            v2 = Vector3.Normalize(v2);

            float cos = Vector3.Dot(v2, v1);
            if (cos >= 0.5f)
                filterNodes.Add(node);
        }

        NavigationNode point = null;
        float minDist = float.MaxValue;
        foreach (NavigationNode node in filterNodes)
        {
            float dist = Vector3.SqrMagnitude(node.transform.position - currentNode.transform.position);
            if (dist < minDist)
            {
                point = node;
                minDist = dist;
            }
        }

        return point;
    }

    public int GetMaxAttackFront(int floor)
    {
        // Reads the full fire list rather than the proper list and returns -1 when the floor has
        // no fire nodes.
        int front = -1;
        foreach (NavigationNode node in _enemyFireNodes)
        {
            if (floor == node.Floor && front < node.Front)
            {
                front = node.Front;
            }
        }

        return front;
    }

    public NavigationNode GetClosestExitPoint(Unit unit)
    {
        NavigationNode closest = null;
        float minDist = float.MaxValue;

        foreach (NavigationNode node in _enemyExitNodes)
        {
            // Only exits on the floor where the unit was born are considered. The result is null
            // when there are none.
            if (unit.GetNavi().GetBornFloor() != node.Floor)
            {
                continue;
            }

            Vector3 dir = unit.transform.position - node.transform.position;
            float mag = dir.sqrMagnitude;
            if (minDist > mag)
            {
                closest = node;
                minDist = mag;
            }
        }

        return closest;
    }

    private NavigationNode GetRandomUnoccupiedNode(List<NavigationNode> nodesList)
    {
        nodesList = nodesList.FindAll(node => !node.IsOccupied());
        if (nodesList.Count > 0)
        {
            NavigationNode requiredNode = nodesList[Random.Range(0, nodesList.Count)];
            return requiredNode;
        }

        return null;
    }

    public NavigationNode GetRandomUnoccupiedNavigationNodeOnFront(int front, Unit unit, bool isStrictRule)
    {
        List<NavigationNode> nodesList = GetUnoccupiedFireNode(front, unit.GetNavi().GetBornFloor());
        if (null == nodesList || nodesList.Count == 0)
        {
            return null;
        }

        List<NavigationNode> freeNodesList = nodesList.FindAll(n => unit.CanUseNode(n, isStrictRule));
        if (null == freeNodesList || freeNodesList.Count == 0)
        {
            return null;
        }

        return freeNodesList[Random.Range(0, freeNodesList.Count)];
    }

    public NavigationNode GetMostRemoteNodeOnFront(int front, Unit unit, bool isStrictRule)
    {
        List<NavigationNode> nodesList = GetUnoccupiedFireNode(front, unit.GetNavi().GetBornFloor());
        if (null == nodesList || nodesList.Count == 0)
        {
            return null;
        }

        List<NavigationNode> freeNodesList = nodesList.FindAll(n => unit.CanUseNode(n, isStrictRule));
        if (null == freeNodesList || freeNodesList.Count == 0)
        {
            return null;
        }

        NavigationNode currentNode = unit.GetNavi().CurrentNode;
        if (null == currentNode)
        {
            return null;
        }

        List<NavigationNode> remoteFreeNodesList = new List<NavigationNode>();
        foreach (NavigationNode n in freeNodesList)
        {
            float dist = (n.transform.position - currentNode.transform.position).sqrMagnitude;
            // The threshold of 30 is a squared distance, about 5.5 units. When no free node is
            // that far away, any free node is returned.
            if (dist > 30f)
            {
                remoteFreeNodesList.Add(n);
            }
        }

        if (remoteFreeNodesList.Count > 0)
        {
            return remoteFreeNodesList[Random.Range(0, remoteFreeNodesList.Count)];
        }

        return freeNodesList[Random.Range(0, freeNodesList.Count)];
    }

    /// <summary>
    /// Tries the strict node rule first and relaxes it only if no node passes.
    /// </summary>
    public NavigationNode GetRegroupNode(Unit unit, int requiredFront)
    {
        NavigationNode requiredNode = GetRandomUnoccupiedNavigationNodeOnFront(requiredFront, unit, true);
        if (null == requiredNode)
        {
            requiredNode = GetRandomUnoccupiedNavigationNodeOnFront(requiredFront, unit, false);
        }

        return requiredNode;
    }

    public NavigationNode GetHeliBossSpawnNode()
    {
        return _heliBossSpawnNode;
    }

    public List<NavigationNode> GetHeliBossMoveNodes()
    {
        return _heliBossMoveNodes;
    }

    public void AddToFront(Unit unit, NavigationNode node)
    {
        // Commando units occupy the node but are not counted on any front and do not trigger a
        // front check.
        if (unit.GetProp().MindType == UnitMindType.Commando)
        {
            node.AddOccupant(unit.GetNavi());
            return;
        }

        GameFront front = _fronts[node.Floor][node.Front];
        front._enemiesCount++;
        // A newly added enemy cancels any pending reset countdown on that front.
        front._timeLeftBeforeReset = 0;
        node.AddOccupant(unit.GetNavi());

        _frontCheckNeeded = true;
        UpdateFrontTypeNumbers();
    }

    public void RemoveFromFront(Unit unit, NavigationNode node)
    {
        // When no node is given, the unit's target node is used.
        if (node == null)
            node = unit.GetNavi().TargetNode;

        if (unit.GetProp().MindType == UnitMindType.Commando)
        {
            node.RemoveOccupant(unit.GetNavi());
            return;
        }

        int front = node.Front;
        int floor = node.Floor;
        _fronts[floor][front]._enemiesCount--;
        node.RemoveOccupant(unit.GetNavi());
        // An emptied front starts its reset countdown from the common config. The count is not
        // clamped, so extra removals can take it below zero.
        if (_fronts[floor][front]._enemiesCount <= 0)
        {
            _fronts[floor][front]._timeLeftBeforeReset = Singleton.CommonConfig.FrontResetTimeSec;
        }

        _frontCheckNeeded = true;
        UpdateFrontTypeNumbers();
    }

    public void ResetFrontAssaultTimer(int floor, int front)
    {
        // Only fronts above 1 that hold no enemies get their countdown restarted.
        if (front > 1 && _fronts[floor][front]._enemiesCount <= 0)
        {
            _fronts[floor][front]._timeLeftBeforeReset = Singleton.CommonConfig.FrontResetTimeSec;
        }
    }

    private void UpdateFrontTypeNumbers()
    {
        // Slot 0 always ends up 0. Slots 1 and 2 take the first two occupied front numbers,
        // scanning floors in order and fronts upward on each. For example, enemies on fronts 2 and
        // 4 of floor 0 give [0, 2, 4]. The same front occupied on two floors can fill both slots
        // with one number.
        int typesSet = 1;

        _frontNumByType[0] = 0;
        _frontNumByType[1] = 0;
        _frontNumByType[2] = 0;

        int floorCount = _fronts.Count;
        for (int i = 0; i < floorCount; i++)
        {
            int frontsCount = _fronts[i].Length;
            for (int j = 1; j < frontsCount; j++)
            {
                if (_fronts[i][j]._enemiesCount > 0)
                {
                    _frontNumByType[typesSet] = j;
                    typesSet++;
                    if (typesSet > 2)
                    {
                        return;
                    }
                }
            }
        }
    }

    private void InitNodes()
    {
        Difficulty.Type diff = Difficulty.Type.Easy;
        if (Singleton.MissionManager.ActiveMission != null)
        {
            diff = Singleton.MissionManager.ActiveMission.DifficultyValue;
        }

        _enemyNodes = World.Gameplay.Zone.EnemyPoints.Nodes;
        // On any objective other than EndLess, nodes allowed to go at this difficulty are removed
        // from the zone's own list. Every category list below is derived after that removal.
        if (Singleton.Objective != null && Singleton.Objective.Type != ObjectiveType.EndLess)
            _enemyNodes.RemoveAll(node => node.CanBeDeletedForDifficulty(diff));

        // Sniper spawns are kept out of this set, so the stealth, assassination and attack lists
        // never contain them.
        List<NavigationNode> spawnNodes = _enemyNodes.FindAll(node => node.Type == NavigationNode.NodeType.Spawn && !node.Sniper);

        _enemyFireNodes = _enemyNodes.FindAll(
            node => node.Type == NavigationNode.NodeType.Fire && !node.Sniper);

        _enemyExitNodes =
            _enemyNodes.FindAll(
                node => node.Type == NavigationNode.NodeType.Exit);

        _enemySpawnNodesSniper =
            _enemyNodes.FindAll(
                node => node.Type == NavigationNode.NodeType.Spawn && node.Sniper);

        _enemySpawnNodesStealth =
            spawnNodes.FindAll(
                node => node.Stealth && !node.AssasinateSpawn);

        _enemySpawnNodesStealthAssasinate =
            spawnNodes.FindAll(
                node => node.Stealth && node.AssasinateSpawn);

        _enemySpawnNodesAttack =
            spawnNodes.FindAll(
                node => !node.Stealth);

        _enemyFireIntro =
            _enemyFireNodes.FindAll(
                node => node.UseAsMissionIntro);

        _heliBossMoveNodes = World.Gameplay.Zone.GetHeliBossNodes();
        if (_heliBossMoveNodes.Count > 0)
        {
            // The boss spawn is the first Spawn-type node among the boss move nodes, and it stays
            // null if there is none.
            _heliBossSpawnNode = _heliBossMoveNodes.Find(node => node.Type == NavigationNode.NodeType.Spawn);
        }
    }

    private void InitFront()
    {
        Front = World.Gameplay.MaxFront;
        List<NavigationNode> allNodes = World.Gameplay.Zone.EnemyPoints.Nodes;

        _fronts = new List<GameFront[]>(World.Gameplay.FloorCount);
        for (int i = 0; i < World.Gameplay.FloorCount; i++)
        {
            // Each array has MaxFront+1 slots, with index 0 left null, so front numbers index the
            // array directly.
            _fronts.Add(new GameFront[Front + 1]);
        }

        for (int i = 0; i < World.Gameplay.FloorCount; i++)
        {
            int frontId = 1;
            int frontCount = _fronts[i].Length;
            while (frontId < frontCount)
            {
                _fronts[i][frontId] = new GameFront();
                // FindAll runs at once, so the loop variable is read at its current value. Each
                // floor's front gets every node with that front number, whatever its floor.
                _fronts[i][frontId]._nodes = allNodes.FindAll(node => node.Front == frontId);
                _fronts[i][frontId]._enemiesCount = 0;
                _fronts[i][frontId]._timeLeftBeforeReset = 0;
                frontId++;
            }
        }

        _frontCheckNeeded = false;
    }

    private void UpdateFronts()
    {
        // Countdowns are frozen while the mission intro plays.
        if (World.MissionIntro.IsActive())
        {
            return;
        }

        int floorsCount = _fronts.Count;

        for (int i = 0; i < floorsCount; i++)
        {
            int frontCount = _fronts[i].Length;
            for (int j = 1; j < frontCount; j++)
            {
                GameFront front = _fronts[i][j];
                if (front._timeLeftBeforeReset > 0)
                {
                    front._timeLeftBeforeReset -= Time.deltaTime;
                    if (front._timeLeftBeforeReset <= 0)
                    {
                        front._timeLeftBeforeReset = 0;

                        // A regroup is requested for the front number only, without the floor it
                        // expired on.
                        World.EnemiesManager.RegroupFrontAssault(j);
                    }
                }
            }
        }
    }

    private void CheckFrontChange()
    {
        int farestFront = Int32.MaxValue;
        int count = _fronts.Count;

        for (int i = 0; i < count; i++)
        {
            bool noMoreEnemies = true;
            int closestFront = 1;
            // Takes each floor's lowest occupied front and keeps the minimum across floors. When
            // no floor has enemies, the value stays Int32.MaxValue and Front becomes that.
            for (int j = 1; j < _fronts[i].Length; j++)
            {
                if (_fronts[i][j]._enemiesCount > 0)
                {
                    noMoreEnemies = false;
                    closestFront = j;
                    break;
                }
            }

            if (!noMoreEnemies && closestFront < farestFront)
            {
                farestFront = closestFront;
            }
        }

        if (farestFront != Front)
        {
            Front = farestFront;
            OnFrontChanged();
        }
    }

    private void OnFrontChanged()
    {
        World.PlayerController.RecalcReachablePoints();
    }

    /// <summary>
    /// Per-floor, per-front state: the nodes with that front number, the enemies counted on it and
    /// the seconds left before a regroup is triggered.
    /// </summary>
    private class GameFront
    {
        public List<NavigationNode> _nodes;
        public int _enemiesCount;
        public float _timeLeftBeforeReset;
    }

    private List<NavigationNode> _enemyNodes;
    private List<NavigationNode> _enemyFireNodes;
    private List<NavigationNode> _enemyExitNodes;
    private List<NavigationNode> _enemySpawnNodesSniper;
    private List<NavigationNode> _enemySpawnNodesStealth;
    private List<NavigationNode> _enemySpawnNodesStealthAssasinate;
    private List<NavigationNode> _enemySpawnNodesAttack;
    private List<NavigationNode> _enemyFireIntro;

    private List<NavigationNode> _heliBossMoveNodes;
    private NavigationNode _heliBossSpawnNode;

    private List<NavigationNode> _enemyProperFireNodes = new List<NavigationNode>();

    private int _currentSpawnID;

    private List<GameFront[]> _fronts = new List<GameFront[]>();

    /// <summary>
    /// Only slots 0 to 2 are ever written.
    /// </summary>
    private int[] _frontNumByType = new int[4];

    private bool _frontCheckNeeded;
}
