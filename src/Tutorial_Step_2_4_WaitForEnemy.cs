/*
 * Clears the tutorial message and completes immediately, because StepComplete always returns true.
 */
using UnityEngine;

public class Tutorial_Step_2_4_WaitForEnemy : TutorialStep {
    public override void OnStart() {
		Singleton.Tutorial.View.Message = null;
    }

    public override void OnUpdate() {
    }

    public override bool StepComplete() {
		return true;
    }

    public override void OnFinish() {
    }
}
