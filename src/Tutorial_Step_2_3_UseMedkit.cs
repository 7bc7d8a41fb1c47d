/*
 * Shows the medkit prompt and button, points arrow 1 at the button a few updates later, and
 * completes when the medkit count falls below its value at start.
 */
using UnityEngine;
using Zenmetor.Localization;

public class Tutorial_Step_2_3_UseMedkit : TutorialStep {
    /// <summary>
    /// The arrow is placed on the third OnUpdate after start (3 → 2 → 1 → 0), not during OnStart.
    /// </summary>
    private const int FRAMES_BEFORE_ARROW_INIT = 3;
	int _initialMedkitCount;
    private int _framesBeforeSetArrow;

    public override void OnStart() {
		Singleton.Tutorial.View.Message = Strings.GetString("Tap the Med Kit to recover full health");
        _framesBeforeSetArrow = FRAMES_BEFORE_ARROW_INIT;
		World.HUD.Show("MedkitButton", true);
		_initialMedkitCount = Singleton.Player.MedkitsAmount;
    }

    public override void OnUpdate() {
        if (_framesBeforeSetArrow > 0) {
            if (--_framesBeforeSetArrow <= 0) {
                Singleton.Tutorial.View.PointArrowTo(1, "MedkitButton", SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT);
            }
        }
    }

    public override bool StepComplete() {
		// Any decrease counts; for example, 2 at start completes at 1.
		return Singleton.Player.MedkitsAmount < _initialMedkitCount;
    }

    public override void OnFinish() {
		TutorialAnalytics.MedkitBoughtAndUsed();
        Singleton.Tutorial.View.Message = null;
    }
}
