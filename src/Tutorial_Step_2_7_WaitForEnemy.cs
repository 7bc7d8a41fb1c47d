/*
 * Clears the message and spawns an enemy from the "unit_for_melee_kill" sequence. It completes
 * once the unit named "melee_kill_target" has a TutorialGuardExecutor.
 */
using UnityEngine;

public class Tutorial_Step_2_7_WaitForEnemy : TutorialStep {
	Unit _enemy;

    public override void OnStart() {
		Singleton.Tutorial.View.Message = null;
        World.EnemiesManager.SpawnScriptableEnemy(Singleton.SS.SequenceByName("unit_for_melee_kill"));
    }

    public override void OnUpdate() {
        // Polls each frame until the spawned unit can be found by its screen name.
        if (_enemy == null) {
            _enemy = World.EnemiesManager.GetUnitByScreenName("melee_kill_target");
        }
    }

    public override bool StepComplete() {
		return _enemy != null && _enemy.GetMind().HasExecutorOfType<NAI.TutorialGuardExecutor>();
    }

    public override void OnFinish() {
    }
}
