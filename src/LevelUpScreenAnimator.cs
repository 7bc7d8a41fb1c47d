/*
 * Plays the level-up popup as a timed sequence of stages: a sunshine flash, the top gear panel
 * rising and spreading apart, then the window and its buttons sliding in. It then waits for a
 * button press, swaps the window content out and back in, waits again, and closes. Update advances
 * one shared stage pointer and a 0-to-1 progress value, and calls the current stage's action every
 * frame. Waiting stages hold progress at 0 until the button callback sets a flag. When GUI effects
 * are off, FastPlay runs whole ranges of stages at their end state in one call.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.Localization;

public class LevelUpScreenAnimator : MonoBehaviour
{
	/// <summary>
	/// Child objects are looked up by fixed hierarchy paths, so renaming or moving them in the
	/// prefab breaks this method.
	/// </summary>
	void Awake()
	{
		_windowOffset = gameObject.transform.FindChild("WindowOffset").gameObject;
		_gearTopPanel = gameObject.transform.FindChild("Common/GearTopPanel").gameObject;
		_gearTopLevelup = gameObject.transform.FindChild("Common/GearTopPanel/1. LevelUp").gameObject;
		_gearTopIcon = gameObject.transform.FindChild("Common/GearTopPanel/2. IconParent").gameObject;
		_gearToplevel = gameObject.transform.FindChild("Common/GearTopPanel/3. LevelParent").gameObject;
		_buttonFacebookWindowOffset = gameObject.transform.FindChild("Common/FacebookShareButtonOffset").gameObject;
		_buttonWindow = gameObject.transform.FindChild("Common/Button").gameObject;
		_sunshine1 = gameObject.transform.FindChild("Sunshine1").gameObject;
		_sunshine2 = gameObject.transform.FindChild("Sunshine2").gameObject;

		UIButton btn = Utils.FindComponent<UIButton>(transform, "Button");
		GUIUtils.HookButton(btn, OnButtonPressed);

		// Update and FastPlay index this table with the current stage, so every Stage member needs
		// an entry. Durations are in seconds, and the tiny values make a stage finish on its first
		// frame.
		_stages = new Dictionary<Stage, StageInfo>()
		{
			{ Stage.INITIAL, new StageInfo(0.0001f, null) },
			{ Stage.SUNSHINE, new StageInfo(0.5f, AnimateStage1) },
			{ Stage.GEAR_TOP_PANEL_MOVE_UP, new StageInfo(0.5f, AnimateStage2) },
			{ Stage.GEAR_TOP_PANEL_ICONS_MOVE_LEFT_AND_RIGHT, new StageInfo(0.5f, AnimateStage3) },
			{ Stage.WINDOW_OFFSET_MOVE_DOWN, new StageInfo(0.5f, AnimateStage4) },
			{ Stage.WAITING_BUTTON_NEXT, new StageInfo(0.1f, AnimateStage5) },
			{ Stage.MOVE_OUT_REWARDS, new StageInfo(0.5f, AnimateStage6) },
			{ Stage.CHANGE_REWARDS_TO_UNLOCK, new StageInfo(0.0001f, AnimateStage7) },
			{ Stage.MOVE_IN_UNLOCKS, new StageInfo(0.5f, AnimateStage8) },
			{ Stage.WAITING_BUTTON_CHECK_OUT, new StageInfo(0.1f, AnimateStage9) },
			{ Stage.MOVE_OUT_DIALOG, new StageInfo(0.5f, AnimateStage10) },
			{ Stage.CLOSE_WINDOW, new StageInfo(0.1f, AnimateStage11) }
		};
	}

	void Start()
	{
		PrepareToAnimate();

		// Read by AnimateStage4, which runs after Start, to choose between one centred button and
		// two side-by-side buttons.
		_facebookButtonNeeded = !Singleton.Tutorial.InProgress && FacebookManager.IsAvailable();

		if (!Singleton.Quality.GUIEffects)
		{
			// Runs every entry stage at its end state, so _currentStage is left at
			// WAITING_BUTTON_NEXT with progress 0 and play continues from there.
			FastPlay(Stage.INITIAL, Stage.WINDOW_OFFSET_MOVE_DOWN);
		}
	}

	private Vector3 GetOutPosition(float z)
	{
		Vector3 result;
		result.x = 500.0f;
		result.y = 500.0f;
		result.z = z;
		return result;
	}

	/// <summary>
	/// Parks the window and both buttons at x=500, y=500, keeping each one's depth, and hides the
	/// sunshine sprites until stage 1 turns them on.
	/// </summary>
	private void PrepareToAnimate()
	{
		_windowOffset.transform.localPosition = GetOutPosition(_windowOffset.transform.localPosition.z);
		_buttonFacebookWindowOffset.transform.localPosition = GetOutPosition(_buttonFacebookWindowOffset.transform.localPosition.z);
		_buttonWindow.transform.localPosition = GetOutPosition(_buttonWindow.transform.localPosition.z);
		_gearTopPanel.transform.localPosition = new Vector3(0.0f, 0.0f, _gearTopPanel.transform.localPosition.z);

		_gearTopIcon.transform.localPosition = new Vector3(0.0f, 0.0f, -5.0f);
		_gearToplevel.transform.localPosition = new Vector3(0.0f, 0.0f, -5.0f);

		_sunshine1.transform.localPosition = new Vector3(0.0f, 0.0f, -30.0f);
		_sunshine2.transform.localPosition = new Vector3(0.0f, 0.0f, -25.0f);

		_sunshine1.transform.Rotate(0.0f, 0.0f, 0.0f);
		_sunshine2.transform.Rotate(0.0f, 0.0f, 50.0f);

		_sunshine1.active = false;
		_sunshine2.active = false;

		SpriteText txt = _gearTopLevelup.GetComponent<SpriteText>();
		// Alpha 0 hides the level-up caption so AnimateStage3 can fade it in.
		txt.Color = new Color(1.0f, 0.9686f, 0.6f, 0.0f);
	}

	/// <summary>
	/// Both ends are inclusive and rely on the enum order. Each action runs once with _stageTime
	/// forced to 1, so it draws its final frame. Afterwards _currentStage is playTo + 1 with
	/// progress 0; for example, INITIAL..WINDOW_OFFSET_MOVE_DOWN stops at WAITING_BUTTON_NEXT.
	/// </summary>
	private void FastPlay(Stage playFrom, Stage playTo)
	{
		_currentStage = playFrom;
		while (_currentStage <= playTo)
		{
			System.Action action = _stages[_currentStage].Action;
			if (action != null)
			{
				_stageTime = 1.0f;
				action();
			}

			_currentStage++;
			_stageTime = 0.0f;
		}
	}

	void Update()
	{
		deltaTime = Time.deltaTime;
		// Capping the step at 0.03 s means a long frame cannot skip a stage. A 0.5 s stage always
		// takes at least 17 frames, because 0.5 / 0.03 is about 16.7.
		if (deltaTime > 0.03f)
		{
			deltaTime = 0.03f;
		}
		
		// Progress grows by frame time over duration. With 0.016 s against a 0.5 s stage that is
		// 0.032 per frame.
		float stageTimeNew = _stageTime + deltaTime / _stages[_currentStage].Duration;
		// Crossing 1 is clamped to exactly 1.0, so each stage draws its final pose once. The stage
		// only advances on the frame after that, through the branch below.
		if ((_stageTime < 1.0f) && (stageTimeNew >= 1.0f))
		{
			stageTimeNew = 1.0f;
		}
		else if (_stageTime == 1.0f)
		{
			// Reached only when the previous frame ended exactly on 1.0, so the new stage starts
			// at progress 0 on this frame.
			++_currentStage;
			stageTimeNew = 0.0f;
		}

		_stageTime = stageTimeNew;

		if (_currentStage != Stage.INITIAL)
		{
			System.Action action = _stages[_currentStage].Action;
			if (action != null)
			{
				action();
			}
		}
	}
	
	/// <summary>
	/// Scale shrinks from 250x200 to 180x130. Rotate is relative, so the turn adds up frame by
	/// frame. The two sprites spin in opposite directions.
	/// </summary>
	private void AnimateStage1()
	{
		const float SUN_SHINE_SCALE = 250.0f;

		_sunshine1.transform.localScale = new Vector3(SUN_SHINE_SCALE - _stageTime * 70, 200.0f - _stageTime * 70, 1.0f);
		_sunshine2.transform.localScale = new Vector3(SUN_SHINE_SCALE - _stageTime * 70, 200.0f - _stageTime * 70, 1.0f);

		_sunshine1.transform.Rotate(0.0f, 0.0f, _stageTime * 2.2f);
		_sunshine2.transform.Rotate(0.0f, 0.0f, -_stageTime * 1.5f);

		float sunShineAlpha = 1.0f - _stageTime;
		// Near the end of the fade the sprites are switched off rather than drawn almost
		// invisible. The first frame, at alpha 1, switches them on.
		if (sunShineAlpha > 0.005f)
		{
			if (!_sunshine1.active)
			{
				_sunshine1.active = true;
				_sunshine2.active = true;
			}

			Color sunShineColor = new Color(1.0f + _stageTime, 1.0f + _stageTime, 0.8f + _stageTime * 0.5f, sunShineAlpha);
			_sunshine1.GetComponent<SimpleSprite>().SetColor(sunShineColor);
			_sunshine2.GetComponent<SimpleSprite>().SetColor(sunShineColor);
		}
		else
		{
			if (_sunshine1.active)
			{
				_sunshine1.active = false;
				_sunshine2.active = false;
			}
		}
	}

	/// <summary>
	/// Ease-out curve 1 - (1 - t)^4. For example, t = 0.5 gives 1 - 0.0625 = 0.9375, so most of the
	/// motion happens early.
	/// </summary>
	private float GetNonlinear(float variable)
	{
		variable = 1.0f - variable;
		variable *= variable;
		variable *= variable;

		return 1.0f - variable;
	}

	/// <summary>
	/// Sets one axis from the eased progress and keeps the other two axes as they are.
	/// </summary>
	private void MoveByX(GameObject mobject, float fromx, float tox, float timestep)
	{
		Vector3 finalPosition = mobject.transform.localPosition;
		timestep = GetNonlinear(timestep);
		finalPosition.x = fromx + (tox - fromx) * timestep;
		mobject.transform.localPosition = finalPosition;
	}

	private void MoveByY(GameObject mobject, float fromy, float toy, float timestep)
	{
		Vector3 finalPosition = mobject.transform.localPosition;
		timestep = GetNonlinear(timestep);
		finalPosition.y = fromy + (toy - fromy) * timestep;
		mobject.transform.localPosition = finalPosition;
	}

	private void AnimateStage2()
	{
		const float FROM_Y = 0.0f;
		const float TO_Y = 77.8125f;

		MoveByY(_gearTopPanel, FROM_Y, TO_Y, _stageTime);
	}

	private void AnimateStage3()
	{
	    const float FROM_X = 0.0f;

		SpriteText txt = _gearTopLevelup.GetComponent<SpriteText>();
		// The caption fades in linearly while the icon and level parts ease outwards to -93.75 and
		// +93.75.
		txt.Color = new Color(1.0f, (float)0.9686, 0.6f, _stageTime);

		const float TO_ICON_X = -93.75f;
		const float TO_LEVEL_X = 93.75f;

		MoveByX(_gearTopIcon, FROM_X, TO_ICON_X, _stageTime);
		MoveByX(_gearToplevel, FROM_X, TO_LEVEL_X, _stageTime);
	}

	/// <summary>
	/// The window eases down from y=170 to y=-9.9. The buttons ease up from y=-176.875 to
	/// y=-76.875, at x = -42 and x = 42 when the share button is shown, or centred otherwise.
	/// </summary>
	private void AnimateStage4()
	{
		const float FROM_Y = 170.0f;
		const float TO_Y = -9.9f;

		const float BUTTON_Y = -176.875f;
		const float BUTTON_TO_Y = -76.875f;
		const float BUTTON_X = 42.0f;

		// The full position is reset first so x and depth are fixed, and MoveByY then overwrites
		// only y.
		_windowOffset.transform.localPosition = new Vector3(0.0f, 0.0f, 2.0f);
		MoveByY(_windowOffset, FROM_Y, TO_Y, _stageTime);

		if (_facebookButtonNeeded)
		{
			_buttonFacebookWindowOffset.transform.localPosition = new Vector3(-BUTTON_X, BUTTON_TO_Y, 0.0f);
			_buttonWindow.transform.localPosition = new Vector3(BUTTON_X, BUTTON_TO_Y, 0.0f);
			MoveByY(_buttonFacebookWindowOffset, BUTTON_Y, BUTTON_TO_Y, _stageTime);
		}
		else
		{
			_buttonWindow.transform.localPosition = new Vector3(0.0f, BUTTON_TO_Y, 0.0f);
		}
		MoveByY(_buttonWindow, BUTTON_Y, BUTTON_TO_Y, _stageTime);
	}

	private void OnButtonPressed()
	{
		_buttonPressed = true;
	}

	/// <summary>
	/// Forcing progress to 0 each frame holds Update in this stage until OnButtonPressed sets the
	/// flag. Setting progress to 1 then lets the next frame advance. The flag is cleared so the
	/// same press is not reused later.
	/// </summary>
	private void AnimateStage5()
	{
		_stageTime = 0.0f;
		if (!_buttonPressed)
		{
			return;
		}
		_buttonFacebookWindowOffset.gameObject.SetActiveRecursively(false);
		_stageTime = 1.0f;
		_buttonPressed = false;
		if (!Singleton.Quality.GUIEffects)
		{
			// Without effects, the content swap runs instantly and play lands on
			// WAITING_BUTTON_CHECK_OUT.
			FastPlay(Stage.MOVE_OUT_REWARDS, Stage.MOVE_IN_UNLOCKS);
		}
	}

	private void AnimateStage6()
	{
		const float FROM_Y = -9.9f;
		const float TO_Y = 170.0f;
		const float BUTTON_Y = -176.875f;
		const float BUTTON_TO_Y = -76.875f;
		const float BUTTON_X = 0.0f;

		_windowOffset.transform.localPosition = new Vector3(0.0f, 0.0f, 2.0f);
		MoveByY(_windowOffset, FROM_Y, TO_Y, _stageTime);

		_buttonWindow.transform.localPosition = new Vector3(BUTTON_X, BUTTON_TO_Y, 0.0f);
		MoveByY(_buttonWindow, BUTTON_TO_Y, BUTTON_Y, _stageTime);
	}
	
	/// <summary>
	/// A zero-length stage that hands over to LevelUpPopup.OnButtonPressed once, between the
	/// move-out and move-in stages.
	/// </summary>
	private void AnimateStage7()
	{
		_stageTime = 1.0f;
		gameObject.GetComponent<LevelUpPopup>().OnButtonPressed();
	}

	private void AnimateStage8()
	{
		const float FROM_Y = 170.0f;
		const float TO_Y = -9.9f;
		const float BUTTON_Y = -176.875f;
		const float BUTTON_TO_Y = -76.875f;

		_windowOffset.transform.localPosition = new Vector3(0.0f, 0.0f, 2.0f);
		MoveByY(_windowOffset, FROM_Y, TO_Y, _stageTime);

		_buttonWindow.transform.localPosition = new Vector3(0.0f, BUTTON_TO_Y, 0.0f);
		MoveByY(_buttonWindow, BUTTON_Y, BUTTON_TO_Y, _stageTime);
	}

	/// <summary>
	/// Holds the sequence in the same way as AnimateStage5, until the button is pressed on the
	/// second page.
	/// </summary>
	private void AnimateStage9()
	{
		_stageTime = 0.0f;
		if (!_buttonPressed)
		{
			return;
		}

		_stageTime = 1.0f;
		if (!Singleton.Quality.GUIEffects)
		{
			FastPlay(Stage.MOVE_OUT_DIALOG, Stage.CLOSE_WINDOW);
		}	
	}
	
	private void AnimateStage10()
	{
		const float FROM_Y = -9.9f;
		const float TO_Y = 170.0f;
		const float BUTTON_Y = -176.875f;
		const float BUTTON_TO_Y = -76.875f;

		_windowOffset.transform.localPosition = new Vector3(0.0f, 0.0f, 2.0f);
		MoveByY(_windowOffset, FROM_Y, TO_Y, _stageTime);

		_buttonWindow.transform.localPosition = new Vector3(0.0f, BUTTON_TO_Y, 0.0f);
		MoveByY(_buttonWindow, BUTTON_TO_Y, BUTTON_Y, _stageTime);
	}
	
	private void AnimateStage11()
	{
		gameObject.GetComponent<LevelUpPopup>().OnButtonPressed();
	}

	/// <summary>
	/// Duration is the stage length in seconds. Action is called each frame of the stage and may be
	/// null.
	/// </summary>
	private struct StageInfo
	{
		public float Duration;
		public System.Action Action;

		public StageInfo(float duration, System.Action action)
		{
			Duration = duration;
			Action = action;
		}
	}
	
	/// <summary>
	/// Stages are advanced with ++ and compared with &lt;=, so member order is the play order.
	/// </summary>
	private enum Stage
	{
		INITIAL,
		SUNSHINE,
		GEAR_TOP_PANEL_MOVE_UP,
		GEAR_TOP_PANEL_ICONS_MOVE_LEFT_AND_RIGHT,
		WINDOW_OFFSET_MOVE_DOWN,
		WAITING_BUTTON_NEXT,
		MOVE_OUT_REWARDS,
		CHANGE_REWARDS_TO_UNLOCK,
		MOVE_IN_UNLOCKS,
		WAITING_BUTTON_CHECK_OUT,
		MOVE_OUT_DIALOG,
		CLOSE_WINDOW
	};
	
	private GameObject _gearTopPanel;
	private GameObject _gearTopLevelup;
	private GameObject _gearTopIcon;
	private GameObject _gearToplevel;
	private GameObject _buttonWindow;
	private GameObject _buttonFacebookWindowOffset;
	private GameObject _sunshine1;
	private GameObject _sunshine2;
	private GameObject _windowOffset;
	
	private Dictionary<Stage, StageInfo> _stages;
	private Stage _currentStage = Stage.INITIAL;

	private float deltaTime = 0;
	/// <summary>
	/// Progress of the current stage, from 0 to 1. Update writes it and the stage actions read it,
	/// and some actions also write it.
	/// </summary>
	private float _stageTime = 0;

	private bool _buttonPressed = false;
	private bool _facebookButtonNeeded = false;
}
