/*
 * Shows one endless mode: its title, current and best score, a list of stage reward plates and a
 * top-score table, and it starts the mode when the start button is tapped. Init must set the mode
 * and owning popup before Start runs, because Start and InitList read _type. Start fills the
 * texts, builds the plates through InitList, and shows the player's own best-score row. It then
 * requests a top list whose callback, ShowTopList, fills up to six ranked rows. OnStartTapped
 * makes the mode the active mission behind a recommended-weapon dialog, and closing that dialog
 * restores the previous mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Storage;

public class EndlessPopup : MonoBehaviour
{
	#region Members
	
	/// <summary>
	/// Mode shown by this popup; only Init sets it.
	/// </summary>
	private EndLessMissionType				_type;
	/// <summary>
	/// Label for the player's own row, localized in Awake; used for the standalone row and for the
	/// entry ShowTopList inserts.
	/// </summary>
	private string							_playerName = string.Empty;
	/// <summary>
	/// Mission that was active before OnStartTapped switched to the endless one, kept so closing
	/// the weapon dialog can reselect it.
	/// </summary>
	private string							_oldActiveMissionId = string.Empty;
	
	private GameObject						_topScore;
	private GameObject						_playerScoreParent;
	private PopupWindow						_selfPopup;
	private UIScrollList					_list;
	private EndLessMissionTemplateManager	_endlessManager;
	
	/// <summary>
	/// Stage stored when this mode's popup was last opened; InitList compares each plate index to
	/// it for the plate's old status.
	/// </summary>
	private int								_lastActiveStage;
	/// <summary>
	/// Current progress for the mode; InitList compares each plate index to it for the plate's new
	/// status.
	/// </summary>
	private int								_newActiveStage;
	/// <summary>
	/// Plates created by InitList and ticked every frame by Update.
	/// </summary>
	private List<EndlessRewardPlate>		_allPlates;
	
	/// <summary>
	/// Best score for the mode, read in Start and reused by ShowTopList when the player is added to
	/// the table.
	/// </summary>
	private int								_playerScore;
	
	#endregion // Members
	
	#region Methods
	
	void Awake()
	{
		_playerName		= Strings.GetString( "You" );
		_topScore		= Utils.FindObject( this.gameObject, "Scores" );
		_playerScoreParent = _topScore.transform.FindChild( "PlayerScore" ).gameObject;
		// Hides the whole scores block; Start re-enables only the player row, and ShowTopList
		// enables each row it fills.
		_topScore.SetActiveRecursively( false );
		_list = Utils.FindComponent<UIScrollList>( this.transform, "List" );
		
		_endlessManager = Singleton.MissionManager.EndLessManager;
	}
	
	void Start()
	{
		GUIUtils.HookButton( Utils.FindComponent<UIButton>( this.transform, "StartButton" ), OnStartTapped );
		
		GameObject greenTick = this.transform.FindChild( "RewardsWindow/FinalStage/GreenTickIcon" ).gameObject;
		
		string modeName = string.Empty;
		// Only three modes are handled here; for any other type the title stays empty and the
		// final-stage tick keeps its prefab state.
		switch( _type )
		{
		case EndLessMissionType.Ground:
			modeName = Strings.GetString( "ASSAULT MODE" );
			greenTick.active = _endlessManager.WasGroundCompleted;
			break;
		
		case EndLessMissionType.Sniper:
			modeName = Strings.GetString( "SNIPER MODE" );
			greenTick.active = _endlessManager.WasSniperCompleted;
			break;
		
		case EndLessMissionType.Combined:
			modeName = Strings.GetString( "COMBINED MODE" );
			greenTick.active = _endlessManager.WasCombinedCompleted;
			break;
		}
		
		SpriteText title = Utils.FindComponent<SpriteText>( this.transform, "TitleText" );
		title.Text = modeName;
		
		SpriteText currentScore = Utils.FindComponent<SpriteText>( this.transform, "CurrentScoreNumber" );
		currentScore.Text = Utils.SplitWithCommas( Singleton.Player.GetScore( _type ) );
		
		SpriteText bestScore = Utils.FindComponent<SpriteText>( this.transform, "BestScoreNumber" );
		bestScore.Text = Utils.SplitWithCommas( Singleton.Player.GetBestScore( _type ) );
		
		GameObject assaultPart = Utils.FindObject( this.gameObject, "MachineGunAssaultPartIcon" );
		GameObject sniperPart = Utils.FindObject( this.gameObject, "MachineGunSniperPartIcon" );
		GameObject combinedPart = Utils.FindObject( this.gameObject, "MachineGunCombinedPartIcon" );
		
		// At most one weapon-part icon is shown, the one matching the mode; any other type hides
		// all three.
		assaultPart.active = EndLessMissionType.Ground == _type;
		sniperPart.active = EndLessMissionType.Sniper == _type;
		combinedPart.active = EndLessMissionType.Combined == _type;
		
		InitList();
		
		LocalizationComponent finalStageCaption = Utils.FindComponent<LocalizationComponent>( this.transform, "FinalStageTitle" );
		// Puts the number of stages needed for the reward into the final-stage caption's format
		// string.
		finalStageCaption.SetStringFormat( finalStageCaption.Id, _endlessManager.GetStagesCountNeededForReward( _type ) );
		
		if ( SocialHelper.IsAuthenticated() )
		{
			PlayGameServices.GetDisplayName();
		}
		
		// The player row is shown with the best score straight away, so it is visible before any
		// top list arrives or when none does.
		_playerScore = Singleton.Player.GetBestScore( _type );
		_playerScoreParent.SetActiveRecursively( true );
		Utils.FindComponent<SpriteText>( _playerScoreParent, "Name", true ).Text = _playerName;
		Utils.FindComponent<SpriteText>( _playerScoreParent, "Score", true ).Text = Utils.SplitWithCommas( _playerScore );
		
		// Special mode gets no table; devices without Play services get a placeholder list
		// delivered through the same callback.
		if ( EndLessMissionType.Special != _type )
		{
			if ( PlayGameServices.IsPlayServicesSupportedOnDevice() )
			{
				SocialHelper_KillingSpree.GetTopEndless( _type, ShowTopList );
			}
			else
			{
				SocialHelper_KillingSpree.GetFakeTopList( ShowTopList );
			}
		}
	}
	
	/// <summary>
	/// Must run before this component's Start; EndlessScreen.OnPlayTapped calls it right after
	/// instantiating the prefab.
	/// </summary>
	public void Init( EndLessMissionType type, PopupWindow selfPopup )
	{
		_type		= type;
		_selfPopup	= selfPopup;
	}
	
	/// <summary>
	/// Reads the stage stored under the mode's key and stores the current progress in its place, so
	/// the next opening compares against today's progress. Example: stored 2, progress 4 gives last
	/// 2 and new 4, and the key becomes 4, so the next opening sees 4 and 4. For a mode without a
	/// case, _lastActiveStage is left as it was.
	/// </summary>
	private void InitLastAndCurrentStages()
	{
		_newActiveStage = _endlessManager.GetProgress( _type );
		switch ( _type )
		{
			case EndLessMissionType.Ground:
				_lastActiveStage = StorageHelper.ReadInt( "Endless_LastGroundStage", 0 );
				// Writes only when the stage has changed.
				if ( _newActiveStage != _lastActiveStage )
				{
					StorageManagerCached.WriteCached( "Endless_LastGroundStage", _newActiveStage );
				}
				break;
			
			case EndLessMissionType.Sniper:
				_lastActiveStage = StorageHelper.ReadInt( "Endless_LastSniperStage", 0 );
				if ( _newActiveStage != _lastActiveStage )
				{
					StorageManagerCached.WriteCached( "Endless_LastSniperStage", _newActiveStage );
				}
				break;
			
			case EndLessMissionType.Combined:
				_lastActiveStage = StorageHelper.ReadInt( "Endless_LastCombinedStage", 0 );
				if ( _newActiveStage != _lastActiveStage )
				{
					StorageManagerCached.WriteCached( "Endless_LastCombinedStage", _newActiveStage );
				}
				break;
		}
	}
	
	private void InitList()
	{
		_list.ClearList( false );
		
		GameObject prefab = Zenmetor.AssetBundles.AssetBundles.Load( "Assets/GUI/Prefabs/Endless/EndlessRewardPlate.prefab" ) as GameObject;
		GameObject item = null;
		EndlessRewardPlate itemScript = null;
		
		// Passed to every plate and used to scroll the list; negative values are clamped to plate
		// 0 at the end.
		int activeAssaultController = _endlessManager.GetProgress( _type );
		// Plates with an index below this value get no reward. From this index on, each plate gets
		// its stage reward cast with as, which yields null for a reward that is not a
		// ConsumableShopItem.
		int maxSavedProgress = _endlessManager.GetMaxSavedProgress( _type );
		
		// Must run before the loop, which reads both stage fields it sets.
		InitLastAndCurrentStages();
		
		_allPlates = new List<EndlessRewardPlate>();
		
		for ( int i = 0; i < _endlessManager.GetStagesNum( _type ); ++i )
		{
			item = Instantiate( prefab ) as GameObject;
			itemScript = item.GetComponent<EndlessRewardPlate>();
			
			_allPlates.Add( itemScript );
			
			EndlessRewardPlate.EndlessRewardPlateStatus status;
			// Index below the stage gives Completed, equal gives Current and above gives Future.
			// Example: last 2 and new 4 make plate 3 Future then Completed, and plate 4 Future
			// then Current, so each plate receives both states.
			if ( i == _lastActiveStage )
			{
				status = EndlessRewardPlate.EndlessRewardPlateStatus.Current;
			}
			else
			if ( i < _lastActiveStage ) 
			{
				status = EndlessRewardPlate.EndlessRewardPlateStatus.Completed;
			}
			else
			{
				status = EndlessRewardPlate.EndlessRewardPlateStatus.Future;
			}
			
			EndlessRewardPlate.EndlessRewardPlateStatus newStatus;
			if ( i == _newActiveStage )
			{
				newStatus = EndlessRewardPlate.EndlessRewardPlateStatus.Current;
			}
			else
			if ( i < _newActiveStage ) 
			{
				newStatus = EndlessRewardPlate.EndlessRewardPlateStatus.Completed;
			}
			else
			{
				newStatus = EndlessRewardPlate.EndlessRewardPlateStatus.Future;
			}
			
			if ( i < maxSavedProgress )
			{
				itemScript.Init( i, activeAssaultController, status, newStatus );
			}
			else
			{
				itemScript.Init( i, activeAssaultController, status, newStatus, _endlessManager.GetReward( _type, i ) as ConsumableShopItem );
			}
			
			// Wrapping the plate in a list container and scanning its children lets the scroll
			// list hold it as an item.
			UIListItemContainer cont = item.AddComponent<UIListItemContainer>();
			cont.ScanChildren();
			
			_list.AddItem( cont );
		}
		
		_list.UpdateCamera();
		// Brings the current stage's plate into view.
		_list.ScrollToItem( Mathf.Max( activeAssaultController, 0 ), 0 );
	}

	/// <summary>
	/// Callback for the top-list requests. On an empty list, it keeps the player row, sets the flag
	/// asking for the global list and, when signed in, puts the display name on that row.
	/// Otherwise, it hides that row, sorts the entries by rank and adds the player if they are
	/// missing. It then fills slots Player1Score to Player6Score.
	/// </summary>
	public void ShowTopList( List<SocialHelper_KillingSpree.ScoreInfo> scores )
	{
		if ( scores.Count == 0 )
		{
			if ( !Singleton.ShouldLoadGlobalTopList )
			{
				Singleton.ShouldLoadGlobalTopList = true;
			}

			if ( SocialHelper.IsAuthenticated() )
			{
				Utils.FindComponent<SpriteText>( _playerScoreParent, "Name" ).Text = Zenmetor.Plugins.ASocial.PlayGameServices.GetDisplayName();
			}
			
			return;
		}
			
		_playerScoreParent.SetActiveRecursively( false );
		bool showPlayer = false;
		
		string playerId = string.Empty;
		// When not signed in, the player is always added, using the ID "Player", which is also the
		// ID matched when picking the highlighted row layout.
		if ( !SocialHelper.IsAuthenticated() )
		{
			showPlayer = true;
			playerId = "Player";
		}
		else
		{
			playerId = Zenmetor.Plugins.ASocial.PlayGameServices.GetPlayerID();
			// When signed in, the player is added only if no entry carries their player ID.
			SocialHelper_KillingSpree.ScoreInfo si = scores.Find( s => s.UserID == playerId );
			if ( si == null )
			{
				showPlayer = true;
			}
		}
		
		if ( scores.Count > 1 )
		{
			scores = scores.OrderBy( s => s.Rank ).ToList();
		}
		
		if ( showPlayer )
		{
			// Keeps the table at six after the player is added. Example: six ranked entries lose
			// the sixth, gain the player, and are re-sorted by score. A list of seven or more
			// loses nothing, and only the first six are shown.
			if ( 6 == scores.Count )
			{
				scores.RemoveAt( scores.Count - 1 );
			}
			
			// The added entry uses the best score read in Start.
			scores.Add( new SocialHelper_KillingSpree.ScoreInfo( _playerName, playerId, 0, _playerScore ) );
			scores = scores.OrderByDescending( s => s.Score ).ToList();
		}
		
		Utils.FindObject( this.gameObject, "TopScoreTitle", true ).active = true;
		Transform containerTransform			= null;
		SpriteText scorePlaceText			= null;
		SpriteText	scorePlayerNameText	= null;
		SpriteText scorePointsText			= null;
		
		// Slot i shows position i + 1 in the sorted list, not the service rank. Slots beyond the
		// list length keep the hidden state set in Awake.
		for ( int i = 0; i < 6; ++i )
		{
			if ( scores.Count > i )
			{
				SocialHelper_KillingSpree.ScoreInfo score = scores[ i ];
				containerTransform = Utils.FindTransform( _topScore.transform, "Player" + (i + 1).ToString() + "Score", true );
				// The entry matching playerId uses the slot's "Player" layout, and every other
				// entry uses "Regular".
				if ( score.UserID == playerId )
				{
					containerTransform = containerTransform.FindChild( "Player" );
				}
				else
				{
					containerTransform = containerTransform.FindChild( "Regular" );
				}
				
				scorePlaceText = Utils.FindComponent<SpriteText>( containerTransform, "Number", true );
				scorePlaceText.Text = ( i + 1 ).ToString() + ".";
				scorePlayerNameText = Utils.FindComponent<SpriteText>( containerTransform, "Name", true );
				scorePlayerNameText.Text = score.UserName;
				scorePointsText = Utils.FindComponent<SpriteText>( containerTransform, "Score", true );
				scorePointsText.Text = Utils.SplitWithCommas( (int)score.Score );
				containerTransform.gameObject.SetActiveRecursively( true );
			}
		}
	}
	
	/// <summary>
	/// The old mission ID is read before SetMissionAsActive replaces the active mission. The
	/// recommended item is looked up after it, so the dialog recommends a weapon for the endless
	/// mission. The dialog calls Play to start, and its close delegate reselects the remembered
	/// mission.
	/// </summary>
	public void OnStartTapped()
	{
		_selfPopup.Close();
		_oldActiveMissionId = Singleton.MissionManager.ActiveMission.ID;
		_endlessManager.SetMissionAsActive( _type );
		
		GameObject prefab		= Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/Missions/RecommendedWeaponDialog.prefab" );
		PopupWindow window		= PopupsManager.CreatePopupWindow( string.Empty, prefab, true );
		RecommendedWeaponDialog dialog = prefab.GetComponent<RecommendedWeaponDialog>();
		InventoryShopItem item	= Singleton.MissionManager.RecommendedWeaponManager.GetRecommendedItem( Singleton.MissionManager.ActiveMission );
		dialog.Init( item, Play, window, true );
		
		window.AddOnClosePressedDelegate( ReselectOldActiveMission );
	}
	
	private void ReselectOldActiveMission()
	{
		Singleton.MissionManager.SelectActiveMission( _oldActiveMissionId );
	}
	
	/// <summary>
	/// Creates the active mission's objective by name before loading the mission.
	/// </summary>
	private void Play()
	{
		Singleton.ObjectiveManager.CreateObjectiveByName( Singleton.MissionManager.ActiveMission.Objective );
		Singleton.MissionManager.LoadActiveMission();
	}
	
	/// <summary>
	/// Forwards each frame to every plate so they can update themselves.
	/// </summary>
	private void Update()
	{
		for ( int i = 0; i < _allPlates.Count; ++i )
		{
			_allPlates[i].DoUpdate();
		}
	}
	
	#endregion // Methods
}
