/*
 * Runs the melee-kill tutorial step. OnStart shows the melee HUD control and the prompt. OnUpdate
 * finds the target and clears the prompt once a melee kill begins. StepComplete reports done when
 * the target's GameObject is no longer active.
 */
using UnityEngine;

public class Tutorial_Step_2_A_MeleeKill : TutorialStep
{
    private Unit _meleeKillUnit = null;
    private bool _meleeKillStarted;

    public override void OnStart()
    {
        World.HUD.Show("MeleeKill");
        World.HUD.ClearInGameMessageQueue();

        Singleton.Tutorial.View.Message = Zenmetor.Localization.Strings.GetString("Tap the icon when the dot enters the gold zone");
        _meleeKillUnit = null;
        _meleeKillStarted = false;
        World.HUD.DoNotChangeButtonsVisibilityInCutScene = true;
    }

    public override void OnUpdate()
    {
        // The target is looked up by screen name on every frame until it is found, so it can
        // appear after the step has started.
        if (_meleeKillUnit == null)
        {
            _meleeKillUnit = World.EnemiesManager.GetUnitByScreenName("melee_kill_target");
        }

        if (!_meleeKillStarted && World.PlayerController.MeleeKillInProgress)
        {
            _meleeKillStarted = true;
            Singleton.Tutorial.View.Message = null;
        }
    }

    public override bool StepComplete()
    {
        // Until the target has been found, the step cannot complete.
        if (_meleeKillUnit == null)
        {
            return false;
        }

        return !_meleeKillUnit.gameObject.active;
    }

    public override void OnFinish()
    {
        TutorialAnalytics.EnemyKilledWithMeleeWeapon();

        // This restores the flag that OnStart set, so later cut scenes can change button
        // visibility again.
        World.HUD.DoNotChangeButtonsVisibilityInCutScene = false;
    }
}
