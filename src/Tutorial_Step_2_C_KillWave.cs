/*
 * Runs the kill-wave tutorial step. OnStart restores the combat HUD and the active weapon, takes
 * the first two live enemies and starts a small speech state machine. Each OnUpdate moves it from
 * the first unit's speech to the second's, then to a timed pause, then to a queued dialogue, and
 * jumps straight to the pause if peace time ends. A prompt is shown once no other in-game message
 * is active, and the step completes when no enemy is left alive.
 */
using UnityEngine;

public class Tutorial_Step_2_C_KillWave : TutorialStep
{
    private Unit _chinese01 = null;
    private Unit _chinese02 = null;

    private const float PAUSE_DURATION = 2.0f;

    private float _pauseTimeLeft;

    /// <summary>
    /// States only move forward in this order. DIALOG is the last state because OnUpdate has no
    /// case that leaves it.
    /// </summary>
    private enum State
    {
        CHINESE_01_SPEECH,
        CHINESE_02_SPEECH,
        PAUSE,
        DIALOG
    }

    private State _state;
    private bool _messageWasShown;

    public override void OnStart()
    {
        World.PlayerController.UseCustomAnimationForTutorial(false);

        World.HUD.Show();
        World.HUD.Show("SwitchWeaponButton", false);
        World.HUD.Show("ThrowingKnivesButton");
        World.HUD.Show("GrenadeButton");

        World.PlayerController.ActiveWeapon.WeaponHidedForTutorial = false;
        World.PlayerController.ActiveWeapon.Show();
        // Only the active weapon is shown. The inactive one is hidden and marked hidden for the
        // tutorial.
        World.PlayerController.InactiveWeapon.WeaponHidedForTutorial = true;
        World.PlayerController.InactiveWeapon.Hide();

        _messageWasShown = false;
        World.HUD.Show("ZoomButton");

        World.HUD.Show("FireButton");
        World.HUD.Show("SwitchCoverButton");
        World.HUD.SwitchCoverButton(true);
        World.PlayerController.PointTagsController.SetMaxFrontToShow(3);
        World.PlayerController.PointTagsController.SetDisabled(false);

        // This needs at least two live enemies when the step starts. Their order in LiveUnits
        // decides which unit speaks first.
        _chinese01 = World.EnemiesManager.LiveUnits[0];
        _chinese02 = World.EnemiesManager.LiveUnits[1];
        SetState(State.CHINESE_01_SPEECH);
    }

    /// <summary>
    /// Entering a state starts its audio. The later states stop any earlier speech, so lines never
    /// overlap when peace time ends during a speech.
    /// </summary>
    private void SetState(State state)
    {
        _state = state;
        switch (_state)
        {
            case State.CHINESE_01_SPEECH:
                _chinese01.GetSound().Speech("Assets/Story/Sounds/ck2_sm_1_2_pre_sammy_1.wav");
            break;

            case State.CHINESE_02_SPEECH:
                _chinese01.GetSound().Stop();
                _chinese02.GetSound().Speech("Assets/Story/Sounds/ck2_sm_1_2_pre_triad_1.wav");
            break;

            case State.PAUSE:
                _chinese01.GetSound().Stop();
                _chinese02.GetSound().Stop();
                // With PAUSE_DURATION at 2.0 and a deltaTime of about 0.0167 s at 60 fps, the
                // pause lasts roughly 120 frames.
                _pauseTimeLeft = PAUSE_DURATION;
            break;

            case State.DIALOG:
                // These clips are passed as one array in the order they should be played.
                Singleton.GlobalSound.Play(new string[]
                                           {
                                                "Assets/Story/Sounds/ck2_sm_1_2_pre_angela_1.wav",
                                                "Assets/Story/Sounds/ck2_sm_1_2_pre_griffin_2.wav",
                                                "Assets/Story/Sounds/ck2_sm_1_2_pre_angela_2.wav",
                                                "Assets/Story/Sounds/ck2_sm_1_2_pre_griffin_3.wav",
                                                "Assets/Story/Sounds/ck2_sm_1_2_pre_angela_3.wav",
                                                "Assets/Story/Sounds/ck2_sm_1_2_pre_griffin_4.wav"
                                           });
            break;
        }
    }

    public override void OnUpdate()
    {
        // The prompt waits until any active in-game message has cleared, and it is shown only once
        // in this step.
        if (!_messageWasShown && !World.HUD.IsAnyInGameMessageActive())
        {
            Singleton.Tutorial.View.Message = Zenmetor.Localization.Strings.GetString("Kill more gang members to flush out Sammy Wu");
            World.HUD.SetInGameMessageTimeLimited(true);
            _messageWasShown = true;
        }


        // This check runs before the progress switch. If combat starts, the speech is cut short
        // and the first pause tick happens in the same frame.
        switch (_state)
        {
            case State.CHINESE_01_SPEECH:
            case State.CHINESE_02_SPEECH:
            {
                if (!World.PeaceTime)
                {
                    SetState(State.PAUSE);
                }
            }
            break;
        }

        switch (_state)
        {
            case State.CHINESE_01_SPEECH:
            {
                if (!_chinese01.GetSound().Playing)
                {
                    SetState(State.CHINESE_02_SPEECH);
                }
            }
            break;

            case State.CHINESE_02_SPEECH:
            {
                if (!_chinese02.GetSound().Playing)
                {
                    SetState(State.PAUSE);
                }
            }
            break;

            case State.PAUSE:
            {
                // Time.deltaTime follows the time scale, so the pause takes longer while the game
                // runs slowed.
                _pauseTimeLeft -= Time.deltaTime;
                if (_pauseTimeLeft <= 0.0f)
                {
                    SetState(State.DIALOG);
                }
            }
            break;

        }
    }

    public override bool StepComplete()
    {
        // The count is read on each call, so the step also waits for enemies that spawn after
        // OnStart.
        return World.EnemiesManager.LiveUnits.Count <= 0;
    }

    public override void OnFinish()
    {
        TutorialAnalytics.EntireWaveKilled();
        Singleton.Tutorial.View.Message = null;
    }
}
