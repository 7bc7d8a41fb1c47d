/*
 * Prompts for a silent kill with arrow 1 on the knives button, hides the arrow on re-entering
 * knife mode, and completes after one enemy dies.
 */
using UnityEngine;

public class Tutorial_Step_2_6_2_ThrowKnife : TutorialStep {
	int _enemiesCountAtStart;
	bool _wasNoKnifeMode;

    public override void OnStart() {
		Singleton.Tutorial.View.Message = Zenmetor.Localization.Strings.GetString("Kill silently to avoid alerting enemies");
		_enemiesCountAtStart = World.EnemiesManager.LiveUnits.Count;
		Singleton.Tutorial.View.PointArrowTo(1, "ThrowingKnivesButton", SpriteRoot.ANCHOR_METHOD.UPPER_CENTER);
    }

    public override void OnUpdate() {
		// The arrow hides only after knife mode has been left at least once and then entered
		// again; nothing here shows it again.
		if (!World.PlayerController.IsInKnifeMode) {
			_wasNoKnifeMode = true;
		}
		if (_wasNoKnifeMode && World.PlayerController.IsInKnifeMode) {
			Singleton.Tutorial.View.HideArrow(1);
		}
    }

    public override bool StepComplete() {
		// Reduces to start - 1, so one kill completes the step; for example, 4 at start finishes
		// at 3.
		return World.EnemiesManager.LiveUnits.Count <= _enemiesCountAtStart-2+1;
    }

    public override void OnFinish() {
		TutorialAnalytics.EnemyKilledWithThrowingKnide();
		World.HUD.Show("ThrowingKnivesButton", false);
    }
}
