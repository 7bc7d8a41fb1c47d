/*
 * Shows one mission row as either a selected view or an unselected button. Init binds the mission,
 * applies the caption colours, and hooks the tap handler. Every frame Update either shows a
 * cooldown countdown in the caption or syncs the selected view with whether the mission is active.
 * A tap outside cooldown makes the mission active, and some tutorial missions first set the
 * tutorial part or load another scene.
 */
using UnityEngine;
using Zenmetor.Localization;

public class MissionItem : MonoBehaviour 
{
	void Awake()
	{
		_selected = Utils.FindObject(gameObject, "ContractSelected");
		_unselected = Utils.FindComponent<CompositeButton>(transform, "ContractUnselected");
		_name = Utils.FindComponent<SpriteText>(_selected, "ContractSelectedName");
	}
	
	void Start()
	{
		SetSelected(false);
	}
	
	/// <summary>
	/// Matches by ID, so it relies on Init having set _mission.
	/// </summary>
	public bool HasMission(Mission mis)
	{
		return _mission.ID.Equals(mis.ID);
	}

	public Mission GetMission()
	{
		return _mission;
	}

	public void Init(Mission mission, bool isNew)
	{
		_mission = mission;
		UpdateMissionCaptionColor(_mission);
		SetMissionCaption(_mission.GetName());
		UIButton button = _unselected.GetComponent<UIButton>();
		GUIUtils.HookButton(button, OnTap);
		ReinitStampNEW(isNew);
		transform.FindChild("TryBeforeBuy").gameObject.SetActiveRecursively(mission.IsTryBeforeBuy);
	}

	public Color TbbMissionTappedColor = Color.white;
    public Color TbbMissionUntappedColor = Color.white;
    public Color StoryMissionTappedColor = Color.white;
    public Color StoryMissionUntappedColor = Color.white;
    public Color RegularMissionTappedColor = Color.white;
    public Color RegularMissionUntappedColor = Color.white;

	private void UpdateMissionCaptionColor(Mission mission)
	{
	    // A story flag takes priority over try-before-buy. The unselected caption uses the same
	    // untapped colour for both its tapped and untapped states.
	    _name.Color = mission.IsStory ? StoryMissionTappedColor : (mission.IsTryBeforeBuy ? TbbMissionTappedColor : RegularMissionTappedColor);
	    _unselected.CaptionTappedColor = mission.IsStory ? StoryMissionUntappedColor : (mission.IsTryBeforeBuy ? TbbMissionUntappedColor : RegularMissionUntappedColor);
	    _unselected.CaptionUntappedColor = _unselected.CaptionTappedColor;
	}

	public void ReinitStampNEW(bool visible)
	{
		transform.FindChild("NewRedStamp").gameObject.SetActiveRecursively(visible);
	}
	
	private void OnTap()
	{
		// Taps are ignored while the mission is cooling down.
		if (_mission != null && _mission.GetRemainingCooldownTime() > 0)
		{
			return;
		}

		Singleton.Tutorial.PartToPlay = 0;

		switch (_mission.MissionNameEng)
		{
		case "Tutorial 1":
			{
				Singleton.Tutorial.PartToPlay = 1;
			}
			break;
		case "Tutorial 2":
			{
				Singleton.Tutorial.PartToPlay = 2;
			}
			break;
		case "Tutorial 3":
			{
				Singleton.Tutorial.PartToPlay = 3;
				// This tutorial loads its own scene and returns without making the mission active.
				Singleton.GUIInitializationAction = GUIUtils.InitTutorialStore;
				Application.LoadLevel("TutorialStore");
				return;
			}
		default:
			break;
		}

		_mission.SetActive();
		MissionsScreen missionScreen = ScreensManager.Instance.FindScreen<MissionsScreen>();
		missionScreen.UpdateActiveMissionInfo();
	}

	private void Update()
	{
		if (_mission == null)
		{
			return;
		}

		int remainingCooldown = _mission.GetRemainingCooldownTime();
		if (remainingCooldown > 0)
		{
			string templateString = Strings.GetString("Next contract");
			// Seconds are split into hours, minutes and seconds, so 3725 shows as 01:02:05.
			string remainingTime = string.Format("{0}: {1:D2}:{2:D2}:{3:D2}", templateString, remainingCooldown/3600, remainingCooldown/60%60, remainingCooldown%60);
			SetMissionCaption(remainingTime);
			SetSelected(false);
			_isTimerStateOld = true;
		}
		else
		{
			// Restores the mission name once, on the first frame after the cooldown ends.
			if (_isTimerStateOld)
			{
				SetMissionCaption(_mission.GetName());
			}
			_isTimerStateOld = false;
			bool isSelected = _mission.IsActive();
			// The views are switched only when the active state changes, not on every frame.
			if (isSelected != _isSelected)
			{
				SetSelected(isSelected);
			}
		}
	}

	private void SetSelected(bool isSelected)
	{
		_isSelected = isSelected;
		_selected.SetActiveRecursively(_isSelected);
		_unselected.gameObject.SetActiveRecursively(!_isSelected);
	}

	private void SetMissionCaption(string missionCaption)
	{
		// Both views get the same text. UpdateMesh is needed so the selected label redraws with
		// it.
		_unselected.SetCaptionText(missionCaption);
		_name.Text = missionCaption;
		_name.UpdateMesh();
	}

	private GameObject _selected;
	private CompositeButton _unselected;
	private SpriteText _name;
	private bool _isSelected = false;
	private bool _isTimerStateOld = false;
	private Mission _mission;
}
