/*
 * Shows the move prompt and enables point tags, then disables them as soon as the player starts
 * moving. Completes when the player's current point is no longer a Spawn point.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;

public class Tutorial_Step_2_8_SwitchCover : TutorialStep {
	private bool playerMove = false;

	public override void OnStart() {
		Singleton.Tutorial.View.Message = Strings.GetString("Tap arrows to move");
		World.PlayerController.PointTagsController.SetDisabled(false);
	}
		
	public override void OnUpdate() {
		// Runs once, on the first frame the controller reports movement.
		if (!playerMove && World.PlayerController.Moving) {
			playerMove = true;
			World.PlayerController.PointTagsController.SetDisabled(true);
		}
	}

	public override bool StepComplete() {
		return World.PlayerController.CurrentPlayerPoint.Type != PlayerPoint.EType.Spawn;
	}

	public override void OnFinish() {
		World.PlayerController.PointTagsController.SetDisabled(true);
	}
}
