/*
 * Runs the tutorial missions as a chain of steps, each a TutorialStep subclass. StartTutorial
 * picks either a special tutorial component or part 1 or part 2 from PartToPlay. Each Start_Step_*
 * method creates the next step, gives it the following Start_Step_* method as its finish delegate,
 * and stores it in _step. The controller's Update forwards every frame to _step.Update until a
 * step finishes and hands control on. The chain ends in Finish, which clears _step, restores the
 * hidden weapons and passes the saved part on to TutorialSequence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for one tutorial stage: subclasses supply OnStart, OnUpdate, StepComplete and OnFinish, and
/// this class decides when to finish and which delegate to call next.
/// </summary>
public abstract class TutorialStep
{
	const float WAIT_BEFORE_FINISH = 0.5f;  // время, проводимое на шаге завершения туториала
	
	/// <summary>
	/// Countdown in real-time seconds; while above zero, Update only counts down and no longer
	/// calls OnUpdate or StepComplete.
	/// </summary>
	float _timeBeforeFinish = 0f;
	/// <summary>
	/// Called by Finish with no null check, so SetFinishDelegegate must run before the step can
	/// complete.
	/// </summary>
	Action _onFinishDelegate = null;
	bool _finishImmediatly = false;

	public abstract void OnStart();
	public abstract void OnUpdate();
	public abstract void OnFinish();
	public abstract bool StepComplete();
	
	/// <summary>
	/// Returns this so a call chain like new X().SetFinishDelegegate(next).Start() works.
	/// </summary>
	public TutorialStep SetFinishDelegegate(Action onFinishDelegate) {
		_onFinishDelegate = onFinishDelegate;
		return this;
	}

	protected void WillFinishImmediatly() {
		_finishImmediatly = true;
	}

	/// <summary>
	/// Resets any pending countdown before OnStart, so a restarted step never finishes from an old
	/// timer.
	/// </summary>
	public TutorialStep Start() {
		_timeBeforeFinish = 0;
		OnStart();
		
		// По умолчанию шаг завершается немедленно после выполнения заданий
		WillFinishImmediatly();
		
		return this;
	}
	
	/// <summary>
	/// Per-frame driver, called from TutorialController.Update: polls the step, and once
	/// StepComplete is true either finishes now or arms the WAIT_BEFORE_FINISH countdown; with 0.5
	/// and frames of 0.2 s, Finish runs on the third counted frame.
	/// </summary>
	public void Update() {
		if (_timeBeforeFinish > 0) {
			_timeBeforeFinish -= Singleton.RealTime.Delta;
			if (_timeBeforeFinish <= 0) {
				Finish();
			}
		} else {
			OnUpdate();
			if(StepComplete()) {
				if(_finishImmediatly) {
					Finish();
				} else {
					_timeBeforeFinish = WAIT_BEFORE_FINISH;
				}
			}
		}
	}
	
	/// <summary>
	/// OnFinish runs before the delegate, because the delegate usually replaces the controller's
	/// _step with the next step.
	/// </summary>
	void Finish() {
		OnFinish();
		_onFinishDelegate();
	}
}

/// <summary>
/// Closing step for both parts: hides the tutorial view, fades the HUD in and locks player input
/// until the fader stops.
/// </summary>
public class TutorialEndMonolog : TutorialStep  {
	public TutorialEndMonolog(): base() {}
	
	public override void OnStart() {
		Singleton.Tutorial.View.HideAll();
		World.HUD.Fader.FadeIn();
		World.PlayerInputLocked = true;
	}
	
	public override void OnUpdate() {}
	
	/// <summary>
	/// Completes once the fade begun in OnStart is no longer running.
	/// </summary>
	public override bool StepComplete() {
		return !World.HUD.Fader.InProgress;
	}
		
	public override void OnFinish() {
		World.PlayerInputLocked = false;		
	}
}

public class TutorialController: MonoBehaviour
{
	public const string BOSS_NAME = "Sammy Wu";
	
	const float  TUTORIAL_2_KILLER_WAIT_DURATION = 8f;
	public const int ENEMIES_COUNT_FOR_THROW_KNIFE_KILL = 2;
	
    private class SpecialMissionDesc
    {
        public readonly string missionName;
        public readonly Type tutorialType;

        public SpecialMissionDesc(string missionName, Type tutorialType)
        {
            this.missionName = missionName;
            this.tutorialType = tutorialType;
        }
    }

    /// <summary>
    /// Maps lower-case mission names to the component type that StartTutorial adds for that special
    /// mission.
    /// </summary>
    static List<SpecialMissionDesc> SpecialMissions = new List<SpecialMissionDesc>{
        new SpecialMissionDesc("sight lines", typeof(Tutorial_SightLines)),
    };
	
	TutorialStep _step = null;
	TutorialView _view;
	public TutorialView View { 
		get { 
			return _view; 
		} 
	}
	
	private GameObject _animationObject;
	
	private AudioClip _bossSpawnedSound;
	/// <summary>
	/// 1 or 2 selects a tutorial part in StartTutorial, 3 marks the store part, and 0 means no
	/// tutorial; InProgress is true for any positive value.
	/// </summary>
	int _partToPlay;
	public int PartToPlay {
		get {
			return _partToPlay;
		}
		set {
			_partToPlay = value;
		}
	}
	
	public Type TutorialSpecialType;
	public bool IsSpecialMission {
		get 
		{ 
			return TutorialSpecialType != null; 
		}
	}

    public bool InProgress
    {
        get
        {
            return PartToPlay > 0;
        }
    }

    /// <summary>
    /// Lower-cases the argument and compares it exactly with the stored names, so "Sight Lines"
    /// matches; returns null when nothing matches.
    /// </summary>
    public static Type GetTutorialTypeForMission(string missionName)
    {
        var item = SpecialMissions.Find(m => m.missionName.Equals(missionName.ToLower()));
        return item == null ? null : item.tutorialType;
    }
	
	public void Init() {
		GameObject go = Utils.LoadAndInstantiateFromAssetBundles("Assets/Tutorial/Prefabs/Tutorial.prefab");
		_view = go.GetComponent<TutorialView>();
		_view.Init();
	}
	
	void Update() {
		if (_step != null) {
			_step.Update();
		}
	}

	/// <summary>
	/// A special tutorial type takes priority: it gets its own GameObject and receives "Init"
	/// through SendMessage, and the type is then cleared so the next call plays the normal parts.
	/// Values of PartToPlay other than 1 and 2 start nothing.
	/// </summary>
	public void StartTutorial() {
		if(TutorialSpecialType != null) {
			GameObject specialTutorial = new GameObject(TutorialSpecialType.ToString());
			specialTutorial.AddComponent(TutorialSpecialType);
			specialTutorial.SendMessage("Init");
			TutorialSpecialType = null;
			return;
		}
		
		switch(PartToPlay) {
		case 1:
			Part1_Start();
			break;
		case 2:
			Part2_Start();
			break;
		};		
	}
	
	public static void SetWeaponForTutorialPart1() {
		Weapon weaponToSet = Singleton.WeaponManager.GetWeaponById(16);
		Weapon storedWeapon = Singleton.WeaponManager.GetWeaponById(17);
		World.PlayerController.SetActiveWeapon(weaponToSet);
		World.PlayerController.SetStoredWeapon(storedWeapon);
	}

	/// <summary>
	/// Starts part 1 with the HUD hidden and peace time off, then begins the step chain.
	/// </summary>
	public void Part1_Start() {
		TutorialAnalytics.FirstMissionStart();
		World.HUD.SetInGameMessageTimeLimited(false);

		World.HUD.Show(false);

		// Принудительная дезактивация пиковых декораций
		World.PeaceTime = false;

		// Only at rank 0, adds stars equal to GetStarsForNextRank minus GetNormalizedStarsCount
		// minus one; for example 10 and 3 add 6.
		if (Singleton.FrequentKillerClub.GetCurrentRank() == 0) {
			Singleton.FrequentKillerClub.AddStars(
				Singleton.FrequentKillerClub.GetStarsForNextRank() 
					- Singleton.FrequentKillerClub.GetNormalizedStarsCount()-1);
		}

		Start_Step_1_0();
	}
	
	/// <summary>
	/// Sets up part 2: shows only a few HUD elements, gives medkits, at least
	/// ENEMIES_COUNT_FOR_THROW_KNIFE_KILL knives and a full knucklers melee weapon, then equips two
	/// weapons and hides them.
	/// </summary>
	public void Part2_Start() {
		TutorialAnalytics.SecondMIssionStarts();
		World.HUD.SetInGameMessageTimeLimited(false);
		
		World.HUD.Show(false);
		
		World.HUD.Show("FullScreenButton", true);
		World.HUD.Show("HealthArmorPanel", true);
		World.HUD.Show("BloodEffect", true);
		World.HUD.Show("PauseButton", true);
		
		World.PlayerController.PointTagsController.SetDisabled(true);

		Singleton.Player.SetMedkitCountForTutorial();
		World.HUD.UpdateMedkitsLabel();

		// Raises the knife count only when it is too low; a larger stock is kept.
		if (Singleton.Player.ThrowingKnivesAmount < TutorialController.ENEMIES_COUNT_FOR_THROW_KNIFE_KILL) {
			Singleton.Player.ThrowingKnivesAmount = TutorialController.ENEMIES_COUNT_FOR_THROW_KNIFE_KILL;
		}
		World.HUD.UpdateKnivesLabel();
		
		Singleton.Player.SetMeleeKillWeaponId("knucklers");
		Singleton.Player.SetMeleeWeaponsCount("knucklers", Singleton.WeaponManager.GetMeleeWeaponById("knucklers").MaxUsesCount);
		
		Weapon weaponToSet = Singleton.WeaponManager.GetWeaponById(0);
		Weapon storedWeapon = Singleton.WeaponManager.GetWeaponById(7);
		
		weaponToSet.SetScope(1);
		storedWeapon.SetScope(8);

		World.PlayerController.SetActiveWeapon(weaponToSet);
		World.PlayerController.SetStoredWeapon(storedWeapon);
		World.PlayerController.ActiveWeapon.Hide();
		// Both weapons stay hidden and flagged until Finish shows them again and clears the flags.
		World.PlayerController.ActiveWeapon.WeaponHidedForTutorial = true;
		World.PlayerController.InactiveWeapon.Hide();
		World.PlayerController.InactiveWeapon.WeaponHidedForTutorial = true;
		
		SpecialMeleeKill = true;
		_animationObject = Utils.LoadAndInstantiateFromAssetBundles("Assets/Weapons/Animations/Empty/empty.fbx");
		World.PlayerController.SetCustomAnimationForTutorial(_animationObject);
		World.PlayerController.UseCustomAnimationForTutorial(true);
		
		// Loaded here and passed to the Tutorial_Step_2_D_KillAllEnemies step when that step is
		// created.
		_bossSpawnedSound = Zenmetor.AssetBundles.AssetBundles.Load("Assets/Story/Sounds/ck2_gameplay_bosses_2_chn.wav") as AudioClip;
		
		Start_Step_2_0();
	}
	
	public bool ShouldShowBulletCamOnNextKill;
	public bool SpecialMeleeKill;
	
	/// <summary>
	/// Clears _step first so Update stops driving steps; ProcessToNextPart then saves PartToPlay
	/// and either ends the tutorial or reloads the sequence scene.
	/// </summary>
	public void Finish() {
		_step = null;
		Singleton.GlobalSound.Reset();
		TutorialSequence.ProcessToNextPart();
		
		World.PlayerController.ActiveWeapon.Show();
		World.PlayerController.ActiveWeapon.WeaponHidedForTutorial = false;
		World.PlayerController.InactiveWeapon.Show();
		World.PlayerController.InactiveWeapon.WeaponHidedForTutorial = false;
		World.HUD.SetInGameMessageTimeLimited(true);
	}
	
	/// <summary>
	/// Part 1 chain: kill enemies, boss, cut scene, end monologue, then analytics and Finish.
	/// </summary>
	void Start_Step_1_0() {
		_step = new Tutorial_Step_1_1_KillFiveEnemies().SetFinishDelegegate(
			Start_Step_1_7
		).Start();
	}
	void Start_Step_1_7() {
		_step = new Tutorial_Step_1_7_Boss().SetFinishDelegegate(
			Start_Step_1_8
		).Start();
	}

    void Start_Step_1_8()
    {
		_step = new Tutorial_Step_1_A_CutScene().SetFinishDelegegate(
			Start_Step_1_A
		).Start();
    }

	void Start_Step_1_A() {
		_step = new TutorialEndMonolog().SetFinishDelegegate(Start_Step_1_Finish).Start();
	}
	void Start_Step_1_Finish() {
		TutorialAnalytics.FirstMissionEnds();
		Finish();
	}

	/// <summary>
	/// Part 2 chain, each step started only from the previous step's finish delegate: medkit, wait,
	/// knife, two knife throws, wait, cover switch, melee kill, waves, all enemies, escape point,
	/// end monologue, Finish.
	/// </summary>
	void Start_Step_2_0() {
		_step = new Tutorial_Step_2_3_UseMedkit().SetFinishDelegegate(
			Start_Step_2_4
		).Start();
	}
	void Start_Step_2_4() {
		_step = new Tutorial_Step_2_4_WaitForEnemy().SetFinishDelegegate(
			Start_Step_2_5
		).Start();
	}
	void Start_Step_2_5() {
		_step = new Tutorial_Step_2_5_UseKnife().SetFinishDelegegate(
			Start_Step_2_6
		).Start();
	}
	void Start_Step_2_6() {
		_step = new Tutorial_Step_2_6_ThrowKnife().SetFinishDelegegate(
			Start_Step_2_6_2
		).Start();
	}
	void Start_Step_2_6_2() {
		_step = new Tutorial_Step_2_6_2_ThrowKnife().SetFinishDelegegate(
			Start_Step_2_7
		).Start();
	}
	void Start_Step_2_7() {
		_step = new Tutorial_Step_2_7_WaitForEnemy().SetFinishDelegegate(
			Start_Step_2_8
		).Start();
	}
	void Start_Step_2_8() {
		_step = new Tutorial_Step_2_8_SwitchCover().SetFinishDelegegate(
			Start_Step_2_9
		).Start();
	}
	void Start_Step_2_9() {
		_step = new Tutorial_Step_2_9_MeleeKillPrepare().SetFinishDelegegate(
			Start_Step_2_A
		).Start();
	}
	void Start_Step_2_A() {
		_step = new Tutorial_Step_2_A_MeleeKill().SetFinishDelegegate(
			Start_Step_2_B
		).Start();
	}
	void Start_Step_2_B() {
		_step = new Tutorial_Step_2_C_KillWave().SetFinishDelegegate(
			Start_Step_2_D
		).Start();
	}
	void Start_Step_2_D() {
		_step = new Tutorial_Step_2_D_KillAllEnemies(_bossSpawnedSound)
			.SetFinishDelegegate(Start_Step_2_H).Start();
	}
	void Start_Step_2_H() {
		_step = new Tutorial_Step_2_H_GoToEscapePoint().SetFinishDelegegate(
			Start_Step_2_J
		).Start();
	}
	void Start_Step_2_J() {
		_step = new TutorialEndMonolog().SetFinishDelegegate(Start_Step_2_Finish).Start();
	}
	void Start_Step_2_Finish() {
		TutorialAnalytics.SecondMissionEnds();
		Finish();
	}
}
