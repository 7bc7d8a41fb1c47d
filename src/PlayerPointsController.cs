/*
 * Gathers every PlayerPoint in the scene on Init and files them into lists by type and objective,
 * then answers reachability and path queries over the graph that their Link lists form.
 * CalcReachablePoints walks outward from the player's point by recursion. It marks attack points
 * Reachable or Blocked based on enemy fronts, enemy paths and blocking nodes, then may unlock one
 * final objective point on the player's front. GetDijkstraPath runs two searches that share
 * per-point scratch fields (NavigationFlag, Parent, Dist) and one open list, keeps the shorter
 * result and caches it per source and destination. Init must run first, because every query relies
 * on m_playerPoints.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PlayerPointsController : MonoBehaviour
{
    private List<PlayerPoint> m_defuseObjectivePoints = new List<PlayerPoint>();
    private List<PlayerPoint> m_bomberObjectivePoints = new List<PlayerPoint>();
    private List<PlayerPoint> m_coverObjectivePoints = new List<PlayerPoint>();
    private List<PlayerPoint> m_finalObjectivePoints = new List<PlayerPoint>();
    private List<PlayerPoint> m_finalGhostObjectivePoints = new List<PlayerPoint>();
    private List<PlayerPoint> m_spawnPoints = new List<PlayerPoint>();
    private List<PlayerPoint> m_attackPoints = new List<PlayerPoint>();
    private List<PlayerPoint> m_sniperPoints = new List<PlayerPoint>();

    public List<PlayerPoint> GetDefuseObjectivePoints() { return m_defuseObjectivePoints; }
    public List<PlayerPoint> GetBomberObjectivePoints() { return m_bomberObjectivePoints; }
    public List<PlayerPoint> GetCoverObjectivePoints() { return m_coverObjectivePoints; }
    public List<PlayerPoint> GetFinalObjectivePoints() { return m_finalObjectivePoints; }
    public List<PlayerPoint> GetFinalGhostObjectivePoints() { return m_finalGhostObjectivePoints; }
    public List<PlayerPoint> GetSpawnPoints() { return m_spawnPoints; }
    public List<PlayerPoint> GetSniperPoints() { return m_sniperPoints; }
    public List<PlayerPoint> AttackPoints { get { return m_attackPoints; } }
    /// <summary>
    /// Starts at -1 and stays there if Init finds no attack point; otherwise it holds the highest
    /// Front among attack points.
    /// </summary>
    private int m_FarawayFront = -1;
    public int FarawyFront()
    {
        return m_FarawayFront;
    }

    /// <summary>
    /// Builds a new list on each call by a linear scan; the list is empty if no attack point has
    /// that front.
    /// </summary>
    public List<PlayerPoint> GetAttackPointsInFront(int frontId)
    {
        var list = new List<PlayerPoint>();
        foreach(var point in m_attackPoints)
        {
            if (point.Front == frontId)
                list.Add(point);
        }

        return list;
    }

    public bool HasReachablePoints()
    {
        return null != m_attackPoints.Find(p => p.IsReachable);
    }

    public PlayerPoint GetPointWithName(string name)
    {
        // Only points collected by Init are searched, so this returns null before Init; if names
        // repeat, the first match wins.
        PlayerPoint returnPoint = m_playerPoints.Find(p => p.name.Equals(name));
        return returnPoint;
    }

    /// <summary>
    /// Retyping to CrossThrough turns these points into pass-through nodes for the reachability
    /// walk; clearing the list makes GetCoverObjectivePoints return empty afterwards.
    /// </summary>
    public void DisableCoverPoint()
    {
        foreach (PlayerPoint point in m_coverObjectivePoints)
        {
            point.Type = PlayerPoint.EType.CrossThrough;
        }
        m_coverObjectivePoints.Clear();

    }

    public void DisableFinalPoint()
    {
        foreach (PlayerPoint point in m_finalObjectivePoints)
        {
            point.Type = PlayerPoint.EType.CrossThrough;
        }
        m_finalObjectivePoints.Clear();
    }

    public void DisableGhostFinalPoint()
    {
        foreach (PlayerPoint point in m_finalGhostObjectivePoints)
        {
            point.Type = PlayerPoint.EType.CrossThrough;
        }
        m_finalGhostObjectivePoints.Clear();
    }

    public void Init()
    {
        Object[] points = FindObjectsOfType(typeof(PlayerPoint));
        for (int i = 0; i < points.Length; ++i)
        {
            var point = points[i] as PlayerPoint;
            if (null == point)
            {
                continue;
            }

            m_playerPoints.Add(point);
            switch (point.Type)
            {
                case PlayerPoint.EType.Spawn:
                    // A spawn point with no links is filed as a sniper point; a linked one is
                    // filed as a spawn point.
                    if (0 == point.Link.Count)
                    {
                        m_sniperPoints.Add(point);
                    }
                    else
                    {
                        m_spawnPoints.Add(point);
                    }
                    break;
                case PlayerPoint.EType.Attack:
                    // For example, attack points on fronts 0, 2 and 1 leave m_FarawayFront at 2.
                    if (point.Front > m_FarawayFront )
                        m_FarawayFront = point.Front;

                    m_attackPoints.Add(point);
                    break;
            }
            // Only attack points can become objectives. An objective type outside the five cases
            // in ParseObjectivePoint is filed nowhere.
            if (PlayerPoint.EType.Attack == point.Type && point.IsObjective)
            {
                ParseObjectivePoint(point);
            }
        }

        // The open list can never hold more than every point, so this capacity lets searches add
        // to it without growing it.
        m_openList.Capacity = m_playerPoints.Count;
    }

    private void ParseObjectivePoint(PlayerPoint point)
    {
        switch (point.ObjectiveType)
        {
            case PlayerPoint.EObjectiveType.Defuse:
                m_defuseObjectivePoints.Add(point);
                break;
            case PlayerPoint.EObjectiveType.Bomb:
                m_bomberObjectivePoints.Add(point);
                break;
            case PlayerPoint.EObjectiveType.Cover:
                m_coverObjectivePoints.Add(point);
                break;
            case PlayerPoint.EObjectiveType.Final:
                m_finalObjectivePoints.Add(point);
                break;
            case PlayerPoint.EObjectiveType.FinalGhost:
                m_finalGhostObjectivePoints.Add(point);
                break;
        }
    }

    public void CalcReachablePoints(PlayerPoint thisPoint)
    {
        // Clearing the flags lets the walk visit each point once. Attack points start as
        // Unreachable, so any attack point the walk never judges keeps that state.
        ResetPointFlag();
        foreach (PlayerPoint point in m_attackPoints)
        {
            point.ReachableType = PlayerPoint.EReachableType.Unreachable;
        }
        // A null fromPoint marks thisPoint as the root. The Blocked and Reachable assignments
        // below skip the root, and the root's links are followed even if it is an attack point.
        CalcReachablePointsImpl(null, thisPoint);

        // recalc objectives to find a path
        UnlockObjectivePoints();
    }

    private void UnlockObjectivePoints()
    {
        // Only Survival and Ghost objectives unlock a point; other objective types keep the states
        // the walk set.
        switch (Singleton.Objective.Type)
        {
            case ObjectiveType.Survival:
                UnlockObjectivePointsInList(ref m_finalObjectivePoints);
                break;
            case ObjectiveType.Ghost:
                UnlockObjectivePointsInList(ref m_finalGhostObjectivePoints);
                break;
        }        
    }

    /// <summary>
    /// At most one point changes: the first in the list that is on the player's current front and
    /// still Unreachable.
    /// </summary>
    private void UnlockObjectivePointsInList(ref List<PlayerPoint> list)
    {
        int frontId = World.PlayerController.CurrentPlayerPoint.Front;

        foreach (PlayerPoint point in list)
        {
            if (point.Front == frontId && point.ReachableType == PlayerPoint.EReachableType.Unreachable)
            {
                point.ReachableType = PlayerPoint.EReachableType.Reachable;
                break;
            }
        }
}

    /// <summary>
    /// Any negative Dist means "no distance yet". Both the relaxation step and the open-list
    /// choosers test for this with Dist &lt; 0 or Dist &gt;= 0.
    /// </summary>
    private void DijkstraInit()
    {
        foreach (PlayerPoint point in m_playerPoints)
        {
            point.NavigationFlag = PlayerPoint.ENavigationFlag.NotProcessed;
            point.Parent = null;
            point.Dist = -10;
        }
        m_openList.Clear();
    }

    /// <summary>
    /// Follows Parent links from dst back to src, whose Parent stays null from DijkstraInit, then
    /// reverses them so src comes first and dst last.
    /// </summary>
    private List<PlayerPoint> ConstructPath(PlayerPoint dst)
    {
        List<PlayerPoint> path = new List<PlayerPoint>();
        for (PlayerPoint cp = dst; null != cp; cp = cp.Parent)
        {
            path.Add(cp);
        }
        path.Reverse();
        return path;
    }

    private List<PlayerPoint> m_openList = new List<PlayerPoint>();
    // point from open list with minimal dist
    private PlayerPoint GetNewWorkCell()
    {
        PlayerPoint cp = null;
        // An empty open list yields null, which ends the search loop in GetDijkstraPathImpl.
        if (m_openList.Count > 0)
        {
            cp = m_openList[0];
            float minVal = cp.Dist;
            int minInd = 0;
            for (int i = 1; i < m_openList.Count; ++i)
            {
                if (m_openList[i].Dist >= 0 && m_openList[i].Dist < minVal)
                {
                    cp = m_openList[i];
                    minVal = cp.Dist;
                    minInd = i;
                }
            }
            m_openList.RemoveAt(minInd);
        }
        return cp;
    }

    /// <summary>
    /// Picks the open point closest in a straight line to dst, rather than the one with the
    /// smallest accumulated Dist, so the search is greedy toward the destination.
    /// </summary>
    private PlayerPoint GetNewWorkCell(PlayerPoint dst)
    {
        PlayerPoint cp = null;
        if (m_openList.Count > 0)
        {
            cp = m_openList[0];
            float minValFromTop = Vector3.Distance(dst.transform.position, cp.transform.position);
            
            int minInd = 0;
            for (int i = 1; i < m_openList.Count; ++i)
            {
                float dist = Vector3.Distance(dst.transform.position, m_openList[i].transform.position);
                
                if (m_openList[i].Dist >= 0 && dist < minValFromTop)
                {
                    minValFromTop = dist;
                    cp = m_openList[i];
                    minInd = i;
                }
            }
            m_openList.RemoveAt(minInd);
        }
        return cp;
    }

    /// <summary>
    /// Paths are keyed by the ordered pair (src, dst), and the parameterless PointsPair serves only
    /// as the comparer. Null results for unconnected pairs are cached too, and every caller of the
    /// same pair gets the same list object.
    /// </summary>
    private Dictionary<PointsPair, List<PlayerPoint>> _cachedPathes = new Dictionary<PointsPair, List<PlayerPoint>>(new PointsPair());
    // dijkstra
    public List<PlayerPoint> GetDijkstraPath(PlayerPoint src, PlayerPoint dst)
    {
        // These cases return null before touching the cache, so they are never stored.
        if (null == src || null == dst || src == dst)
        {
            return null;
        }

        var p = new PointsPair(src, dst);
        if (_cachedPathes.ContainsKey(p))
            return _cachedPathes[p];

        var path = GetDijkstraPathImpl(src, dst);
        _cachedPathes[p] = path;
        return path;

    }

    // isNear takes the open point nearest to dst instead of the one with minimal dist
    private List<PlayerPoint> GetDijkstraPathImpl(PlayerPoint src, PlayerPoint dst, bool isNear)
    {
        if (null == src || null == dst || src == dst)
        {
            return null;
        }
        List<PlayerPoint> path = null;
        DijkstraInit();
        // src is the only point with a non-negative Dist at the start, so distances build up from
        // it.
        src.Dist = 0;
        // The loop relies on Unity's implicit bool on cp and ends when the chooser returns null.
        // If dst is never seen, path is still null when the loop ends.
        for (PlayerPoint cp = src; cp; cp = isNear ? GetNewWorkCell(dst) : GetNewWorkCell())
        {
            foreach (PlayerPoint pp in cp.Link)
            {
                // ignore unset points
                if (null == pp)
                {
                    continue;
                }
                //  ignore processed and closed points
                if (pp.NavigationFlag == PlayerPoint.ENavigationFlag.Processed)
                {
                    continue;
                }
                // finish
                if (pp == dst)
                {
                    // dst is accepted the first time it appears as a neighbour, with the current
                    // point as its parent, and its Dist is never compared.
                    pp.Parent = cp;
                    return ConstructPath(dst);
                }
                // put in open list 
                if (pp.NavigationFlag != PlayerPoint.ENavigationFlag.InOpenList)
                {
                    m_openList.Add(pp);
                    pp.NavigationFlag = PlayerPoint.ENavigationFlag.InOpenList;
                }
                // Relaxation step. If cp has Dist 5 and the neighbour is 3 units away, val is 8.
                // The neighbour takes 8 and cp as its parent only if its Dist is unset (negative)
                // or larger than 8.
                float dist = Vector3.Distance(cp.transform.position, pp.transform.position);
                float val = dist;
                if (cp.Dist >= 0)
                {
                    val += cp.Dist;
                }
                if (val < pp.Dist || pp.Dist < 0)
                {
                    pp.Dist = val;
                    pp.Parent = cp;
                }
            }
            // Closing cp after its links are handled makes later points skip it as a neighbour.
            cp.NavigationFlag = PlayerPoint.ENavigationFlag.Processed;
        }
        return path;
    }

    /// <summary>
    /// Sums the distances between consecutive points; the first step compares path[0] with itself
    /// and adds 0. For example, points at x = 0, 3 and 7 give 0 + 3 + 4 = 7. A null or empty path
    /// gives 0.
    /// </summary>
    private float GetPathLength(List<PlayerPoint> path)
    {
        if (path == null || path.Count == 0)
            return 0;

        float sum = 0;
        PlayerPoint back = path[0];
        foreach (var point in path)
        {
            float dist = Vector3.Distance(back.transform.position, point.transform.position);
            back = point;
            sum += dist;
        }
        return sum;
    }

    private List<PlayerPoint> GetDijkstraPathImpl(PlayerPoint src, PlayerPoint dst)
    {
        // Both searches share the per-point fields and the open list, but each starts with
        // DijkstraInit, so the second search does not see the first one's state.
        var path1 = GetDijkstraPathImpl(src, dst, false);
        var path2 = GetDijkstraPathImpl(src, dst, true);

        float lenPath1 = GetPathLength(path1);
        float lenPath2 = GetPathLength(path2);
        // path2 is chosen only when it is strictly shorter; a tie returns path1.
        return lenPath1 > lenPath2 ? path2 : path1;
    }


     private float CalcForwardRange(Vector3 targetPos)
        {
            Vector3 currPlayerPos = World.PlayerControllerTransform.position;

            var playerPos2d = new Vector2(currPlayerPos.x, currPlayerPos.z);
            var targetPos2d = new Vector2(targetPos.x, targetPos.z);
            Vector3 currPlayerForward = World.PlayerController.GlobalForward;
            var playerForward2d = new Vector2(currPlayerForward.x, currPlayerForward.z);

            // Signed distance of the target ahead of the player along the player's forward
            // direction, measured in the XZ plane. For a player at the origin facing +Z, a target
            // at (3, 0, 4) gives 4; a negative value means the target is behind.
            float range = Vector2.Dot(targetPos2d - playerPos2d, playerForward2d) / playerForward2d.magnitude;

            return range;
        }

    /// <summary>
    /// Depth-first walk from thisPoint over Link. The Processed flag means each point is judged at
    /// most once per CalcReachablePoints, even when it is reachable along several links.
    /// </summary>
    private void CalcReachablePointsImpl(PlayerPoint fromPoint, PlayerPoint thisPoint)
    {
        if (null == thisPoint)
        {
            return;
        }
        if (thisPoint.NavigationFlag == PlayerPoint.ENavigationFlag.Processed)
        {
            return;
        }
        thisPoint.NavigationFlag = PlayerPoint.ENavigationFlag.Processed;

        // A pass-through point with fewer than two links leads nowhere, so the walk stops there.
        if (thisPoint.Type == PlayerPoint.EType.CrossThrough && thisPoint.Link.Count < 2)
        {
            return;
        }
        // This alerted state holds outside peace time, or when an alerted enemy is on the front
        // line.
        bool hasPostAssaultedStateUnit = !World.PeaceTime || World.EnemiesManager.HasAlertedUnitOnFrontLine();
        bool hasUnitOnFrontLine = thisPoint.Front == World.NavNodeManager.Front && World.EnemiesManager.HasFireUnitOnFrontLine();
        bool isForward = (thisPoint.Front > World.NavNodeManager.Front);
        if (hasPostAssaultedStateUnit)
        {
            // In the alerted state, a point on the current nav front with a firing enemy, or any
            // point beyond that front, is Blocked (unless it is the root), and the walk does not
            // continue through it.
            if (hasUnitOnFrontLine || isForward)
            {

                if (null != fromPoint)
                {
                    thisPoint.ReachableType = PlayerPoint.EReachableType.Blocked;
                }

                return;
            }
        }

        bool isAttackPoint = PlayerPoint.EType.Attack == thisPoint.Type;
        // An attack point on a front behind the player's current point keeps its Unreachable
        // state, and the walk stops there.
        if (isAttackPoint && World.PlayerController.CurrentPlayerPoint.Front > thisPoint.Front)
        {
            return;
        }

        // In the alerted state, every non-root attack point that passes the checks above is
        // Reachable, and the walk ends on it.
        if (hasPostAssaultedStateUnit && isAttackPoint && fromPoint != null)
        {
            thisPoint.ReachableType = PlayerPoint.EReachableType.Reachable;
            return;
        }

        bool inTutorial = Singleton.Tutorial.InProgress;
        if (isAttackPoint && fromPoint != null && !hasPostAssaultedStateUnit)
        {
            // In peace time, each active enemy with navigation blocks the point when the point is
            // on or beyond that enemy's current-node front or the front of its first path node. A
            // running tutorial lifts these front checks.
            foreach (var unit in World.EnemiesManager.Units)
            {
                if (unit.IsNeutralized())
                    continue;

                if (unit.GetNavi() == null)
                    continue;

                if (thisPoint.Front >= unit.GetNavi().CurrentNode.Front && !inTutorial)
                {
                    thisPoint.ReachableType = PlayerPoint.EReachableType.Blocked;
                    return;
                }

                List<NavigationNode> path = unit.GetNavi().MovingPath;

                if (path == null || path.Count < 1) 
                    continue;

                if ( thisPoint.Front >= path[0].Front && !inTutorial)
                {
                    thisPoint.ReachableType = PlayerPoint.EReachableType.Blocked;
                    return;
                }

                // Each consecutive pair of path nodes forms a segment in the XZ plane. If the move
                // from fromPoint to thisPoint crosses that segment, the point is Blocked; so is a
                // point on or beyond the front of the next path node.
                for (int i = 0; i < path.Count - 1  ; i++)
                {
                    int next = i+1;
                    var p1Tr = path[i];
                    var p2Tr = path[next];
                    var p1 = p1Tr.transform.position;
                    var p2 = p2Tr.transform.position;
                    var pointFrom2d = fromPoint.PosToVector2();
                    
                    var pointTo2d = thisPoint.PosToVector2();

                    var edge1 = new Segment2(pointFrom2d, pointTo2d);
                    var edge2 = new Segment2(new Vector2(p1.x, p1.z), new Vector2(p2.x, p2.z));
                    if (Segment2.DoesSegments2Intersects(edge1, edge2))
                    {
                        thisPoint.ReachableType = PlayerPoint.EReachableType.Blocked;
                        return; 
                    }

                    if (thisPoint.Front >= path[next].Front && !inTutorial)
                    {
                        thisPoint.ReachableType = PlayerPoint.EReachableType.Blocked;
                        return;
                    }
                }
            }

            if (isAttackPoint)
            {
                // Null blocking nodes are skipped. An occupied blocking node ends the check as
                // Reachable, and running out of nodes also marks the point Reachable.
                foreach (var blNode in thisPoint.BlockingNodes)
                {
                    if (null == blNode)
                    {
                        continue;
                    }

                    if (!World.PeaceTime)
                    {
                        foreach (Unit unit in World.EnemiesManager.Units)
                        {
                            if (!unit.IsNeutralized() && !unit.IsDuringNeutralization)
                            {
                                if (blNode == unit.GetNavi().TargetNode)
                                {
                                    thisPoint.ReachableType = PlayerPoint.EReachableType.Blocked;
                                    return;
                                }
                            }
                        }
                    }

                    if (blNode.IsOccupied())
                    {
                        thisPoint.ReachableType = PlayerPoint.EReachableType.Reachable;
                        return;
                    }
                }
                thisPoint.ReachableType = PlayerPoint.EReachableType.Reachable;
                return;
            }
        }

        // Only the root and non-attack points reach this loop. The walk therefore passes through
        // non-attack points and ends at the first attack point on each branch.
        foreach (PlayerPoint point in thisPoint.Link)
        {
            CalcReachablePointsImpl(thisPoint, point);
        }
    }

    private void ResetPointFlag()
    {
        foreach (PlayerPoint point in m_playerPoints)
        {
            // Unity's implicit bool makes this skip entries whose objects have been destroyed.
            if (false == point)
            {
                continue;
            }
            point.NavigationFlag = PlayerPoint.ENavigationFlag.NotProcessed;
        }
    }

    /// <summary>
    /// Key for the path cache, and also its own equality comparer. Pairs are ordered, so (a, b) and
    /// (b, a) are separate keys. Equals compares the two stored points; the null check uses
    /// reference equality because no == operator is defined.
    /// </summary>
    public class PointsPair : IEqualityComparer<PlayerPointsController.PointsPair>
    {
        PlayerPoint _src;
        PlayerPoint _dst;

        public PointsPair() { }


        public PointsPair(PlayerPoint src, PlayerPoint dst)
        {
            _src = src;
            _dst = dst;
        }

        public bool Equals(PointsPair p1, PointsPair p2)
        {
            if (object.ReferenceEquals(p1, p2))
            {
                return true;
            }
            if (p1 == null || p2 == null)
            {
                return false;
            }
            return p1._src == p2._src && p1._dst == p2._dst;
        }

        public int GetHashCode(PointsPair p)
        {
            // XOR gives (a, b) and (b, a) the same hash, but Equals still tells them apart.
            return p._src.GetHashCode() ^ p._dst.GetHashCode();
        }
    }

    /// <summary>
    /// Holds every PlayerPoint collected by Init. It is used for name lookup, flag resets and
    /// search setup, and it sizes the open list.
    /// </summary>
    private List<PlayerPoint> m_playerPoints = new List<PlayerPoint>();

}
