/*
 * Shows the result of an endless stage. It wraps itself in a popup window, titles it with the mode
 * and stage number, and adds the stage score to the mode's running total. A win shows store and
 * continue buttons, while a loss shows Facebook buttons and OK and resets the running score. It
 * also shows the waves killed and, on a win where an item was given, the stage reward icon, then
 * starts EndlessResultsPopupAnimator. The mode is kept static so the static AdjustStoreScreen, run
 * after OnExit switches screens, can choose the store tab.
 */
using UnityEngine;
using Zenmetor.AssetBundles;
using Zenmetor.Localization;
using Zenmetor.Plugins.ASocial;

public class EndlessResultsPopup : MonoBehaviour
{
	#region Members

	public SpriteText		WindowTitle;
	/// <summary>
	/// Static so it stays readable after this popup is gone.
	/// </summary>
	private static int		_progress;
	/// <summary>
	/// Static because AdjustStoreScreen runs later as a static screen-switch callback and reads it
	/// there.
	/// </summary>
	private static EndLessMissionType _type = EndLessMissionType.Ground;
	public bool				isWin;
	
	#endregion // Members
	
	#region Methods
	
	protected void Awake()
	{
	}
	
	private void Start()
	{
		PopupWindow window = PopupsManager.CreatePopupWindow( string.Empty, gameObject, true );
		window.RemoveCurrency();
		window.SetShadowBlack();
		window.RemoveCloseButton();
		// The opening condition is always true; the window slides in from right to left.
		window.SetDefferedOpening( () => true, PopupWindow.MoveingType.RightToLeft );
		
		_type = Singleton.MissionManager.LastMissionEndlessType;
		string modeName = string.Empty;
		switch( _type )
		{
		case EndLessMissionType.Ground:
			modeName = Strings.GetString( "ASSAULT" );
			break;
		
		case EndLessMissionType.Sniper:
			modeName = Strings.GetString( "SNIPER" );
			break;
		
		case EndLessMissionType.Combined:
			modeName = Strings.GetString( "COMBINED" );
			break;
		}

		isWin = ObjectiveResult.WIN == Singleton.MissionManager.LastMissionObjectiveResult;
		// Adding 1 turns the stage index into the number shown in the title, for example 0 shows
		// "STAGE 1". The reward lookup subtracts the 1 again.
		_progress = Singleton.MissionManager.EndLessManager.GetProgress( _type, true ) + 1;
		
		WindowTitle.Text = string.Format( isWin ? Strings.GetString( "{0} MODE STAGE {1} COMPLETED" ) : Strings.GetString( "{0} MODE STAGE {1}" ), modeName, _progress );
		
		int stageScore = World.UnitScore.GetTotalScore();
		SpriteText stageScoreNumberText = Utils.FindComponent<SpriteText>( this.transform, "StageScoreNumber" );
		stageScoreNumberText.Text = Utils.SplitWithCommas( stageScore );
		// The stage score is added before the total is read, so the total shown includes this
		// stage.
		Singleton.Player.AddScore( _type, stageScore );
		
		int totalScore = Singleton.Player.GetScore( _type );
		SpriteText totalScoreNumberText = Utils.FindComponent<SpriteText>( this.transform, "TotalScoreNumber" );
		totalScoreNumberText.Text = Utils.SplitWithCommas( totalScore );
		
		GameObject completedGroup = Utils.FindObject( this.gameObject, "CompletedGroup" );
		GameObject failedGroup = Utils.FindObject( this.gameObject, "FailedGroup" );
		
		if ( isWin )
		{
			failedGroup.SetActiveRecursively( false );
			
			UIButton storeButton = Utils.FindComponent<UIButton>( this.transform, "StoreButton" );
			GUIUtils.HookButton( storeButton, OnStoreButtonPressed );
			
			UIButton continueButton = Utils.FindComponent<UIButton>( this.transform, "ContinueButton" );
			GUIUtils.HookButton( continueButton, OnContinueButtonPressed );
		}
		else
		{
			completedGroup.SetActiveRecursively( false );
			// Receives the total as a value, so the reset below does not change what the buttons
			// post.
			InitFacebookButtons( totalScore, modeName );
			
			// On a loss, the running score is reset only after it has been displayed and handed to
			// the Facebook buttons.
			Singleton.Player.ResetScore( _type );
			
			UIButton okButton = Utils.FindComponent<UIButton>( this.transform, "OkButton" );
			GUIUtils.HookButton( okButton, OnExit );
			
			if ( !FacebookManager.IsAvailable() )
			{
				// Fix OK button position
				Vector3 p = okButton.transform.localPosition;
				p.x = 0;
				okButton.transform.localPosition = p;
				
			}
		}
		
		InventoryShopItem reward = null;
		// A reward is shown only on a win when the manager reports an item was given; index
		// _progress - 1 is the stage just finished.
		if ( isWin && Singleton.MissionManager.EndLessManager.ItemWasGiven )
		{
			reward = Singleton.MissionManager.EndLessManager.GetReward( _type, _progress - 1 ) as InventoryShopItem;
		}
		
		if ( null != reward )
		{
			GameObject iconOffset =  Utils.FindObject( this.gameObject, "IconOffset" );
			GameObject icon = Utils.LoadAndInstantiateFromAssetBundles( reward.ReducedPrefab );
			icon.transform.parent = iconOffset.transform;
			icon.transform.localPosition = Vector3.zero;
			icon.transform.localScale = 0.75f * Vector3.one;
			Utils.SetLayerToRenderers( icon, "HUD" );
			
			// A consumable reward shows its count, for example "x3"; any other item hides the
			// count text.
			ConsumableShopItem itemCount = reward as ConsumableShopItem;
			SpriteText countText = Utils.FindComponent<SpriteText>( transform, "Reward2Number" );
			if ( null != itemCount )
			{
				countText.Text = "x" + itemCount.count;
			}
			else
			{
				countText.gameObject.active = false;
			}
		}
		else
		{
			// With no reward, Reward1 moves to the midpoint of the two slots and Reward2 is
			// hidden. For example, slots at x -100 and 100 put Reward1 at 0.
			GameObject reward1 = Utils.FindObject( this.gameObject, "Reward1" );
			GameObject reward2 = Utils.FindObject( this.gameObject, "Reward2" );
			reward1.transform.localPosition = ( reward1.transform.localPosition + reward2.transform.localPosition ) * 0.5f;
			reward2.SetActiveRecursively( false );
		}
		
		Utils.FindObject( this.gameObject, "Reward1Number" ).GetComponent<SpriteText>().Text = World.UnitScore.GetKilledWavesSC().ToString();
		
		EndlessResultsPopupAnimator animator = gameObject.GetComponent<EndlessResultsPopupAnimator>();
		animator.AfterStart();
	}

	/// <summary>
	/// Hides and zero-scales the Game Center button when present, then moves the Facebook button
	/// halfway toward it, or halfway toward the origin when it is absent. If Facebook is
	/// unavailable, the button is destroyed and nothing is hooked. Otherwise, the challenge and
	/// share actions both use the captured total score and mode name.
	/// </summary>
	private void InitFacebookButtons( int scoreTotal, string modeName )
	{
		GameObject facebookButton = Utils.FindObject( this.gameObject, "ChallengeFriendsFacebookButton" );
		Vector3 facebookPosition = new Vector3( 0, 0, 0 );
		facebookPosition = facebookButton.transform.localPosition;
		
		// Facebook button should be on the center unless if it is the only one visible
		Vector3 gamecenterPosition = new Vector3( 0, 0, 0 );
		Transform aGamecenterButton = Utils.FindTransform( this.transform, "ChallengeFriendsGameCenterButton", true );
		if ( aGamecenterButton != null )
		{
			aGamecenterButton.gameObject.SetActiveRecursively( false );
			aGamecenterButton.localScale = new Vector3( 0, 0, 0 );
			gamecenterPosition = aGamecenterButton.localPosition;
		}
		
		facebookButton.transform.localPosition = ( facebookPosition + gamecenterPosition ) / 2;
		
		if ( !FacebookManager.IsAvailable() )
		{
			DestroyImmediate( facebookButton );
			facebookButton = null;
			return;
		}
		
		UIButton challangeFB = facebookButton.GetComponent<UIButton>();
		GUIUtils.HookButton( challangeFB, () =>
		{
			KillingSpreeAnalytics.LogFacebookChallengePressed();
			FacebookManager.KillingSpreeChallengeFriends( scoreTotal, modeName );
		} );
		
		FacebookShareButton.Create( Utils.FindTransform( transform, "FacebookShareButtonOffset" ), () =>
		{
			KillingSpreeAnalytics.LogFacebookSharePressed();
			return FacebookManager.PostKillingSpreeMessageToWall( scoreTotal, modeName );
		} );
	}

	/// <summary>
	/// Hooks the Game Center challenge button to show leaderboards and centers it horizontally.
	/// </summary>
	private void InitGameCenterButton()
	{
		UIButton challangeGC = Utils.FindComponent<UIButton>( this.transform, "ChallengeFriendsGameCenterButton" );
		GUIUtils.HookButton( challangeGC, () =>
		{
			KillingSpreeAnalytics.LogGamecenterChallengePressed();
			SocialHelper.ShowLeaderboards();
		} );
			
		Vector3 p = challangeGC.transform.localPosition;
		p.x = 0;
		challangeGC.transform.localPosition = p;
	}
	
	/// <summary>
	/// While stages remain for the mode, schedules the next GUI initialization to set up
	/// EndlessScreen and SafehouseScreen and to switch to the store, with AdjustStoreScreen picking
	/// the tab. In every case it ends the objective.
	/// </summary>
	public void OnExit()
	{
		if( Singleton.MissionManager.EndLessManager.GetProgress( _type ) < Singleton.MissionManager.EndLessManager.GetStagesNum( _type ) )
		{
			Singleton.GUIInitializationAction = () =>
			{
				ScreensManager.Instance.InitScreen<EndlessScreen, SafehouseScreen>();
				ScreensManager.Instance.SwitchScreen<StoreScreen>( AdjustStoreScreen );
			};
		}
		
		Singleton.Objective.End();
	}
	
	private void OnStoreButtonPressed()
	{
		KillingSpreeAnalytics.LogStoreButtonPressed();
		OnExit();
	}
	
	/// <summary>
	/// Ends the objective with the continue flag set and without scheduling the store switch that
	/// OnExit does.
	/// </summary>
	private void OnContinueButtonPressed()
	{
		KillingSpreeAnalytics.LogContinueButtonPressed();
		Singleton.ShouldContinueEndlessGameplay = true;
		Singleton.Objective.End();
	}

	/// <summary>
	/// Maps the mode to a store tab name and opens the store on it; for any other mode the store is
	/// left unchanged.
	/// </summary>
	private static void AdjustStoreScreen( ScreenBase screen )
	{
		StoreScreen storeScreen = screen as StoreScreen;
		
		string screenName = string.Empty;
		switch ( _type )
		{
			case EndLessMissionType.Ground:
				screenName = "automatic";
				break;
			
			case EndLessMissionType.Sniper:
				screenName = "sniper_rifle";
				break;
			
			case EndLessMissionType.Combined:
				screenName = "consumables";
				break;
		}
		
		if ( string.Empty != screenName )
		{
			storeScreen.Init( screenName );
			storeScreen.RequestCombo( false );
		}
	}

	#endregion // Methods
}
