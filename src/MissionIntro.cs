/*
 * Runs the intro when a mission starts. It locks input, hides the HUD, can fly the camera toward
 * an objective point, shows the location and mission texts, then restores the camera and gives
 * back control. The states advance in enum order through ChooseNextState and HandleState. A
 * camera-fly end, an agent-path callback or the message timer moves to the next state, and a press
 * or tap jumps straight to Finish. The owner must call Update every frame to drive the camera
 * mover and the timer.
 */
using UnityEngine;

// This component launches after barrage;
// class provide a camera transition from barrage camera position to player
// plus gives some messages about mission 
public class MissionIntro
{
    /// <summary>
    /// The values run in the order they are played; ChooseNextState relies on that by adding one to
    /// the value.
    /// </summary>
    private enum State
    {
        None = 0,
        CameraFly,
        LocationName,
        MissionName,
        Finish,
    }

    private BezierMover _cameraMover;
    private Vector3 _introPos = new Vector3(0, 0f, 0f);
    private Transform _cameraTransform;
    private ManualTimer _timer = new ManualTimer();
    private State _state;
    private Vector3 _cameraOriginalPosition;
    private Quaternion _cameraOriginalRotation;
    /// <summary>
    /// Guards against registering OnInput with the UI manager twice.
    /// </summary>
    private bool _wasInputDelegateAdded = false;

    public MissionIntro()
    {
        _timer.OnTimerFinished = OnTimerFinished;
    }

    public void Start()
    {
        World.PlayerInputLocked = true;
        World.PlayerController.PointTagsController.HideAllTags();

        World.HUD.Show(false);

        World.HUD.Show("TapToContinue", true);
        World.HUD.Show("MissionObjectTags", true);

		bool shouldShowIntroTags = Singleton.Objective.NeedToShowIntro();

        // Tutorial part 1 sets up its weapon, and part 2 sets dangerous HP and skips the intro
        // sequence.
        switch (Singleton.Tutorial.PartToPlay)
        {
        case 1:
            TutorialController.SetWeaponForTutorialPart1();
            break;
        case 2:
            Singleton.Player.SetDangerousHP();
            shouldShowIntroTags = false;
            break;
        }

		Singleton.MissionManager.OnMissionStarted();
        World.HUD.Fader.FadeOut();

        _cameraTransform = World.PlayerController.MainCameraTransform;
        _cameraOriginalPosition = _cameraTransform.position;
        _cameraOriginalRotation = _cameraTransform.rotation;

		// Without intro tags the state goes straight to Finish, so HandleState right away restores
		// control.
		if (shouldShowIntroTags)
        {
            _state = State.CameraFly;
            _introPos = Singleton.Objective.GetCameraIntroPosition();
            AddInputDelgate();
        }
        else
        {
            _state = State.Finish;
        }

        Mission mission = Singleton.MissionManager.ActiveMission;
        if (mission.SoundIntro != null)
        {
            Singleton.GlobalSound.Play(mission.SoundIntro);
        }

        // Runs the first state: the camera fly, or finishing at once.
        HandleState();
    }

    public void Update()
    {
        // Nothing is driven before Start or after Finish.
        if (State.None == _state || State.Finish == _state)
        {
            return;
        }

        HandleCamera();
        _timer.Update(Time.deltaTime);
    }

    public bool IsActive()
    {
        return State.None != _state && State.Finish != _state;
    }

    public bool IsFinished()
    {
        return State.Finish == _state;
    }

    // -- CALLBACKS

    public void OnAgentPathCompleted()
    {
        // This callback only matters during the camera fly; it pauses the world and moves on to
        // the text states.
        if (_state != State.CameraFly)
        {
            return;
        }
        World.IsPaused = true;

        ChooseNextState();
        HandleState();
    }

    // -- PRIVATE

    private void AddInputDelgate()
    {
        if (_wasInputDelegateAdded)
        {
            return;
        }

        UIManager manager = World.HUD.Manager;
        // The flag is set even when no UI manager exists, so registration is not tried again.
        if (World.HUD.Manager)
            World.HUD.Manager.AddMouseTouchPtrListener(OnInput);
        _wasInputDelegateAdded = true;
    }

    private void HandleState()
    {
        Mission mission = Singleton.MissionManager.ActiveMission;

        switch (_state)
        {
            case State.CameraFly:
                FlyCameraImpl();
                break;

            case State.LocationName:
                ShowText(Singleton.MissionManager.GetActiveMissionLocationInfo().GetLocalizatedDescription());
                break;

            case State.MissionName:
                EndLessMissionTemplateManager manager = Singleton.MissionManager.EndLessManager;

                if (!mission.IsEndless)
                {
                    ShowText(GetMissionText());
                }
                else if (mission.IsEndlessSpecial)
                {
                    // Show "Special Event" text.
                    ShowText(Zenmetor.Localization.Strings.GetString("EndlessSpecialIntro"));
                }
                else
                {
                    // Normal endless missions show "Stage n" with n one above the stored progress,
                    // or "Endless" at the last stage; e.g. with 4 stages, progress 1 shows Stage 2
                    // and progress 3 shows Endless.
                    int progress = manager.GetProgress(mission.EndlessType);
                    int lastStage = manager.GetStagesNum(mission.EndlessType) - 1;
                    if (progress != lastStage)
                    {
                        ShowText(Zenmetor.Localization.Strings.GetStringFormat("Stage {0}", progress + 1));
                    }
                    else
                    {
                        ShowText(Zenmetor.Localization.Strings.GetString("Endless"));
                    }
                }
                break;

            case State.Finish:
                FinishImpl();
                break;
        }
    }

    private string GetMissionText()
    {
        Mission mission = Singleton.MissionManager.ActiveMission;

        // Show start text if mission has "start" text
        if (mission.TextStart.Length > 0)
        {
            return mission.TextStart;
        }

        return mission.Goal;
    }

    private void HandleCamera()
    {
        if (_state != State.CameraFly)
        {
            return;
        }

        if (null == _cameraTransform)
        {
            return;
        }

        if (_cameraMover != null)
        {
            _cameraMover.Update();
        }
        
        // Rounding errors are ruining all intro sequence, because pixel aiming must occur
        // exactly from target on screen toward specific object.
        if (_state == State.CameraFly && _cameraTransform != null)
        {
            World.PlayerController.MainCameraTransform.position = _cameraTransform.position;
            World.PlayerController.MainCameraTransform.rotation = _cameraTransform.rotation;
            // The main camera is aimed at the intro point each frame so the view stays locked on
            // it during the fly.
            UnityEngine.Camera.main.transform.LookAt(_introPos);
        }
    }

    private void ChooseNextState()
    {
        // Adds one to the state, skips LocationName in endless missions, and stops at Finish; e.g.
        // CameraFly in an endless mission goes to MissionName.
        int curState = (int)_state;
        int endState = (int)State.Finish;
        curState++;
        
        if (Singleton.MissionManager.ActiveMission.IsEndless)
        {
            int messageState = (int)State.LocationName;
            if (curState == messageState)
            {
                curState++;
            }
        }

        if (curState > endState)
        {
            curState = endState;
        }
        
        _state = (State)curState;
    }

    private void FlyCameraImpl()
    {
        // Calculate intro position,
        // we have to do this, because player may enter in mission near the NAV point 
        float dY = _cameraTransform.position.y - World.PlayerControllerTransform.position.y;
        _introPos.y += dY;
        Vector3 curPos = _cameraTransform.position;
        // A point one unit ahead of the current view, used as the mover's end direction.
        Vector3 endDirection = curPos + World.PlayerController.MainCameraTransform.forward;

        World.PlayerController.MainCameraTransform.position = _introPos;

        _cameraMover = new BezierMover(curPos,
                                       Singleton.CommonConfig.CameraIntroFlyTimeSec,
                                       _cameraTransform,
                                       endDirection); 

        // Bends the Bezier path upward by 4 units.
        _cameraMover.SetCurveDirecton(Vector3.up * 4.0f); 
        _cameraMover.OnFinishMoving = OnFinishMoving;
    }

    private void ShowText(string text)
    {
        World.HUD.ShowInGameMessage(text);
        // When the timer ends, OnTimerFinished moves to the next state.
        _timer.Start(Singleton.CommonConfig.InGameMessageTimeSec);
    }

    private void ShowHUDImpl()
    {
        ChooseNextState();
        HandleState();
    }

    private void FinishImpl()
    {
        // Stops any message timer still running so it cannot advance the state after Finish.
        _timer.Reset();
        World.PlayerController.MainCameraTransform.position = _cameraOriginalPosition;
        World.PlayerController.MainCameraTransform.rotation = _cameraOriginalRotation;

        World.HUD.Show("TapToContinueCaption", false);
        World.HUD.Show(true);
        World.PlayerInputLocked = false;
        World.PlayerController.PointTagsController.ShowReacheableTags();
        
        // Tutorial missions start the tutorial only once the intro is over.
        if (Singleton.Tutorial.InProgress || Singleton.Tutorial.IsSpecialMission)
        {
            Singleton.Tutorial.StartTutorial();
        }
    }

	private void OnFinishMoving()
	{
        // Puts the camera back where it was before the fly, then moves on to the text states.
        World.PlayerController.MainCameraTransform.position = _cameraOriginalPosition;
        World.PlayerController.MainCameraTransform.rotation = _cameraOriginalRotation;
        ChooseNextState();
        HandleState();
	}

    private void OnTimerFinished()
    {
        ChooseNextState();
        HandleState();
    }

    // -- Callbacks

    public void OnInput(POINTER_INFO ptr)
    {
        if (State.None == _state || State.Finish == _state)
        {
            return;
        }

        switch (ptr.evt)
        {
        // A press or tap skips the rest: the timer stops, queued messages are dropped and Finish
        // runs.
        case POINTER_INFO.INPUT_EVENT.PRESS:
        case POINTER_INFO.INPUT_EVENT.TAP:
            _timer.Reset();
            _state = State.Finish;
            World.HUD.ClearInGameMessageQueue();
            HandleState();
            break;
        }
    }
}
