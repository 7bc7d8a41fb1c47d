/*
 * Lists the three endless modes with their lock state, best score, completed mark and play button.
 * While any mode is still locked by level, it also offers a purchase that unlocks all of them for
 * hard currency. Start sets up each mode through InitMode, which records the mode's lock object so
 * a successful purchase can hide them all. Start also asks the endless manager to gift a rewarded
 * gun and opens a special-event popup when one exists. Tapping play opens EndlessPopup for that
 * mode.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public class EndlessScreen : ScreenBase
{
	#region Members
	
	public override string	Name { get { return Strings.GetString( "KILLING SPREE" ); } }
	public override ScreenBase.BottomType Bottom { get { return ScreenBase.BottomType.LIGHT; } }
	
	private List<GameObject>	_levelLocks;
	private UIButton			_unlockAllButton;
		
	#endregion // Members
	
	#region Methods
	
	private void Awake()
	{
		_unlockAllButton = Utils.FindComponent<UIButton>( transform, "UnlockAllButton" );
		// Holds the lock overlays collected by InitMode so OnUnlockAllTapped can hide them
		// together.
		_levelLocks = new List<GameObject>( 3 );
	}
	
	private void Start()
	{
		int minLevelGround = DynamicConfig.EndlessGroundLevelLock;
		int minLevelSniper = DynamicConfig.EndlessSniperLevelLock;
		int minLevelCombined = DynamicConfig.EndlessCombinedLevelLock;
		InitMode( EndLessMissionType.Ground, "Assault", minLevelGround );
		InitMode( EndLessMissionType.Sniper, "Sniper", minLevelSniper );
		InitMode( EndLessMissionType.Combined, "Combined", minLevelCombined );
		
		EndLessMissionTemplateManager _endlessManager = Singleton.MissionManager.EndLessManager;
		// The unlock-all button is hidden once modes were bought or the player reaches the highest
		// of the three lock levels. Example: locks 5, 10 and 15 with player level 12 keep the
		// button, since 12 < 15.
		if ( _endlessManager.WereModesUnlocked ||
			Singleton.Player.Level >= Mathf.Max( minLevelGround, minLevelSniper, minLevelCombined ) )
		{
			_unlockAllButton.gameObject.SetActiveRecursively( false );
		}
		else
		{
			SpriteText HardPrice = Utils.FindComponent<SpriteText>( _unlockAllButton.transform, "HCNumber" );
			HardPrice.Text = DynamicConfig.EndlessUnlockHcPrice.ToString();
			AlignedParent hardPriceCacpion = Utils.FindComponent<AlignedParent>( _unlockAllButton.transform, "CaptionParent" );
			hardPriceCacpion.UpdateChildren();
			
			GUIUtils.HookButton( _unlockAllButton, OnUnlockAllTapped );
		}
		
		_endlessManager.TryToGiftRewardedGun();
		
		if ( _endlessManager.SpecialEvent != null )
		{
			PopupWindow special = PopupsManager.CreateSpecialPopupWindow( Strings.GetString( _endlessManager.SpecialEvent.NameId ), Singleton.StartSpecialEvent );
			if ( special.GetComponent<EndlessSpecialPopup>() == null )
			{
				special.gameObject.AddComponent<EndlessSpecialPopup>();
			}
		}
	}
	
	protected override void OnShow()
	{
		// Stores the seen flag each time the screen is shown.
		StorageManagerCached.WriteCached( "Endless.HasSeenEndlessOnUnlockLevel", true );
	}
	
	private void InitMode( EndLessMissionType type, string name, int levelLock )
	{
		EndLessMissionTemplateManager _endlessManager = Singleton.MissionManager.EndLessManager;
		GameObject lockGO = Utils.FindObject( gameObject, name + "LevelLock" );
		_levelLocks.Add( lockGO );
		
		SpriteText bestScoreText = Utils.FindComponent<SpriteText>( this.transform, name + "Score" );
		GameObject completedImage = transform.FindChild( "Mode" + name + "/Reward/Done" ).gameObject;

		int lastFinishedStage = _endlessManager.GetProgress( type );

		CompositeButton playButton = Utils.FindComponent<CompositeButton>( this.transform, "Play" + name + "Button" );
	
		// Hooked before the lock check, so the play button is wired whether or not the lock
		// overlay is shown.
		GUIUtils.HookButton( playButton.GetComponent<UIButton>(), () => OnPlayTapped( type ) );
	
		// A locked mode shows its required level in the overlay; otherwise the overlay is hidden.
		if ( !_endlessManager.WereModesUnlocked && Singleton.Player.Level < levelLock )
		{
			LocalizationComponent lockText = Utils.FindComponent<LocalizationComponent>( lockGO, "Level" );
			lockText.SetStringFormat( lockText.Id, levelLock );
		}
		else
		{
			lockGO.SetActiveRecursively( false );
			
			// Any progress past stage 0 relabels the button CONTINUE.
			if ( lastFinishedStage > 0 )
			{
				playButton.SetCaptionText( Strings.GetString( "CONTINUE" ) );
			}
		}
	
		bestScoreText.Text = Utils.SplitWithCommas( Singleton.Player.GetBestScore( type ) );
		completedImage.active = _endlessManager.WasCompleted( type );
	}
	
	private void OnUnlockAllTapped()
	{
		int hardCost = DynamicConfig.EndlessUnlockHcPrice;
		// With enough hard currency, unlocks the modes, charges the price, hides the button and
		// every lock, and stores the unlocked flag. Otherwise, it opens the insufficient-funds
		// popup for that price.
		if ( Singleton.Player.HardCurrency >= hardCost )
		{
			KillingSpreeAnalytics.LogUnlockAllModesPressed( true );
			Singleton.MissionManager.EndLessManager.UnlockModes();
			Singleton.Player.ReduceHardCurrency( hardCost, "UnlockAll", "DEBIT_IN_APP_PURCHASE" );
			_unlockAllButton.gameObject.SetActiveRecursively( false );
			
			foreach ( GameObject go in _levelLocks )
			{
				go.SetActiveRecursively( false );
			}
			StorageManagerCached.WriteCached( "Endless.WasModesUnlocked", true );
		}
		else
		{
			KillingSpreeAnalytics.LogUnlockAllModesPressed( false );
			GameObject hardPopupPrefab = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/Store/InsufficientFunds.prefab" );
			InsufficientFunds hardPopup = hardPopupPrefab.GetComponent<InsufficientFunds>();
			hardPopup.Init( string.Empty, hardCost, "hard", string.Empty, null );
		}
	}
	
	public void OnPlayTapped( EndLessMissionType type )
	{
		// Init is called right after the popup is created, so the popup's Start sees the chosen
		// mode; the window's OK button is then removed.
		string prefabName = "Assets/GUI/Prefabs/Endless/EndlessPopup.prefab";
		GameObject prefab = Utils.LoadAndInstantiateFromAssetBundles( prefabName );
		EndlessPopup script = prefab.GetComponent<EndlessPopup>();
		PopupWindow window = PopupsManager.CreatePopupWindow( string.Empty, prefab, true );
		script.Init( type, window );
		window.RemoveOKButton();
	}
	
	#endregion // Methods
}
