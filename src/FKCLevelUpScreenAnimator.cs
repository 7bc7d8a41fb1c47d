/*
 * Plays the level-up window's intro as a chain of timed stages. Awake caches the child transforms
 * and builds a table that gives each Stage a duration and a per-frame action. Start moves every
 * element to a hidden or off-screen pose, and with GUI effects off it jumps straight to the end of
 * SPAWN_TEXT. Each frame, Update advances the shared 0..1 progress _stageTime and calls the
 * current stage's action, which reads that progress and eases positions through MoveByX and
 * MoveByY. The sequence pauses while the assigned parent popup is not on top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// FKClub Level Up Screen Animation.
/// </summary>
public class FKCLevelUpScreenAnimator : MonoBehaviour
{
    /// <summary>
    /// FKClub Level Up Screen Animation Stage.
    /// </summary>
    private enum Stage
    {
        /// <summary>
        /// Order matters: Update and FastPlay move through the stages by incrementing this enum and
        /// compare with &lt;= and &gt;=, so any new stage must sit in playing order before
        /// CLOSE_WINDOW.
        /// </summary>
        INITIAL,
        SUNSHINE,
        GEAR_TOP_PANEL_MOVE_UP,
        GEAR_TOP_PANEL_ICONS_MOVE_LEFT_AND_RIGHT,
        WINDOW_OFFSET_MOVE_DOWN,
        SPAWN_TEXT,
        WAITING_BUTTON_OK,
        MOVE_OUT_DIALOG,
        CLOSE_WINDOW,
    }

    /// <summary>
    /// FKClub Level Up Screen Stage Info.
    /// </summary>
    private struct StageInfo
    {
        /// <summary>
        /// Length of the stage in seconds; Update divides the capped frame time by it to advance
        /// the 0..1 stage progress.
        /// </summary>
        public float    Duration;
        /// <summary>
        /// Called every frame of its stage while _stageTime holds the progress; when null, the
        /// stage only waits out its duration.
        /// </summary>
        public Action   Action;

        /// <summary>
        /// Initializes a new instance of the <see cref="FKCLevelUpScreenAnimator.StageInfo"/> struct.
        /// </summary>
        /// <param name="duration">Duration.</param>
        /// <param name="action">Action.</param>
        public StageInfo (float duration, Action action = null)
        {
            Duration = duration;
            Action = action;
        }
    }

    #region Private Variables
    private Transform                 _gearTopPanel;
    private Transform                 _gearTopRankText;
    private Transform                 _sunshine1;
    private Transform                 _sunshine2;
    private Transform                 _text1;
    private Transform                 _text2;
    private Transform                 _text3;
    private Transform                 _rewardsPlate;
    private Transform                 _contentOffset;
    private Transform                 _button;
    private FKCLevelUpWindow          _window;
    private Transform                 _glow;
    private Transform                 _frame;

    /// <summary>
    /// Update and FastPlay index this table without checking, so every stage from INITIAL through
    /// MOVE_OUT_DIALOG must have an entry or a KeyNotFoundException follows.
    /// </summary>
    private Dictionary <Stage, StageInfo> _stages;
    private Stage _currentStage                 = Stage.INITIAL;
    private float _deltaTime;
    /// <summary>
    /// Progress through the current stage, from 0 to 1; Update holds it at exactly 1 for one frame
    /// before moving to the next stage.
    /// </summary>
    private float _stageTime              = 0.0f;
    /// <summary>
    /// When set, Update freezes the whole sequence while this popup is not on top; when null, the
    /// sequence never pauses.
    /// </summary>
    private PopupWindow _parentPopUp;

    #endregion

    #region Properties

    public PopupWindow ParentPopUpWindow
    {
        get
        {
            return _parentPopUp;
        }

        set
        {
            _parentPopUp = value;
        }
    }

    #endregion

    #region Private methods

    private void Awake ()
    {
        // _window's own Awake creates RankIconRight, so the rank icons are only read later, in
        // Start and in the stage actions.
        _window = GetComponent <FKCLevelUpWindow>();
        _gearTopPanel       = transform.FindChild("GearTopPanel");
        // Looked up under the gear panel, so GearTopPanel must be found first.
        _gearTopRankText    = _gearTopPanel.FindChild("NewRankText");
        _sunshine1          = transform.FindChild("Sunshine1");
        _sunshine2          = transform.FindChild("Sunshine2");
        _text1              = transform.FindChild("TitleText1");
        _text2              = transform.FindChild("TitleText2");
        _text3              = transform.FindChild("TitleText3");
        _rewardsPlate       = transform.FindChild("RewardsBG");
        _contentOffset      = transform.FindChild("Content");
        _button             = transform.FindChild("OkButton");
        _glow               = transform.FindChild("Glow");
        _frame              = transform.FindChild("Frame");

        _stages = new Dictionary <Stage, StageInfo>();
        // INITIAL's very short duration makes its progress reach 1 on the first frame (0.016 /
        // 0.0001 is far above 1), so the real animation begins on the next frame.
        _stages.Add(Stage.INITIAL,                                      new StageInfo(0.0001f));
        _stages.Add(Stage.SUNSHINE,                                     new StageInfo(0.5f,  AnimateStage1));
        _stages.Add(Stage.GEAR_TOP_PANEL_MOVE_UP,                       new StageInfo(0.5f,  AnimateStage2));
        _stages.Add(Stage.GEAR_TOP_PANEL_ICONS_MOVE_LEFT_AND_RIGHT,     new StageInfo(0.5f,  AnimateStage3));
        _stages.Add(Stage.WINDOW_OFFSET_MOVE_DOWN,                      new StageInfo(0.5f,  AnimateStage4));
        _stages.Add(Stage.SPAWN_TEXT,                                   new StageInfo(0.3f,  AnimateStage4_2));
        _stages.Add(Stage.WAITING_BUTTON_OK,                            new StageInfo(0.1f,  AnimateStage5));
        _stages.Add(Stage.MOVE_OUT_DIALOG,                              new StageInfo(0.5f,  AnimateStage10));
        _stages.Add(Stage.CLOSE_WINDOW,                                 new StageInfo(0.1f,  AnimateStage11));
    }

    private void Start()
    {
          // Puts every element into its starting pose before any stage action runs.
          PrepareToAnimate();

        if (!Singleton.Quality.GUIEffects)
        {
            // Without GUI effects the intro is applied instantly up to and including SPAWN_TEXT;
            // Update then carries on from WAITING_BUTTON_OK.
            FastPlay (Stage.INITIAL, Stage.SPAWN_TEXT);
        }
    }

    /// <summary>
    /// Prepares to animate.
    /// </summary>
    private void PrepareToAnimate()
    {
        // The gear panel starts at y 0; AnimateStage2 lifts it to 77.8125.
        _gearTopPanel.localPosition = new Vector3(0, 0, _gearTopPanel.localPosition.z);

        // Both rank icons start stacked at the centre; AnimateStage3 spreads them to -93.75 and
        // 93.75.
        _window.RankIconLeft.localPosition = new Vector3(0, 0, -5);
        _window.RankIconRight.localPosition = new Vector3(0, 0, -5);

        _gearTopPanel.gameObject.SetActiveRecursively(false);

        // The texts start with alpha 0 and fade in later, in AnimateStage3 and AnimateStage4_2.
        _gearTopRankText.GetComponent <SpriteText>().Color = new Color(    1, 0.96862745f, 0.6f,
                                                                        0.0f);
        _text1.GetComponent <SpriteText>().Color = new Color(    0.78431374f, 0.78431374f, 0.78431374f,
            0.0f);
        _text2.GetComponent <SpriteText>().Color = new Color(    0.78431374f, 0.78431374f, 0.78431374f,
            0.0f);
        _text3.GetComponent <SpriteText>().Color = new Color(    0.78431374f, 0.78431374f, 0.78431374f,
            0.0f);

        _sunshine1.localPosition = new Vector3(0, 0, -30);
        _sunshine2.localPosition = new Vector3(0, 0, -25);
        _sunshine1.Rotate(0, 0.0f, 0.0f);
        _sunshine2.Rotate(0, 0, 50);
        // The sunshine sprites stay off until AnimateStage1 switches them on.
        _sunshine1.gameObject.active = false;
        _sunshine2.gameObject.active = false;

        // Content pieces are parked at (500, 500) and keep their z until AnimateStage4 places
        // them.
        _rewardsPlate.localPosition  = GetOutPosition(_rewardsPlate.localPosition.z);
        _contentOffset.localPosition = GetOutPosition(_contentOffset.localPosition.z);
        _button.localPosition        = GetOutPosition(_button.localPosition.z);
        _frame.localPosition         = GetOutPosition(_rewardsPlate.localPosition.z);

        _glow.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Fasts the play.
    /// </summary>
    /// <param name="playFrom">Play from.</param>
    /// <param name="playTo">Play to.</param>
    private void FastPlay(Stage playFrom, Stage playTo)
    {
        // Each action runs once with _stageTime forced to 1, so it applies its final pose, and
        // playTo is included. Example: FastPlay(INITIAL, SPAWN_TEXT) runs the actions of SUNSHINE
        // through SPAWN_TEXT, then leaves _currentStage at WAITING_BUTTON_OK with _stageTime 0.
        _currentStage = playFrom;

        while (_currentStage <= playTo)
        {
            Action action = _stages[_currentStage].Action;

            if (null != action)
            {
                _stageTime = 1;
                action();
            }

            _currentStage++;
            _stageTime = 0.0f;
        }
    }

    /// <summary>
    /// Gets the out position.
    /// </summary>
    /// <returns>The out position.</returns>
    /// <param name="z">The z coordinate.</param>
    private Vector3 GetOutPosition(float z)
    {
        return new Vector3(500,500, z);
    }

    /// <summary>
    /// Updates this instance.
    /// </summary>
    private void Update()
    {
        // While the parent popup is covered nothing advances, so the animation resumes where it
        // stopped.
        if  ((null != _parentPopUp) && (!_parentPopUp.AmIOnTop))
        {
            return;
        }
        _deltaTime = Time.deltaTime;
        // Capping the step at 0.03 s keeps one slow frame from skipping most of a stage; a 0.1 s
        // frame counts as 0.03.
        if (_deltaTime > 0.03f) _deltaTime = 0.03f;

        // Once CLOSE_WINDOW is reached the sequence stops, and Update does not run that stage's
        // action.
        if (_currentStage >= Stage.CLOSE_WINDOW)
        {
            return;
        }

        float duration  = _stages[_currentStage].Duration;
        // With duration 0.5 and a 0.03 s frame, progress grows by 0.06 per frame, so the stage
        // lasts about 17 frames.
        float time      = _stageTime + _deltaTime / duration;

        // The first time progress crosses 1 it is clamped to exactly 1, so the action draws its
        // final pose. On the following frame the stage advances and progress restarts at 0, and
        // the new stage's action runs at progress 0.
        if ((_stageTime < 1) && (time >= 1))
        {
            time = 1;
        }
        else if (_stageTime == 1)
        {
            _currentStage++;
            time = 0;
        }

        _stageTime = time;

        // Checked again because the increment above can land on CLOSE_WINDOW.
        if (_currentStage >= Stage.CLOSE_WINDOW)
        {
            return;
        }

        if (_currentStage != Stage.INITIAL)
        {
            Action action = _stages[_currentStage].Action;
            if (null != action)
            {
                action();
            }
        }
    }

    /// <summary>
    /// Returns nonlinear var.
    /// </summary>
    /// <returns>The nonlinear.</returns>
    /// <param name="variable">Variable.</param>
    private float GetNonlinear (float variable)
    {
        // Ease-out curve 1 - (1 - t)^4: 0 maps to 0, 1 maps to 1 and 0.5 maps to 0.9375, so motion
        // is fast at first and slows toward the end.
        variable = 1 - variable;
        variable *= variable;
        variable *= variable;
        return (1 - variable);
    }

    /// <summary>
    /// Moves Transform from X to X coordinate.
    /// </summary>
    /// <param name="mtransform">MTransformTransform.</param>
    /// <param name="fromx">From x.</param>
    /// <param name="tox">To x.</param>
    /// <param name="timestep">Timestep.</param>
    private void MoveByX(Transform mtransform, float fromx, float tox, float timestep)
    {
        // Only x changes; y and z keep their current values. Example: from 0 to -93.75 at progress
        // 0.5 gives eased 0.9375 and x -87.890625.
        Vector3 pos = mtransform.localPosition;
        timestep    = GetNonlinear(timestep);
        pos.x       = fromx + (tox - fromx) * timestep;
        mtransform.localPosition = pos;
    }

    /// <summary>
    /// Moves Transform from y to y coordinate.
    /// </summary>
    /// <param name="mtransform">M transform.</param>
    /// <param name="fromy">From y.</param>
    /// <param name="toy">To y.</param>
    /// <param name="timestep">Timestep.</param>
    private void MoveByY(Transform mtransform, float fromy, float toy, float timestep)
    {
        Vector3 pos = mtransform.localPosition;
        timestep    = GetNonlinear(timestep);
        pos.y       = fromy + (toy - fromy) * timestep;
        mtransform.localPosition = pos;
    }

    /// <summary>
    /// Animations the stage 1.
    /// </summary>
    private void AnimateStage1()
    {
        _gearTopPanel.gameObject.SetActiveRecursively(true);
        // Scale shrinks from (250, 200) at progress 0 to (180, 130) at progress 1.
        _sunshine1.localScale = new Vector3(250 - _stageTime * 70, 200 - _stageTime * 70, 1);
        _sunshine2.localScale = new Vector3(250 - _stageTime * 70, 200 - _stageTime * 70, 1);
        // Rotate is relative, so each frame adds another turn proportional to progress; the two
        // ray sprites spin faster through the stage, in opposite directions.
        _sunshine1.Rotate ( 0,0, _stageTime * 2.2f);
        _sunshine2.Rotate ( 0,0,-_stageTime * 1.5f);

        // Alpha fades from 1 to 0, and once it is at or below 0.005 the sprites are switched off
        // rather than drawn almost invisible.
        float time = 1 - _stageTime;
        if (time > 0.005f)
        {
            if (!_sunshine1.gameObject.active)
            {
                _sunshine1.gameObject.active = true;
                _sunshine2.gameObject.active = true;
            }

            // Red and green rise from 1 to 2 and blue from 0.8 to 1.3, so the rays brighten as
            // they fade.
            Color tempColor = new Color(    1 + _stageTime,
                                            1 + _stageTime,
                                            0.8f + _stageTime * 0.5f,
                                            time);
            _sunshine1.GetComponent<SimpleSprite> ().SetColor(tempColor);
            _sunshine2.GetComponent<SimpleSprite>().SetColor(tempColor);
        }
        else
        {
            if (_sunshine1.gameObject.active)
            {
                _sunshine1.gameObject.active = false;
                _sunshine2.gameObject.active = false;
            }
        }
    }

    /// <summary>
    /// Animations the stage 2.
    /// </summary>
    private void AnimateStage2()
    {
        MoveByY(_gearTopPanel,  0.0f, 77.8125f, _stageTime);
    }

    /// <summary>
    /// Animations the stage 3.
    /// </summary>
    private void AnimateStage3()
    {
        // The icons slide apart while the rank text fades in with the same progress.
        MoveByX(_window.RankIconLeft,   0, -93.75f, _stageTime);
        MoveByX(_window.RankIconRight,  0,  93.75f, _stageTime);

        _gearTopRankText.GetComponent <SpriteText>().Color = new Color(    1,
            0.9686f,
            0.6f,
            _stageTime);
    }

    /// <summary>
    /// Animations the stage 4.
    /// </summary>
    private void AnimateStage4()
    {
        // Positions are reset every frame before MoveByY sets y. This brings x to 0 and z to -1
        // from the (500, 500) parking pose, and only y is then interpolated.
        _contentOffset.localPosition    = new Vector3(0.0f, 167.0f, -1);
        _frame.localPosition            = new Vector3(0.0f, 169.0f, -1);
        _rewardsPlate.localPosition     = new Vector3(0.0f, 214.63383f, -1);
        _button.localPosition           = new Vector3(0.0f, -185.32132f, -1);
        MoveByY(_contentOffset,     167.0f,     -28f, _stageTime);
        MoveByY(_frame,             169.0f,     -26f, _stageTime);
        MoveByY(_rewardsPlate,      214.63383f, 19.63384f, _stageTime);
        MoveByY(_button,            -185.32132f, - 77f, _stageTime);
    }

    /// <summary>
    /// Animations the stage 4 2.
    /// </summary>
    private void AnimateStage4_2()
    {
        // All three title texts fade in together, with alpha equal to the stage progress.
        _text1.GetComponent <SpriteText>().Color =
        new Color(    0.78431374f,
            0.78431374f,
            0.78431374f,
            _stageTime);
        _text2.GetComponent <SpriteText>().Color =
            new Color(    0.78431374f,
            0.78431374f,
            0.78431374f,
            _stageTime);
        _text3.GetComponent <SpriteText>().Color =
            new Color(    0.78431374f,
            0.78431374f,
            0.78431374f,
            _stageTime);
    }

    /// <summary>
    /// Animations the stage 5.
    /// </summary>
    private void AnimateStage5()
    {
    }

    /// <summary>
    /// Animations the stage 10.
    /// </summary>
    private void AnimateStage10()
    {
    }


    /// <summary>
    /// Animations the stage 11.
    /// </summary>
    private void AnimateStage11()
    {
    }
    #endregion
}
