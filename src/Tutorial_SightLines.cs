/*
 * Runs two reminders during mission "1": a prompt to tap the weapon-switch button, and, once
 * player health drops below 80%, a prompt to take cover. Each reminder is an integer stage counter
 * that Update advances by message state and 15-second timers. Tap delegates on the switch-weapon
 * and cover buttons call the Close methods that end them. Init locks the main controls, and
 * CloseRememberMessage unlocks them again. Update does nothing until World.HUD exists and the
 * active mission ID is "1".
 */
using UnityEngine;

public class Tutorial_SightLines : MonoBehaviour {
	
	/// <summary>
	/// Time.time deadline for the weapon-switch prompt.
	/// </summary>
	float	_switchWeaponTimer;
	/// <summary>
	/// Weapon-switch stages: 1 waits for earlier messages to end, 2 shows the prompt, 3 means timed
	/// out, 4 means closed by a tap.
	/// </summary>
	int 	_switchWeaponRememberSteps;
	/// <summary>
	/// Cover stages: 0 not yet triggered, 1 prompt shown, 2 timed out, 3 closed by a tap.
	/// </summary>
	int		_needRememberToCover;
	float	_coverRememberTimer;

	/// <summary>
	/// Set by the fullscreen-button press delegate and consumed by Update only while in
	/// weapon-switch stage 1.
	/// </summary>
	bool	_fullScreenButtonTouched;
	
	void Init() {		
		World.HUD.SetButtonLocked("FireButton", true);
		World.HUD.SetButtonLocked("SwitchWeaponButton", true);
		World.HUD.SetButtonLocked("ZoomButton", true);
		World.HUD.SetButtonLocked("SwitchCoverButton", true);	
		World.HUD.SetButtonLocked("AmmoPanel", true);

		World.HUD.SetButtonBrighness("SwitchWeaponButton", true);

		World.HUD.SetInGameMessageTimeLimited(true);

		TurnFullscreenForwardButton(true);

		UIButton btn = World.HUD.FullScreenButtonForward;
		
		// The delegate only records the press; Update decides what it means.
		btn.AddInputDelegate((ref POINTER_INFO ptr) => {
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
				_fullScreenButtonTouched = true;
			}
		});
		
		_switchWeaponRememberSteps = 1;
	}

	void TurnFullscreenForwardButton(bool enable) {
		World.HUD.FullScreenButtonForward.enabled = enable;
	}
	
	void Update () {
		if (null == World.HUD) {
			return;
		}
		
		if (Singleton.MissionManager.ActiveMission.ID != "1") {
			return;
		}
	
		//START CONTROL BUTTONS REMEMBERING
		if ((_switchWeaponRememberSteps == 1) && (_fullScreenButtonTouched)) {
			// In stage 1, a press on the fullscreen button disables that button and drops the
			// flag.
			TurnFullscreenForwardButton(false);
			_fullScreenButtonTouched = false;
		}

		// Advances once no message is active. Turning off the time limit keeps the prompt up until
		// a tap or the timeout clears it.
		if ((_switchWeaponRememberSteps == 1) && (!World.HUD.IsAnyInGameMessageActive())) {
			TurnFullscreenForwardButton(false);
			_switchWeaponRememberSteps = 2;

			World.HUD.ShowInGameMessage(Zenmetor.Localization.Strings.GetString("Tap the Switch button to choose Sniper Rifle"));
			World.HUD.SetInGameMessageTimeLimited(false);
			
			
			Singleton.Tutorial.View.PointArrowTo(1, "SwitchWeaponButton", SpriteRoot.ANCHOR_METHOD.UPPER_CENTER);
			
			// Until this unlock, the switch-weapon tap delegate returns early, because it ignores
			// locked buttons.
			World.HUD.SetButtonLocked("SwitchWeaponButton", false);
			AddPressButtonDelegate("SwitchWeaponButton");
			AddPressButtonDelegate("SwitchCoverButton");
			_switchWeaponTimer = Time.time + 15 ;
		};


		// After 15 s without a tap, the time limit is restored and the prompt cleared. Arrow 1 is
		// not hidden here, so only a tap hides it.
		if ((_switchWeaponRememberSteps == 2) && (_switchWeaponTimer < Time.time)) {
			World.HUD.SetInGameMessageTimeLimited(true);
			World.HUD.ClearInGameMessageQueue();
			_switchWeaponRememberSteps =3;
		};
			
		//COVER REMEMBERING
		if ((_needRememberToCover == 0) && (Singleton.Player.HPNormalized < 0.8f)) {
			_needRememberToCover = 1;
			Singleton.Tutorial.View.PointArrowTo(1, "SwitchCoverButton", SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT);
			World.HUD.ClearInGameMessageQueue();
			World.HUD.ShowInGameMessage(Zenmetor.Localization.Strings.GetString("Tap the Cover button to avoid enemy fire"));
			World.HUD.SetInGameMessageTimeLimited(false);

			_coverRememberTimer = Time.time + 15 ;
		};			
		
		// After 15 s the cover prompt and arrow are removed; a cover tap can still reach
		// CloseCoverRememberMessage at stage 2.
		if ((_needRememberToCover == 1 ) && (_coverRememberTimer < Time.time)) {
			Singleton.Tutorial.View.HideArrow(1);
			World.HUD.SetInGameMessageTimeLimited(true);
			_needRememberToCover = 2;
           	World.HUD.ClearInGameMessageQueue();
        }
			
	}
	
	/// <summary>
	/// Clears the message only in stage 1, since that is when the cover prompt is still showing.
	/// The Destroy call then removes this object, which ends both reminders.
	/// </summary>
	void CloseCoverRememberMessage() {
		if(_needRememberToCover == 1){
			World.HUD.SetInGameMessageTimeLimited(true);
			World.HUD.ClearInGameMessageQueue();
		}
		Singleton.Tutorial.View.HideArrow(1);
		_needRememberToCover = 3;
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Unlocks every control locked in Init. Stage 4 keeps later taps from calling this again.
	/// </summary>
	void CloseRememberMessage() {
		if(_switchWeaponRememberSteps	== 2){
			World.HUD.SetInGameMessageTimeLimited(true);
			World.HUD.ClearInGameMessageQueue();
		}
		Singleton.Tutorial.View.HideArrow(1);

		World.HUD.SetButtonLocked("FireButton", false);
		World.HUD.SetButtonLocked("SwitchWeaponButton", false);
		World.HUD.SetButtonLocked("ZoomButton", false);
		World.HUD.SetButtonLocked("SwitchCoverButton", false);
		World.HUD.SetButtonLocked("AmmoPanel", false);	

		_switchWeaponRememberSteps = 4;	
	}
			
		
	//REMEMBER Control delegates
	void AddPressButtonDelegate(string buttonName){
		
		// The named HUD element must carry a UIButton.
		UIButton button = World.HUD.ElementByName(buttonName).GetComponent<UIButton>();

		button.AddInputDelegate((ref POINTER_INFO ptr) => {
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
				// The cover button stays locked from Init until CloseRememberMessage, so cover
				// taps are ignored until the weapon-switch reminder has been closed.
				if (World.HUD.isButtonLocked(button)) {
					return;
				}
				// Either button closes whichever reminder is open; a single tap can close both.
				if ((_switchWeaponRememberSteps == 2) || (_switchWeaponRememberSteps == 3)) {
					CloseRememberMessage();
				}
				if ((_needRememberToCover == 1) || (_needRememberToCover == 2)) {
					CloseCoverRememberMessage();
				}	
			}
		});
	}	

	

}
