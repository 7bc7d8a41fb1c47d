/*
 * Shows the throwing-knives button with arrow 1 and a prompt, and hides the cover, zoom, fire and
 * switch-weapon buttons. Completes once the player controller reports knife mode; OnFinish hides
 * both arrows.
 */
using UnityEngine;

public class Tutorial_Step_2_5_UseKnife : TutorialStep {
    public override void OnStart() {
		Singleton.Tutorial.View.Message = Zenmetor.Localization.Strings.GetString("Tap throwing knives button");
		World.HUD.Show("ThrowingKnivesButton", true);
		Singleton.Tutorial.View.PointArrowTo(1, "ThrowingKnivesButton", SpriteRoot.ANCHOR_METHOD.UPPER_CENTER);
		World.HUD.Show("SwitchCoverButton", false);
		World.HUD.Show("ZoomButton", false);
		World.HUD.Show("FireButton", false);
		World.HUD.Show("SwitchWeaponButton", false);
    }

    public override void OnUpdate() {
    }

    public override bool StepComplete() {
		return World.PlayerController.IsInKnifeMode;
    }

    public override void OnFinish() {
		Singleton.Tutorial.View.HideArrows();
    }
}
