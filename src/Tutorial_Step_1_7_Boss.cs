/*
 * Boss entrance step. It hides the HUD, plays the arrival sound and aims a TutorialBossCamera at
 * the boss's head. When the boss's AttackSpecialExecutor reports shooting, the camera switches to
 * the object named "Rocket". The next world explosion event clears the camera target and completes
 * the step. OnUpdate drives the camera every frame, including after launch.
 */
using UnityEngine;
using NAI;

public class Tutorial_Step_1_7_Boss : TutorialStep {
	bool _rocketExploded;
	Unit _boss;
	bool _rocketFired;
	GameObject _launchedMissile;

	TutorialBossCamera _camera = new TutorialBossCamera();

    public override void OnStart() {
		World.HUD.Show(false);
		// Unsubscribed in OnRocketExplodes, so only the first explosion event after the step
		// starts is handled, whatever its source.
		World.Instance.ExplosionEvent += OnRocketExplodes;

		World.EnemiesManager.RemoveAllDeadUnitsForTutorialStep();
		
		World.HUD.UnitTags.RemoveAll();
		
		AudioClip clip = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Sounds/Gameplay/special_arrives.wav") as AudioClip;
		Singleton.Sound.Play(clip, false);
		
		_boss = World.EnemiesManager.GetUnitByScreenName("Boss");	
		SetTutorialBossCamera(_boss.GetBody().HeadTransform);
    }
	
    public override void OnUpdate() {
		_camera.Update();

		// Once the rocket is launched, only the camera keeps updating.
		if (_rocketFired) {
			return;
		}
		
		AttackSpecialExecutor executor = _boss.GetMind().GetExecutorWithType<AttackSpecialExecutor>();

		if (executor != null) {
			if (executor.IsShooting()) {
				OnRocketLaunch();
			}
		}
    }

    private void OnRocketLaunch() {
		_rocketFired = true;
		// Requires an active object named exactly "Rocket" in the frame the executor first reports
		// shooting.
		_launchedMissile = GameObject.Find("Rocket");
		SetTutorialBossCamera(_launchedMissile.transform);
	Singleton.Tutorial.View.Message = null;
    }
	
	void OnRocketExplodes() {
		_rocketExploded = true;
		World.Instance.ExplosionEvent -= OnRocketExplodes;
		
		SetTutorialBossCamera(null);
	}
	
	public override bool StepComplete () {
        return _rocketExploded;
    }

    public override void OnFinish() {
		
    }
	
	private void SetTutorialBossCamera(Transform target) {
		_camera.SetTarget(target);
	}
}
