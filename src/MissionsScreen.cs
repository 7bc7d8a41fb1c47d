/*
 * Runs the mission briefing screen. Each time the screen is shown, it first handles two one-shot
 * static flags: one makes the play buttons blink, the other shows the new-mission spawn message.
 * It then fills the briefing panel from the mission manager's active mission and stores the IDs of
 * the missions available now, which GetNewMissions later compares against. Awake caches children
 * by name, and Start hooks the play and replay buttons, except when no missions remain; in that
 * case a coming-soon prefab is shown instead. Tapping play leads to StartMission, for most
 * missions through the recommended-weapon dialog. StartMission may stop at a silencer popup before
 * it plays the briefing conversation or loads the mission.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public class MissionsScreen : ScreenBase
{
	/// <summary>
	/// Read by OnShow. When it differs from the cached _shouldPlayButtonBlink, both play buttons
	/// take the new blink state and this flag is reset to false.
	/// </summary>
	public static bool ShouldPlayButtonBlink = false;
	public static bool resetSpree = false;

	/// <summary>
	/// Reads and writes go straight to the mission manager, so this screen keeps no copy of the
	/// active mission.
	/// </summary>
	private Mission _activeMission
	{
		get
		{
			return Singleton.MissionManager.ActiveMission;
		}
		set
		{
			Singleton.MissionManager.ActiveMission = value;
		}
	}
	private SpriteText _screenName;

	private SpriteText _activeMissionLocation;
	private SpriteText _activeMissionObjective;
	private SpriteText _activeMissionGoal;
	private SpriteText _activeMissionDescription;
	private SpriteText _activeMissionSCReward;
	private SpriteText _activeMissionXPReward;

	private GameObject _difficultyEasy;
	private GameObject _difficultyVeteran;
	private GameObject _difficultyElite;

	private GameObject _missionDescFrame;

	private SimpleSprite _locationIcon;
	private PackedSprite _sniperIcon;
	private PackedSprite _assaultIcon;

	private bool _shouldPlayButtonBlink;
	private bool _shouldSpawnMessage;

	/// <summary>
	/// One-shot request read by OnShow. When it is true, OnShow shows the spawn message, selects
	/// the first new mission and clears this flag.
	/// </summary>
	public static bool ShouldSpawnMessage;
	bool _isArrowFloatingNeeded;
	/// <summary>
	/// Realtime point five seconds after the message appeared. OnUpdate derives the fade alpha from
	/// the time left until then.
	/// </summary>
	float _spawnTime;
	GameObject _textObject;
	GameObject _textObject2;
	GameObject _backLeft;
	GameObject _backRight;
	Transform _arrowTransform;

	UIButton _regularPlayButton;
	UIButton _storyPlayButton;

	private GameObject _regularGroup;
	private GameObject _storyGroup;
	
	GameObject _commingSoonObj = null;

	/// <summary>
	/// Last alpha applied by SetSpawnMessageAlpha. A repeated call with the same value returns
	/// early.
	/// </summary>
	private float? _alpha = 0.0f;

	private GameObject _weaponPlate;

	public override BottomType Bottom
	{
		get { return BottomType.HEAVY; }
	}

	PopupWindow _recommendedWeaponPopup;
	PopupWindow _silencerNeededPopup;

	/// <summary>
	/// Child names and paths must match the prefab hierarchy. The spawn-message lookups call
	/// .gameObject directly on the FindChild result, so those children must exist.
	/// </summary>
	void Awake()
	{
		_missionDescFrame = Utils.FindObject(gameObject, "Center");

		_locationIcon = Utils.FindComponent<SimpleSprite>(transform, "LocationIcon");
		_sniperIcon = Utils.FindComponent<PackedSprite>(transform, "Sniper");
		_assaultIcon = Utils.FindComponent<PackedSprite>(transform, "Assault");

		_screenName = Utils.FindComponent<SpriteText>(transform, "ScreenName");

		_regularGroup = Utils.FindObject(gameObject, "Regular");
		_storyGroup = Utils.FindObject(gameObject, "Story");

		_regularPlayButton = Utils.FindComponent<UIButton>(transform, "RegularPlayButton");
		_storyPlayButton = Utils.FindComponent<UIButton>(transform, "StoryPlayButton");
		
		_activeMissionLocation = Utils.FindComponent<SpriteText>(transform, "ActiveMissionLocation");
		_activeMissionObjective = Utils.FindComponent<SpriteText>(transform, "ObjectiveName");
		_activeMissionGoal = Utils.FindComponent<SpriteText>(transform, "ActiveMissionGoal");
		_activeMissionDescription = Utils.FindComponent<SpriteText>(transform, "ActiveMissionDescription");
		_activeMissionSCReward = Utils.FindComponent<SpriteText>(transform, "SC Number");
		_activeMissionXPReward = Utils.FindComponent<SpriteText>(transform, "XP Number");

		_difficultyEasy = Utils.FindObject(gameObject, "DifficultyEasy");
		_difficultyVeteran = Utils.FindObject(gameObject, "DifficultyVeteran");
		_difficultyElite = Utils.FindObject(gameObject, "DifficultyElite");

		_arrowTransform = transform.FindChild("ArrowOffset");
		_textObject = transform.FindChild("SpawnMessageOffset/SpawnText").gameObject;
		_textObject2 = transform.FindChild("SpawnMessageOffset/SpawnText2").gameObject;
		_backLeft = transform.FindChild("SpawnMessageOffset/SpawnBG/TextBGLeft").gameObject;
		_backRight = transform.FindChild("SpawnMessageOffset/SpawnBG/TextBGRight").gameObject;
	}
	
	void Start()
	{
		// When no missions remain, the briefing frame, arrow and chapter title are hidden and the
		// coming-soon panel takes their place. The buttons below are then not hooked.
		if (Singleton.MissionManager.IsNoMoreMissions())
		{
			_missionDescFrame.SetActiveRecursively(false);
			transform.FindChild("ArrowOffset").gameObject.SetActiveRecursively(false);
			transform.FindChild("TopLeft/ScreenName").gameObject.SetActiveRecursively(false);

			TryToShowCommingSoonPanel();
			return;
		}

		// Chapter IDs below 1 are shown as chapter 1, e.g. ChapterID 0 formats the title with 1.
		int activeChapter = _activeMission.ChapterID < 1 ? 1 : _activeMission.ChapterID;
		LocalizationComponent screenNameLocalization = _screenName.GetComponent<LocalizationComponent>();
		screenNameLocalization.SetStringFormat(screenNameLocalization.Id, activeChapter);

		GUIUtils.HookButton(_regularPlayButton, OnPlayTapped);
		GUIUtils.HookButton(_storyPlayButton, OnPlayTapped);

		UIButton replayAudio = Utils.FindComponent<UIButton>(transform, "ReplayAudio", true);
		GUIUtils.HookButton(replayAudio, OnReplayAudioTapped);

		CompositeFrame window = Utils.FindComponent<CompositeFrame>(transform, "Window");
		// Widens the frame by the aspect modifier, e.g. width 400 with modifier 1.2 becomes 480.
		window.SetWidth(window.width * GUIUtils.GetAspectModifier());
	}

	protected override void OnShow()
	{
		if (_shouldPlayButtonBlink != ShouldPlayButtonBlink)
		{
			_shouldPlayButtonBlink = ShouldPlayButtonBlink;
			_regularPlayButton.GetComponent<CompositeButton>().Blink(_shouldPlayButtonBlink);
			_storyPlayButton.GetComponent<CompositeButton>().Blink(_shouldPlayButtonBlink);
			ShouldPlayButtonBlink = false;
		}
		
		// Any value other than the cached one resets the cache to -1. Because -1 is not positive,
		// this hides the message parts and clears _shouldSpawnMessage. The test below therefore
		// fires only when ShouldSpawnMessage is true.
		SetSpawnMessageAlpha(-1f);
		
		if (_shouldSpawnMessage != ShouldSpawnMessage)
		{
			_shouldSpawnMessage = ShouldSpawnMessage;
			if (_shouldSpawnMessage)
			{
				transform.FindChild("SpawnMessageOffset/SpawnText").gameObject.SetActiveRecursively(true);
				transform.FindChild("SpawnMessageOffset/SpawnText2").gameObject.SetActiveRecursively(true);
				transform.FindChild("SpawnMessageOffset/SpawnBG/TextBGLeft").gameObject.SetActiveRecursively(true);
				transform.FindChild("SpawnMessageOffset/SpawnBG/TextBGRight").gameObject.SetActiveRecursively(true);
				
				_arrowTransform.gameObject.SetActiveRecursively(true);
				// With the 0.333 factor used in OnUpdate, alpha stays clamped at 1 for about two
				// seconds and then falls to 0. For example, 5 s left gives 1, 1.5 s left gives
				// about 0.5, and 0 s gives 0.
				_spawnTime = Time.realtimeSinceStartup + 5;
				SetSpawnMessageAlpha(1f);
				
				// Makes the first newly available mission the active one, but only if a
				// MissionContainer exists and reports such a mission.
				MissionContainer container = FindObjectOfType(typeof(MissionContainer)) as MissionContainer;
				string firstNewMissionId = container != null ? container.FindFirstAvailableMissionId() : null;
				if (firstNewMissionId != null)
				{
					Singleton.MissionManager.SelectActiveMission( firstNewMissionId );
				}
			}
			else
			{
				SetSpawnMessageAlpha(-1f);
			}
			ShouldSpawnMessage = false;
		}

		// The arrow sways only while the spawn message is active.
		_isArrowFloatingNeeded = _shouldSpawnMessage;
		if (!_isArrowFloatingNeeded)
		{
			_arrowTransform.gameObject.SetActiveRecursively(false);
		}

		// Runs after the possible SelectActiveMission above, so the panel shows the newly selected
		// mission.
		UpdateActiveMissionInfo();
		TryToShowCommingSoonPanel();

		DailyBonusManager.CheckNewDayForInformationScreen();

		MissionContainer missionContainer = FindObjectOfType(typeof(MissionContainer)) as MissionContainer;
		if (null != missionContainer)
		{
			missionContainer.OnShow();
		}

		// Marks everything available now as seen, so GetNewMissions returns only missions that
		// appear after this point.
		SetAvailMissionsAsAlreadyShowed();
	}

	/// <summary>
	/// Destroying and clearing the reference lets TryToShowCommingSoonPanel create a fresh instance
	/// on the next show.
	/// </summary>
	protected override void OnHide()
	{
		if (_commingSoonObj != null)
		{
			Destroy(_commingSoonObj);
			_commingSoonObj = null;
		}
	}

	protected override void OnUpdate()
	{
		if (_shouldSpawnMessage)
		{
			// Remaining seconds times 0.333, clamped to 0..1. Once it reaches 0,
			// SetSpawnMessageAlpha ends the message.
			float alpha = (_spawnTime - Time.realtimeSinceStartup) * 0.333f;
			alpha = Mathf.Clamp01(alpha);
			SetSpawnMessageAlpha(alpha);
		}
		
		if (_isArrowFloatingNeeded)
		{
			Vector3 arrowPos = _arrowTransform.position;
			// Sets the absolute world x to oscillate between -1.5 and 11.5 around 5. At 7 radians
			// per second this is about 1.1 swings per second.
			arrowPos.x = 5f + (Mathf.Sin(Time.realtimeSinceStartup*7)* 6.5f);
			_arrowTransform.position = arrowPos;
		}
	}

	/// <summary>
	/// Creates the coming-soon prefab only when no missions remain. The held reference stops a
	/// second copy until OnHide clears it.
	/// </summary>
	private void TryToShowCommingSoonPanel()
	{
		if (!Singleton.MissionManager.IsNoMoreMissions())
		{
			return;
		}

		if (_commingSoonObj != null)
		{
			return;
		}

		_commingSoonObj = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Missions/MissionsComingSoon.prefab");
		_commingSoonObj.transform.parent = transform;
		_commingSoonObj.transform.localPosition = new Vector3(0, 0, -10);
	}

	/// <summary>
	/// Try-before-buy missions start immediately. Other missions first open the recommended-weapon
	/// dialog, which receives StartMission as its start callback and the popup so it can close it.
	/// </summary>
	protected void OnPlayTapped()
	{
		if (Singleton.MissionManager.ActiveMission.IsTryBeforeBuy)
		{
			StartMission();
			return;
		}

		GameObject recWeapPopup = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Missions/RecommendedWeaponDialog.prefab");
		_recommendedWeaponPopup = PopupsManager.CreatePopupWindow(string.Empty, recWeapPopup, true);

		RecommendedWeaponDialog recWeapDialog = recWeapPopup.GetComponent<RecommendedWeaponDialog>();
		InventoryShopItem recWeapItem = Singleton.MissionManager.RecommendedWeaponManager.GetRecommendedItem(_activeMission);
		recWeapDialog.Init(recWeapItem, StartMission, _recommendedWeaponPopup);
	}
	
	public void OnReplayAudioTapped()
	{
		// An empty Skype string means the mission has no briefing conversation, so nothing is
		// replayed.
		string skype = _activeMission.Skype;
		if (skype.Length > 0)
		{
			Skype.Show(skype, Skype.SkypeAbortPermission.CANABORT);
		}
	}

	/// <summary>
	/// Applies alpha to both text lines and both background halves. Positive values change only the
	/// colour alpha. Zero or negative values deactivate all four objects and clear
	/// _shouldSpawnMessage, which stops the fade in OnUpdate.
	/// </summary>
	void SetSpawnMessageAlpha(float alpha)
	{
		if (_alpha != null && alpha == _alpha.Value)
		{
			return;
		}

		_alpha = alpha;
		Color color;

		if (_alpha > 0)
		{
			color = _textObject.GetComponent<SpriteText>().Color;
			color.a = _alpha.Value;
			_textObject.GetComponent<SpriteText>().Color = color;
			color = _textObject2.GetComponent<SpriteText>().Color;
			color.a = _alpha.Value;
			_textObject2.GetComponent<SpriteText>().Color = color;
			color = _backLeft.GetComponent<PackedSprite>().Color;
			color.a = _alpha.Value;
			_backLeft.GetComponent<PackedSprite>().Color = color;
			color = _backRight.GetComponent<PackedSprite>().Color;
			color.a = _alpha.Value;
			_backRight.GetComponent<PackedSprite>().Color = color;
		}
		else
		{
			_textObject.SetActiveRecursively(false);
			_textObject2.SetActiveRecursively(false);
			_backLeft.SetActiveRecursively(false);
			_backRight.SetActiveRecursively(false);
			_shouldSpawnMessage = false;
		}
	}

	public void UpdateActiveMissionInfo()
	{
		// The panel is shown when there is an active chapter or when AllUnlockedMission is not
		// null. Without either of those, or without an active mission, only the description frame
		// is hidden.
		bool showSelectMissionPanel = !(Singleton.MissionManager.ActiveChapter == null);

		if (Singleton.MissionManager.AllUnlockedMission != null)
		{
			showSelectMissionPanel = true;
		}
		
		if (_activeMission == null || !showSelectMissionPanel)
		{
			_missionDescFrame.SetActiveRecursively(false);
			return;
		}
		
		// The story layout requires both the story flag and a non-empty Skype string. Otherwise
		// the regular group is shown.
		bool isStory = _activeMission.IsStory && (_activeMission.Skype.Length > 0);

		_regularGroup.SetActiveRecursively(!isStory);
		_storyGroup.SetActiveRecursively(isStory);

		// Removes any plate left from an earlier refresh before a try-before-buy mission adds a
		// new one.
		DestroyTryBeforeBuyWeaponPlate();

		if (_activeMission.IsTryBeforeBuy)
		{
			ShowTryBeforeBuyWeaponPlate();
		}

		// The objective is created from the mission before Singleton.Objective's type name is read
		// a few lines below.
		Singleton.ObjectiveManager.CreateObjectiveByName(_activeMission.Objective);		
		
		_activeMissionLocation.Text = Singleton.MissionManager.GetActiveMissionLocationInfo().GetLocalizatedLocationName();
		_activeMissionObjective.Text = Singleton.Objective.GetTypeName().ToUpper();
		_activeMissionDescription.Text = _activeMission.Description;
	
		_activeMissionGoal.Text = _activeMission.Goal;
		_activeMissionSCReward.Text = "+" + _activeMission.ScRewardWin;
		_activeMissionXPReward.Text = "+" + _activeMission.XpRewardWin;
		
		
		// Only the badge matching the difficulty stays active. Expert maps to the elite badge.
		_difficultyEasy.SetActiveRecursively(_activeMission.DifficultyValue == Difficulty.Type.Easy);
		_difficultyVeteran.SetActiveRecursively(_activeMission.DifficultyValue == Difficulty.Type.Veteran);
		_difficultyElite.SetActiveRecursively(_activeMission.DifficultyValue == Difficulty.Type.Expert);

		_sniperIcon.gameObject.active = _activeMission.IsSniper();
		_assaultIcon.gameObject.active = !_activeMission.IsSniper();
		
		GUIUtils.SetIcon(_activeMission, _locationIcon);
	}

	/// <summary>
	/// Builds a store plate for the trial weapon with its sale badge removed and hides the Location
	/// block. DestroyTryBeforeBuyWeaponPlate shows Location again. If the trial has no weapon for
	/// this mission, the plate is placed but not initialised.
	/// </summary>
	private void ShowTryBeforeBuyWeaponPlate()
	{
		_weaponPlate = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Store/ItemPlates/TryBeforeBuyItemPlate.prefab");
		DestroyImmediate(Utils.FindTransform(_weaponPlate.transform, "SaleBadgeOffset").gameObject);
		_weaponPlate.transform.parent = Utils.FindTransform(transform, "TryBeforeBuyItemOffset");
		_weaponPlate.transform.localPosition = Vector3.zero;

		WeaponShopItem item = Singleton.MissionManager.TryBeforeBuy.GetTryingWeapon(_activeMission.ID);
		if (item != null)
		{
			InventoryStoreFrontItemPlate plate = _weaponPlate.GetComponent<InventoryStoreFrontItemPlate>();
			plate.Init(item, false, false);
		}

		Utils.FindTransform(transform, "Location", true).gameObject.SetActiveRecursively(false);
	}

	private void DestroyTryBeforeBuyWeaponPlate()
	{
		Destroy(_weaponPlate);
		_weaponPlate = null;

		Utils.FindTransform(transform, "Location", true).gameObject.SetActiveRecursively(true);
	}
	
	/// <summary>
	/// A Terrorize objective needs a silencer on the primary or secondary weapon, either attached
	/// or built in. Without one, a popup offers back or a jump to WeaponKitScreen, both of which
	/// close the popups, and the mission does not start.
	/// </summary>
	protected void StartMission()
	{
		if (Singleton.Objective.Type == ObjectiveType.Terrorize)
		{
			bool isSilent = Singleton.Player.PrimaryWeapon.IsSilencerAttached || Singleton.Player.SecondaryWeapon.IsSilencerAttached;
			bool isSilentOriginally = Singleton.Player.PrimaryWeapon.IsOriginalySilent || Singleton.Player.SecondaryWeapon.IsOriginalySilent;
			if (!isSilent && !isSilentOriginally)
			{
				GameObject silencerNeeded = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Missions/SilencerNeeded.prefab");
				_silencerNeededPopup = PopupsManager.CreatePopupWindow(Strings.GetString("SilencerRequiredTitle"), silencerNeeded, true);

				UIButton backBtn = Utils.FindComponent<UIButton>(silencerNeeded, "BackButton");
				GUIUtils.HookButton(backBtn, ClosePopups);
				
				UIButton shopBtn = Utils.FindComponent<UIButton>(silencerNeeded, "ShopNowButton");
				GUIUtils.HookScreenSwitchButton<WeaponKitScreen> (shopBtn, (ScreenBase s) => {ClosePopups();});

				return;
			}			
		}

		Singleton.ObjectiveManager.CreateObjectiveByName(_activeMission.Objective);		
    	UIButtonMover._needAnimation = true;

		// During tutorial parts 1 and 2, that part's tutorial mission conversation plays instead
		// of the active mission's.
		if (Singleton.Tutorial.PartToPlay == 1 || Singleton.Tutorial.PartToPlay == 2)
		{
			int tutPart = Singleton.Tutorial.PartToPlay;
			Mission mission = Singleton.MissionManager.GetTutorialMission(tutPart);

			Skype.Show(mission.Skype, Skype.SkypeAbortPermission.CANABORT);
		}
		else
		{
			Singleton.Tutorial.TutorialSpecialType = TutorialController.GetTutorialTypeForMission(_activeMission.MissionNameEng);
			string skype = _activeMission.Skype;

			// If the mission has a conversation, it is shown with an extra true argument.
			// Otherwise the start sound plays and the active mission loads directly.
			if (skype.Length > 0)
			{
				Skype.Show(skype, Skype.SkypeAbortPermission.CANABORT, true);
			}
			else
			{
				Singleton.GlobalSound.Play("Assets/Sounds/GUI/start_button_fx_2.wav");
				Singleton.MissionManager.LoadActiveMission();
			}
		}
	}

	/// <summary>
	/// Closes whichever of the two popups this screen opened. The silencer popup's back and shop
	/// buttons call this.
	/// </summary>
	public void ClosePopups()
	{
		if (_recommendedWeaponPopup != null)
		{
			_recommendedWeaponPopup.Close();
		}
		if (_silencerNeededPopup != null)
		{
			_silencerNeededPopup.Close();
		}
	}

	public void ShowMissionDescription()
	{
		_missionDescFrame.SetActiveRecursively(true);
	}

	public static void InitializationDelegate()
	{
		ScreensManager.Instance.InitScreen<MissionsScreen>();
	}
	
	/// <summary>
	/// Joins the IDs with a trailing '|', e.g. missions A and B become "A|B|". An empty list stores
	/// an empty string.
	/// </summary>
	public static void SetAvailMissionsAsAlreadyShowed()
	{
		List<Mission> availableMissions = MissionContainer.GetAvailableMissions();

		string valueForWrite = string.Empty;
		
		foreach (Mission mission in availableMissions)
		{
			valueForWrite += mission.ID + "|";
		}
		
		StorageManagerCached.WriteCached("AlreadyShowedMissions", valueForWrite);
	}

	/// <summary>
	/// Returns the available IDs missing from the stored set, in available-list order. For example,
	/// with stored "A|B|" and available A, B, C, the result is [C]. Reading goes through
	/// StorageHelper while writing goes through StorageManagerCached.
	/// </summary>
	public static List<string> GetNewMissions()
	{
		List<Mission> availableMissions = MissionContainer.GetAvailableMissions();
		List<string> currMissions = new List<string>();
		
		foreach (Mission mission in availableMissions)
		{
			currMissions.Add(mission.ID);
		}

		string readedFromStorage = StorageHelper.ReadString("AlreadyShowedMissions", string.Empty);
		HashSet<string> alreadyShowedMissions = new HashSet<string>(readedFromStorage.Split(new char[]{'|'}));
		
		List<string> newMissions = new List<string>();

		foreach (string currMission in currMissions)
		{
			if (!alreadyShowedMissions.Contains(currMission))
			{
				newMissions.Add(currMission);
			}
		}

		return newMissions;
	}
}
