/*
 * Scripted first-combat step that walks the player through leaving cover, zooming and firing, then
 * completes one second after no live enemies remain. OnStart hides the secondary panels, locks the
 * combat buttons and registers press delegates. SetState unlocks and highlights one button at a
 * time and points arrow 1 at it. States -1 to 1 advance whenever no in-game message is active, and
 * a fullscreen press clears messages. From state 2, each press on an unlocked watched button
 * advances one state, but at state 4 only the fire button counts. OnUpdate also reports the first
 * kill and tags all enemies the first time first-person view is entered.
 */
using UnityEngine;
using Zenmetor.Localization;

public class Tutorial_Step_1_1_KillFiveEnemies : TutorialStep {
	int _state;
	bool _playerEnteredFirstPersonView;
	int _enemiesCountAtStart;
	bool _firstEnemyWasKilled;
	bool _fullScreenButtonTouched;

	bool _wasWaitTimerStarted;
	bool _wasTimerFinished;
	/// <summary>
	/// Ticked with Time.deltaTime in OnUpdate; its callback is attached at the end of OnStart.
	/// </summary>
	ManualTimer _waitLastKillTimer = new ManualTimer();

    public override void OnStart() {
		// Starts at -2 so that SetState(_state + 1) below enters -1, a state with no actions.
		_state = -2;
		World.HUD.Show(true);
		World.HUD.Show("HealthArmorPanel",		false);
		World.HUD.Show("MedkitButton",			false);
		World.HUD.Show("ReactixButton",			false);
		World.HUD.Show("ThrowingKnivesButton",	false);
		World.HUD.Show("GrenadeButton",			false);
		
		AddPressButtonDelegate("ZoomButton");
		AddPressButtonDelegate("FireButton");
		AddPressButtonDelegate("SwitchCoverButton");
		AddPressButtonDelegate("SwitchWeaponButton");

		World.HUD.SetButtonLocked("FireButton", true);
		World.HUD.SetButtonLocked("ZoomButton", true);
		World.HUD.SetButtonLocked("SwitchCoverButton", true);
		World.HUD.SetButtonLocked("SwitchWeaponButton", true);
		World.HUD.SetButtonLocked("AmmoPanel", true);

		_playerEnteredFirstPersonView = false;
		
		// Baseline for detecting the first kill: any drop below this count.
		_enemiesCountAtStart = World.EnemiesManager.LiveUnits.Count;
		_firstEnemyWasKilled = false;
		Singleton.Tutorial.ShouldShowBulletCamOnNextKill = false;

		World.HUD.SetInGameMessageTimeLimited(true);
		World.HUD.ClearInGameMessageQueue();

		TurnFullscreenForwardButton(true);

		UIButton btn = World.HUD.FullScreenButtonForward;

		btn.AddInputDelegate((ref POINTER_INFO ptr) => {
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
				_fullScreenButtonTouched = true;
			}
		});

		SetState(_state + 1);

		_waitLastKillTimer.OnTimerFinished = LastKillWaitTimer;
    }

	void TurnFullscreenForwardButton(bool enable) {
		World.HUD.FullScreenButtonForward.enabled = enable;
	}

	void AddPressButtonDelegate(string buttonName){
		
		UIButton button = World.HUD.ElementByName(buttonName).GetComponent<UIButton>();
		button.AddInputDelegate((ref POINTER_INFO ptr) => {
			
			// Checked first, so presses on locked buttons never change state.
			if (World.HUD.isButtonLocked(button)) {
				return;
			}
			
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
				// State 4 unlocks all four buttons, so only a fire press moves to 5. In other
				// states any unlocked watched button advances; in state 2, for example, only the
				// cover button is unlocked. From state 5 on, presses keep raising the counter into
				// values with no case.
				if (_state == 4) {
					if ("FireButton" == buttonName) {
						SetState(_state + 1);	
					}					
				}
				else {
					SetState(_state + 1);
				}
			}
		});
	}


    private void SetState(int state) {
		_state = state;
		switch (_state) {
			case -1:
				break;
			case   0:
				break;
			case   1:
				break;
			case   2:
				TurnFullscreenForwardButton(false);
				Singleton.Tutorial.View.Message = Strings.GetString("Tap the Shield to step out of cover");

				Singleton.Tutorial.View.PointArrowTo(1, "SwitchCoverButton", SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT);
				
				World.HUD.SetButtonLocked("SwitchCoverButton", false);
				World.HUD.SetButtonBrighness("SwitchCoverButton", true);
				break;
			case   3:
				World.HUD.ClearInGameMessageQueue();
				Singleton.Tutorial.View.Message = Strings.GetString("Tap the Crosshairs to zoom in");
				Singleton.Tutorial.View.PointArrowTo(1, "ZoomButton", SpriteRoot.ANCHOR_METHOD.UPPER_RIGHT);
				
				World.HUD.SetButtonLocked("SwitchCoverButton", true);
				World.HUD.SetButtonBrighness("SwitchCoverButton", false);

				World.HUD.SetButtonLocked("ZoomButton", false);
				World.HUD.SetButtonBrighness("ZoomButton", true);
				break;
			case   4:
				World.HUD.ClearInGameMessageQueue();
				// The objective message is not time-limited, so it stays until state 5 clears the
				// queue.
				World.HUD.SetInGameMessageTimeLimited(false);
				Singleton.Tutorial.View.Message = Strings.GetString("Kill the Triad gang members");
				Singleton.Tutorial.View.PointArrowTo(1, "FireButton", SpriteRoot.ANCHOR_METHOD.UPPER_LEFT);

				World.HUD.SetButtonBrighness("ZoomButton", false);
				World.HUD.SetButtonBrighness("FireButton", true);

				World.HUD.SetButtonLocked("FireButton", false);
				World.HUD.SetButtonLocked("ZoomButton", false);
				World.HUD.SetButtonLocked("SwitchCoverButton", false);
				World.HUD.SetButtonLocked("SwitchWeaponButton", false);
				World.HUD.SetButtonLocked("AmmoPanel", false);
				break;
			case   5:
				Singleton.Tutorial.View.HideArrows();
				World.HUD.SetInGameMessageTimeLimited(true);
				World.HUD.ClearInGameMessageQueue();
				break;
		}
	}

    public override void OnUpdate() {
		_waitLastKillTimer.Update(Time.deltaTime);

		// At most one advance per frame. With no messages, states -1, 0 and 1 pass to state 2 in
		// three frames.
		if ((_state == -1) || (_state == 0) || (_state == 1)) {
			if (_fullScreenButtonTouched) {
				World.HUD.ClearInGameMessageQueue();
			}
			if (!World.HUD.IsAnyInGameMessageActive()) {
				SetState(_state + 1);
			}
		}
	
		// Cleared every frame, so fullscreen presses made in later states are dropped.
		if (_fullScreenButtonTouched) _fullScreenButtonTouched = false;

		if (!_firstEnemyWasKilled && World.EnemiesManager.LiveUnits.Count < _enemiesCountAtStart) {
			_firstEnemyWasKilled = true;
			TutorialAnalytics.FirstEnemyKilled();
		}
		// The bullet cam is armed only while exactly one enemy is alive, which means for the final
		// kill.
		Singleton.Tutorial.ShouldShowBulletCamOnNextKill = World.EnemiesManager.LiveUnits.Count == 1;
		
		// Runs once: the first frame in first-person view tags every enemy alive at that moment.
		if (!_playerEnteredFirstPersonView && World.PlayerController.InFirstPersonView) {
			_playerEnteredFirstPersonView = true;
			
			foreach (Unit unit in World.EnemiesManager.LiveUnits) {
				unit.OnTagged();
			}
		}
    }

    /// <summary>
    /// The first frame with no live units starts a 1-second timer, only once. The step completes
    /// after LastKillWaitTimer sets _wasTimerFinished.
    /// </summary>
    public override bool		StepComplete () {
		bool noLivingAttacucngEneimes = World.EnemiesManager.LiveUnits.Count <= 0;
		
		if (noLivingAttacucngEneimes && !_wasWaitTimerStarted) {
			_waitLastKillTimer.Start(1f);
			_wasWaitTimerStarted = true;
		}

        return _wasWaitTimerStarted && _wasTimerFinished;
    }

	void LastKillWaitTimer() {
		_wasTimerFinished = true;
	}

    public override void		OnFinish() {
		TutorialAnalytics.EntireWaveOfEnemiesKilled();
		Singleton.Tutorial.View.Message = null;
		Singleton.Tutorial.ShouldShowBulletCamOnNextKill = false;
    }
}
