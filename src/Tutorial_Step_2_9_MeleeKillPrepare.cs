/*
 * Shows the melee hint and completes after about 3 seconds of accumulated frame time.
 */
using UnityEngine;
using Zenmetor.Localization;

public class Tutorial_Step_2_9_MeleeKillPrepare : TutorialStep {
	const float LOOT_TEXT_DURATION = 3f;
	float _timeLeft;

	public override void OnStart() {
		_timeLeft = LOOT_TEXT_DURATION;
		Singleton.Tutorial.View.Message = Strings.GetString("Use Melee attacks for close-range kills");
	}

	public override void OnUpdate() {
		// Counts down by deltaTime, so the 3 s follows frame time and can go below zero.
		_timeLeft -= Time.deltaTime;
	}

	public override bool StepComplete() {
		return _timeLeft <= 0f;
	}

	public override void OnFinish() {
	}
}
