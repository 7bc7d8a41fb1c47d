/*
 * Keeps one clone of the knife or grenade kill button for each target position World gives, and
 * places them every frame while visible. Pressing a button sends its list index to World to attack
 * that target, then Hide destroys all buttons. In the scene named "HUD", button handling and
 * presses are skipped. Mode picks both the prefab and the position list; clones keep the prefab of
 * the mode in force when they were made.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUD_ThrowAttack : MonoBehaviour
{
    public enum EMode
    {
        KNIFE,
        FRAG_GRENADE
    }

    [HideInInspector]
    public EMode Mode = EMode.KNIFE;


    const float DIST_1 =  1f;
    const float SCALE_1 =  1f;

    const float DIST_2 =  25f;
    const float SCALE_2 = .1f;

	bool _runningHUDScene = false;
	public GameObject _knifeKillButton;
	public GameObject _grenadeKillButton;

	bool _isVisible = false;
	public bool IsVisible { get { return _isVisible; } }

	List<UIButton> _buttons = new List<UIButton>();
	
	void Awake()
	{
		_runningHUDScene = Application.loadedLevelName.Equals ("HUD");
	}
	
	void OnDestroy()
	{
	}
	
	void UpdateButtonsCount(int count)
	{
		if (_runningHUDScene)
			return;

		// Buttons are removed from the front, so those that stay shift down and match positions in
		// list order.
		while (_buttons.Count > count) {
			RemoveButton();
		}
		while (_buttons.Count < count) {
			AddButton();
		}
	}

	void AddButton()
	{
		GameObject clone = (GameObject)Instantiate (Mode == EMode.KNIFE ? _knifeKillButton : _grenadeKillButton);
		var button = clone.GetComponent<UIButton>();
		button.SetInputDelegate(KillButtonPressed);
		_buttons.Add(button);
	}

	void RemoveButton()
	{
		var button = _buttons[0];
		button.RemoveInputDelegate(KillButtonPressed);
		if (button.gameObject != null)
			Destroy (button.gameObject);
		_buttons.Remove (button);
	}

	void KillButtonPressed(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.PRESS:
			
			if (_runningHUDScene)
				return;
			
			switch(Mode)
			{
			case EMode.KNIFE:
				if(World.PlayerController.UnfetchingKnife)
					return;
				
				UIButton btnKnife = ptr.targetObj as UIButton;
				// A button's list index is the same as the position index used in Update, so World
				// gets the pressed target.
				var indexOfKnife = _buttons.IndexOf(btnKnife);
				World.Instance.KnifeKill(indexOfKnife);
				Hide ();
				break;
			case EMode.FRAG_GRENADE:
				if(World.PlayerController.UnfetchingGrenade)
					return;
				
				UIButton btnGrenade = ptr.targetObj as UIButton;
				var indexOfGrenade = _buttons.IndexOf(btnGrenade);
				World.Instance.ThrowGrenade(indexOfGrenade);
				Hide();
				break;
			}
			
			break;
		}
	}
	
	public void Show()
	{
		_isVisible = true;
	}

	public void Hide()
	{
		UpdateButtonsCount(0);
		_isVisible = false;
	}
	
	/// <summary>
	/// Straight line from 1 at distance 1 down to 0.1 at distance 15, with the input clamped to
	/// that range. Distance 8 gives 1 - 0.9*7/14 = 0.55.
	/// </summary>
	static float ScaleCoeff(float distance)
	{
		if (distance < DIST_1)
			distance = DIST_1;
		
		if (distance > 15f)
			distance = 15f;
		
		var scaleDiv = SCALE_2 - SCALE_1;
		var distDiv = 15f - DIST_1;
		var distance2 = distance - DIST_1;
		
		return SCALE_1 + (scaleDiv * distance2) / distDiv;
	}
	
	public void Update()
	{
		if (_runningHUDScene)
			return;
		
		if (!World.Ready)
			return;
		
		if (!_isVisible)
			return;
		
		List<Vector3> buttonsPos = null;

		switch (Mode)
		{
		case EMode.KNIFE:
			buttonsPos = World.Instance.KnifeAttackButtonsPos;
			break;
		case EMode.FRAG_GRENADE:
			buttonsPos = World.Instance.GrenadeAttackButtonsPos;
			break;
		}

		// The button count follows the position list every frame, so buttons appear and vanish as
		// targets change.
		UpdateButtonsCount(buttonsPos.Count);

		var pos = Vector3.zero;
		for (int i = 0; i < _buttons.Count; i++) {
			pos = buttonsPos[i];
			// Every button is placed at the same fixed depth.
			pos.z = 650;
			_buttons[i].transform.position = pos;
		}
	}//Update
}
