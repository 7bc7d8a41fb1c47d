/*
 * Flies a helicopter unit between randomly chosen move nodes and hovers at each one for a few
 * seconds. Meanwhile it keeps the unit facing the player and fires series of shots on a timer.
 * Flight and shooting each run every tick with their own countdowns. OnStart places the unit at
 * the spawn node, if there is one, and delays the first series by the pause length.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NAI
{
    public class HeliExecutor : Executor
    {
        private const float ARRIVE_DISTANCE = 0.5f;
        private const float PAUSE_BETWEEN_SERIES_SEC = 2.0f;
        private const float HOVER_TIME_SEC = 3.0f;

        private readonly NavigationNode _spawnNode;
        private NavigationNode _targetNode;
        private float _hoverTimeLeft;
        private float _shotTimeLeft;
        private int _shotsLeft;
        private bool _isLeftShot;

        public HeliExecutor(UnitMind mind, NavigationNode spawnNode) : base(mind)
        {
            _spawnNode = spawnNode;
        }

        public override void OnStart()
        {
            Unit unit = _mind.GetUnit();
            if (_spawnNode != null)
            {
                unit.transform.position = _spawnNode.transform.position;
            }
            // The first series starts after the pause. Zero shots left makes the next firing begin
            // a fresh series.
            _shotTimeLeft = PAUSE_BETWEEN_SERIES_SEC;
            _shotsLeft = 0;
            ChooseNextNode();
        }

        public override void OnTick(float deltaTimeSec)
        {
            Unit unit = _mind.GetUnit();
            UpdateFlight(unit, deltaTimeSec);
            unit.GetBodyHeli().LookAtPlayer();
            UpdateShooting(unit, deltaTimeSec);
        }

        private void UpdateFlight(Unit unit, float deltaTimeSec)
        {
            if (_targetNode == null)
                return;

            Vector3 pos = unit.transform.position;
            Vector3 target = _targetNode.transform.position;
            Vector3 diff = target - pos;
            float dist = diff.magnitude;
            // Being within half a unit of the target counts as arrived. Hovering counts down from
            // then, and the next node is picked when it runs out.
            if (dist <= ARRIVE_DISTANCE)
            {
                _hoverTimeLeft -= deltaTimeSec;
                if (_hoverTimeLeft <= 0.0f)
                    ChooseNextNode();
                return;
            }

            float step = unit.GetProp().WalkSpeed * deltaTimeSec;
            // Moves at WalkSpeed toward the target and snaps onto it when the step would
            // overshoot; e.g. 0.8 away with a step of 5 × 0.2 = 1.0 lands exactly on the target.
            unit.transform.position = step >= dist ? target : pos + diff / dist * step;
        }

        private void UpdateShooting(Unit unit, float deltaTimeSec)
        {
            _shotTimeLeft -= deltaTimeSec;
            if (_shotTimeLeft > 0.0f)
                return;

            if (_shotsLeft <= 0)
            {
                // A new series has at least one shot, and one random side is picked for the whole
                // series.
                _shotsLeft = Mathf.Max(1, unit.GetProp().ShotsInSeries);
                _isLeftShot = Utils.TossUp();
            }

            unit.MarkAsDidShot();
            unit.Shot(_shotsLeft, _isLeftShot, false);
            _shotsLeft--;

            if (_shotsLeft > 0)
            {
                // Shots within a series are spaced by a random period from the world's helicopter
                // range; after the last shot the fixed pause applies.
                _shotTimeLeft = Random.Range(World.Instance.MinHelicopterGunShotPeriod, World.Instance.MaxHelicopterGunShotPeriod);
            }
            else
            {
                _shotTimeLeft = PAUSE_BETWEEN_SERIES_SEC;
            }
        }

        private void ChooseNextNode()
        {
            _hoverTimeLeft = HOVER_TIME_SEC;

            List<NavigationNode> nodes = World.NavNodeManager.GetHeliBossMoveNodes();
            if (nodes == null || nodes.Count == 0)
                return;

            // The current target and spawn nodes are excluded. If nothing remains, the target
            // stays the same and the helicopter hovers there again.
            List<NavigationNode> candidates = nodes.FindAll(node => node != _targetNode && node.Type != NavigationNode.NodeType.Spawn);
            if (candidates.Count == 0)
                return;

            _targetNode = candidates[Random.Range(0, candidates.Count)];
        }

        public override string GetName()
        {
            return "HeliExecutor";
        }
    }
}
