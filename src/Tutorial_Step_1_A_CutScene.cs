/*
 * Plays the explosion sound, starts the player's hitting cut scene, plays the active mission's
 * first outro sound if it has one, drops player HP to 0.05 and shows the blood effect. Completes
 * when the cut-scene callback reports TutorialHitting.
 */
using UnityEngine;

public class Tutorial_Step_1_A_CutScene : TutorialStep {
	bool _isFinished;

    public override void OnStart() {
		AudioClip boom = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Story/Sounds/tutorial_01_explosion.wav") as AudioClip;
		Singleton.Sound.Play(boom);

		World.PlayerController.PlayTutorialHittingCutScene(OnCutSceneCompleted);
		string[] sounds = Singleton.MissionManager.ActiveMission.SoundOutro;
		if (sounds.Length > 0) {
			Singleton.GlobalSound.Play(sounds[0]);
		}
		Singleton.Player.HP = 0.05f;
		World.HUD.Show("BloodEffect", true);
    }

    public override void OnUpdate() {
    }

    public override bool StepComplete() {
		return _isFinished;
    }

    public override void OnFinish() {
    }

    /// <summary>
    /// Other cut-scene types do not finish the step.
    /// </summary>
    private void OnCutSceneCompleted(PlayerModel.CutSceneType type) {
		switch (type) {
			case PlayerModel.CutSceneType.TutorialHitting:
				_isFinished = true;
				break;
		}
    }
}
