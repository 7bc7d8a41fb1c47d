/*
 * Runs the endless mode: waves of enemies with a live score, time bonuses and bonus targets, won
 * once the enemies manager reports all units dead. After a random number of spawns within a
 * configured range, the next unit is marked as a bonus target, and killing it grants a
 * killing-spree bonus. Enemies of the last wave are made bosses instead. Kills may add time,
 * capped at the mission's full time. Two stored flags make the bonus target popup and the
 * guaranteed orbital strike happen only the first time.
 */
using System;
using UnityEngine;
using Zenmetor;

public sealed class ObjectiveEndLess : Objective
{
	const string FIRST_BONUS_TARGET_SAVE = "Endless.FirstBonusTarget";
	const string FIRST_ORBITAL_STRIKE_SAVE = "Endless.FirstOrbitalStrike";
	/// <summary>
	/// Defaults only; the constructor replaces both from the common config, using the special
	/// values for special endless missions.
	/// </summary>
	int MARKED_ENEMY_NUMBER_MIN = 10;
	int MARKED_ENEMY_NUMBER_MAX = 20;

	int _enemiesToSpawnMarked;
	int _enemiesSpawned;
	Unit _markedEnemy = null;

	public ObjectiveEndLess(ObjectiveParameters parameters) : base(parameters)
	{
		_startMessage = Zenmetor.Localization.Strings.GetString("Endless mode! Kill all enemies - Use all of your weapons!");

		bool isSpecial = Singleton.MissionManager.ActiveMission.IsEndlessSpecial;
		MARKED_ENEMY_NUMBER_MIN = isSpecial ? Singleton.CommonConfig.SpecialBonusTargetIndexMin : Singleton.CommonConfig.BonusTargetIndexMin;
		MARKED_ENEMY_NUMBER_MAX = isSpecial ? Singleton.CommonConfig.SpecialBonusTargetIndexMax : Singleton.CommonConfig.BonusTargetIndexMax;

		// Must follow the bounds assignment above, because the first threshold is drawn from them.
		ResetEnemiesCount();
	}

	public override bool CanShowRevive()
	{
		// Revive is offered only while mission time remains above zero.
		if (Singleton.Objective.MissionTime <= 0f)
			return false;

		return true;
	}

	public override void DisableFinalPoint()
	{
		World.PlayerController.PointTagsController.SetMaxFrontToShow(3);
		base.DisableFinalPoint();
	}

	public override void UpdateImpl()
	{
		int ammo = Singleton.Player.GetScore(Singleton.MissionManager.ActiveMission.EndlessType);
		int unitsKilled = World.UnitScore.GetTotalScore();
		// The displayed score is the stored player score for this endless type plus the total
		// score of units killed.
		World.HUD.Score.SetScore(ammo + unitsKilled);

		if (World.EnemiesManager.AreAllUnitsDead())
		{
			SetObjectiveResultWithDelay(ObjectiveResult.WIN);
		}
	}

	public override void OnFirstWorkingUpdate()
	{
		World.HUD.Score.Show(true);
		base.OnFirstWorkingUpdate();
	}

	void ResetEnemiesCount()
	{
		_enemiesSpawned = 0;
		// The integer Random.Range excludes its upper bound, so the +1 makes it inclusive; bounds
		// of 10 and 20 yield 10 to 20.
		_enemiesToSpawnMarked = UnityEngine.Random.Range(MARKED_ENEMY_NUMBER_MIN, MARKED_ENEMY_NUMBER_MAX + 1);
	}

	public override void OnEnemySpawned(Unit enemy)
	{
		if (World.EnemiesManager.IsLastWave())
			MarkEnemyAsBoss(enemy);
		else
			TryToMarkEnemy(enemy);

		// Any spawned unit with the BonusTarget mind type becomes the tracked marked enemy.
		if (enemy.GetProp().MindType == UnitMindType.BonusTarget)
			OnMarkedUnitSpawned(enemy);
	}

	public void OnMarkedUnitSpawned(Unit enemy)
	{
		_markedEnemy = enemy;

		_markedEnemy.OnTagged();
		World.PlayerController.Sound.PlayEndlessBonusTargetSpawned();
		KillingSpreeAnalytics.LogBonusTargetAppearance();

		// Special endless missions skip the first-time popup.
		if (IsEndlessSpecial()) return;

        bool isFirstBonusTarget = StorageHelper.ReadBool(FIRST_BONUS_TARGET_SAVE, true);
        if(isFirstBonusTarget)
        {
            // The world stays paused until the popup closes; the flag is written first so the
            // popup appears only once.
            World.IsPaused = true;

            StorageManagerCached.WriteCached(FIRST_BONUS_TARGET_SAVE, false);

            GameObject popupContent = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Endless/BonusTargetsPopup.prefab");
            PopupWindow popup = PopupsManager.CreateOKPopupWindow(Zenmetor.Localization.Strings.GetString("Bonus Targets"), popupContent, null, true);
            popup.RemoveCurrency();
			popup.AddOnCloseDelegate(() => {World.IsPaused = false;});
        }
	}

	void TryToMarkEnemy(Unit enemy)
	{
		// The counter keeps growing while marking is blocked. With a threshold of 12, if a marked
		// enemy is alive at spawn 12, marking happens on the first later spawn after it is gone
		// and no killing-spree bonus is active.
		_enemiesSpawned++;
		if (_enemiesSpawned < _enemiesToSpawnMarked)
			return;
		if (_markedEnemy != null)
			return;
		if (World.KillingSpreeManager.CurrentBonus != KillingSpreeBonusesManager.Type.NONE)
			return;

		World.EnemiesManager.MarkNextUnitAsBonus();
		ResetEnemiesCount();
	}

	void MarkEnemyAsBoss(Unit enemy)
	{
		// Each last-wave enemy gets a random target name from the active location and is tagged as
		// a target.
		enemy.GetRole().ScreenName = Singleton.MissionManager.GetActiveMissionLocationInfo().GetRandomTarget().FullName;
		enemy.MarkAsTarget();
		enemy.OnTagged();
		World.HUD.ShowInGameMessage(Zenmetor.Localization.Strings.GetString("Boss Fight!"));
	}

	public override void OnUnitEscaped(Unit enemy)
	{
		// Only the marked enemy escaping matters; clearing it lets the next threshold mark a new
		// one.
		if (enemy != _markedEnemy)
			return;

		World.PlayerController.Sound.PlayEndlessBonusTargetEscaped();
		_markedEnemy = null;
	}

	public override bool CanTimerBeAlerted()
	{
		return false;
	}

	public override bool IsMissionTimeAvailable()
	{
		return true;
	}

	public override bool IsTimeToStartBulletCamera(Unit deadEnemy)
	{
		return World.EnemiesManager.IsLastUnit() && !(deadEnemy.GetProp().Visual.Type == VisualCharacter.VCType.HELI);
	}

	public override string GetWinString()
	{
		string factionName = Zenmetor.Localization.Strings.GetString(Singleton.MissionManager.GetLocationInfo(ActiveMissionForResult.LocationNameId).FactionName);
		return Zenmetor.Localization.Strings.GetString("You killed all of the [FACTION NAME] enemies!").Replace("[FACTION NAME]", factionName);
	}

	public override void OnUnitKilled(Unit unit)
	{
		// A chance of 0.25 adds time on roughly a quarter of kills; special missions use their own
		// add-time amount.
		if (UnityEngine.Random.Range(0.0f, 0.999f) < unit.GetProp().EndlessAddTimeChance)
		{
			if (IsEndlessSpecial())
				AddTime(unit.GetProp().EndlessSpecialAddTime);
			else
				AddTime(unit.GetProp().EndlessAddTime);
		}

		if (Singleton.MissionManager.EndLessManager.IsLastStage(Singleton.MissionManager.ActiveMission.EndlessType))
		{
			SocialHelper_KillingSpree.KillEnemyInLastStage();
		}

		if (_markedEnemy != unit)
			return;

		OnMarkedUnitKilled(unit);
	}

	public void OnMarkedUnitKilled(Unit unit)
	{
		bool isFirstOrbitalStrike = StorageHelper.ReadBool(FIRST_ORBITAL_STRIKE_SAVE, true);
		KillingSpreeBonusesManager.Type type = KillingSpreeBonusesManager.Type.NONE;
		// The guaranteed orbital strike is used only once, outside peace time, and never in
		// special endless; otherwise a random bonus is applied.
		if (isFirstOrbitalStrike && !World.PeaceTime && !IsEndlessSpecial())
		{
			type = World.KillingSpreeManager.ApplyOrbitalStrike(unit);
			StorageManagerCached.WriteCached(FIRST_ORBITAL_STRIKE_SAVE, false);
		}
		else
		{
			type = World.KillingSpreeManager.ApplyRandomBonus(unit);
		}
		KillingSpreeAnalytics.LogBonusTargetKilled(type);
		SocialHelper_KillingSpree.KillBonusTarget();
		_markedEnemy = null;
	}

	void AddTime(float time)
	{
		// The time is capped at the full time, but the effect shows the requested amount: with 58
		// of 60 seconds and +5, the time becomes 60 and "+5" is drawn.
		MissionTime += time;
		if (MissionTime > _missionFullTime)
			MissionTime = _missionFullTime;

		World.HUD.MissionTime.DrawAddTimeEffect("+" + Mathf.RoundToInt(time).ToString());
	}

	protected override void GiveReviveBonus()
	{
		// Reviving gives extra time instead of another bonus.
		if (IsEndlessSpecial())
			AddTime(DynamicConfig.SpecialReviveAddTimeSec);
		else
			AddTime(DynamicConfig.ReviveAddTimeSec);
	}

	bool IsEndlessSpecial()
	{
		return Singleton.MissionManager.ActiveMission.IsEndlessSpecial;
	}
}
