/*
 * Shows the silent-takedown prompt and completes once the live enemy count drops by one.
 */
using UnityEngine;

public class Tutorial_Step_2_6_ThrowKnife : TutorialStep {
	int _enemiesCountAtStart;

    public override void OnStart() {
		Singleton.Tutorial.View.Message = Zenmetor.Localization.Strings.GetString("Tap enemy for silent takedown");
		_enemiesCountAtStart = World.EnemiesManager.LiveUnits.Count;
    }

    public override void OnUpdate() {
    }

    public override bool StepComplete() {
		// Equals start - 1: with 3 enemies at start, the step finishes when 2 remain.
		return World.EnemiesManager.LiveUnits.Count <= _enemiesCountAtStart-2+1;
    }

    public override void OnFinish() {
    }
}
