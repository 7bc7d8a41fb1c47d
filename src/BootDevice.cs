/*
 * Runs the boot step on device builds. Awake registers the A/B-tested config files and targeting
 * parameters, picks a content source from the build flavour, starts the dynamic content update and
 * loads the saved update-reminder state. The content pipeline then calls back into one of four
 * handlers. On success, control passes to the Boot component. On failure, a popup reloads scene 0.
 * An obsolete version gets a blocking store popup and the pipeline stops. A deprecated version may
 * get a dismissible reminder; a rejection is saved and the pipeline resumes through the stored
 * resolver.
 */
using Zenmetor.ABTesting;
using Zenmetor.AssetBundles;
using Zenmetor.DynamicContentPipeline;
using UnityEngine;

public class BootDevice : MonoBehaviour
{
    private Boot _boot;
    private Popup _popup;
    
    /// <summary>
    /// Whole days that must pass after the first rejected reminder before the second one shows;
    /// DAYS_BEFORE_3RD_REMIND plays the same role after the second rejection.
    /// </summary>
    private const int DAYS_BEFORE_2ND_REMIND = 3;
    private const int DAYS_BEFORE_3RD_REMIND = 4;
    /// <summary>
    /// Count of rejected deprecated-update reminders. It is read from storage in Awake, and
    /// OnUpdateRejected increments and saves it; once it reaches 3, no more reminders show.
    /// </summary>
    private int _numRemindsRejected;
    private System.DateTime? _lastRemindDate;
    
    private const string FIRST_GAME_LAUNCH_DATE_PARAM = "FIRST_GAME_LAUNCH_DATE";

    /// <summary>
    /// Resolver from the latest forced-update callback, kept so that OnUpdateRejected can resume
    /// the pipeline later, after the user closes the popup.
    /// </summary>
    private ForcedUpdateResolver _resolver;

    // Use this for initialization
    void Awake()
    {
        _boot = gameObject.GetComponent<Boot>();
        _popup = GameObject.Find("BootPopup").GetComponent<Popup>();
        _popup.Hide();
        DownloadManager.ThreadCount = 1;
        // The handlers are assigned, not added, so they replace any earlier ones; they are set
        // before StartContentUpdate below.
        DynamicContent.OnObsoleteForcedUpdate = OnObsoleteForcedUpdate;
        DynamicContent.OnDeprecatedForcedUpdate = OnDeprecatedForcedUpdate;
        DynamicContent.OnFail = OnFail;
        DynamicContent.OnSuccess = OnSuccess;

		// Each call derives three values from one name, e.g. "Stores" gives the key "StoresUrls",
		// its cache path and the default "Assets/Configs/XML/Stores.xml".
		RegisterABTestedDownloadableFile("Stores");
		RegisterABTestedDownloadableFile("StoresOverride");
		RegisterABTestedDownloadableFile("Weapons");
		RegisterABTestedDownloadableFile("EndlessSpecial");
		RegisterABTestedDownloadableFile("EndlessSpecialExtraEnds");
		RegisterABTestedDownloadableFile("SpecialKillingSpreeBonuses");
		RegisterABTestedDownloadableFile("TryBeforeBuy");
		RegisterABTestedDownloadableFile("CommonConfigs");
		RegisterABTestedDownloadableFile("Units");
		RegisterABTestedDownloadableFile("Waves");

		DynamicConfig.Register();

		// The A/B parameters are set before the content update starts below.
		SetupAssetBundles_FirstGameLaunchDate();
		SetupAssetBundles_Quality();

		// The build flavour selects the source: two flavours have their own fixed source, and
		// every other build uses a path ending in its build locale.
		if (AJavaTools.Properties.IsBuildTStore())
        {
            DynamicContent.Init(new[] { "http://content.example/contractkiller2/tstore" });
        }
        else if (AJavaTools.Properties.IsBuildAmazon())
        {
            DynamicContent.Init(new[] { "http://content.example/contractkiller2/amazon" });
        }
        else
        {
            DynamicContent.Init(new[] { "http://content.example/contractkiller2/" + AJavaTools.Properties.GetBuildLocale() });
        }
		
        DynamicContent.StartContentUpdate();
        
        _numRemindsRejected = StorageHelper.ReadInt("DeprecatedUpdate.NumRemindsRejected", 0);
        // The reminder state persists across launches; a missing date reads as null.
        _lastRemindDate = StorageHelper.ReadXml<System.DateTime?>("DeprecatedUpdate.LastRemindDate", null);
    }

	void RegisterABTestedDownloadableFile(string name)
	{
		CustomConfigs.RegisterABTestedDownloadableFile(name + "Urls", Utils.GetConfigsCachePath(name), "Assets/Configs/XML/" + name + ".xml");
	}

	/// <summary>
	/// The first-launch date is written only when none is stored, then reused on every launch. It
	/// is kept as DateTime.ToString text in the current culture's format.
	/// </summary>
	void SetupAssetBundles_FirstGameLaunchDate() {
		string firstGameLaunchDate = StorageVariable.Get(FIRST_GAME_LAUNCH_DATE_PARAM);
		if (firstGameLaunchDate == null)
		{
			firstGameLaunchDate = System.DateTime.Now.ToString();
			StorageVariable.Set(FIRST_GAME_LAUNCH_DATE_PARAM, firstGameLaunchDate);
		}
		ABTesting.parameters.Set(FIRST_GAME_LAUNCH_DATE_PARAM, firstGameLaunchDate);
    }

	void SetupAssetBundles_Quality()
	{
		ABTesting.parameters.Set("QUALITY", "HIGH");
    }

	/// <summary>
	/// Shows the shared popup and removes its close button. onDestroyedAction is added to OnClosed,
	/// so it runs when the popup closes, e.g. to open the store or reload the scene.
	/// </summary>
	void ActivatePopup(string title, string message, Popup.CloseType closeBehaviour, System.Action onDestroyedAction) 
	{
		_popup.SetTitle(title);
        _popup.SetCustomText(message);
		
		_popup.CloseBehaviour = closeBehaviour;
		_popup.OnClosed += onDestroyedAction;
        _popup.Show();
        _popup.RemoveCloseButton();
	}
    
    /// <summary>
    /// OK opens the store, and the close button counts as a rejection. The OK callback is assigned
    /// while the close callback is added with +=.
    /// </summary>
    void ActivateUpdatePopup(string title, string message) 
    {
        _popup.SetTitle(title);
        _popup.SetCustomText(message);

        _popup.CloseBehaviour = Popup.CloseType.DESTROY;
        _popup.OnOKButtonPressed = OnUpdateAccepted;
        _popup.OnCloseButtonPressed += OnUpdateRejected;

        CompositeButton caption = _popup.OKButton.GetComponent<CompositeButton>();
        if (caption != null)
            caption.SetCaptionText("UPDATE");

        _popup.Show();
    }
    
    void OnObsoleteForcedUpdate(ForcedUpdateResolver resolver)
    {
        _resolver = resolver;
        
        string title 	 = "NEW UPDATE AVAILABLE!";
		string message 	 = "THE VERSION YOU HAVE INSTALLED IS OUT OF DATE. " + 
                           "PLEASE GO TO THE APP STORE AND INSTALL THE LATEST VERSION OF THE GAME.";
        ActivatePopup(title, message, Popup.CloseType.NONE, () => {
            Application.OpenURL(ForcedUpdate.GetUpdateURL());
        });
        
        // Stopping the pipeline means OnSuccess is not reached from here; the only way forward is
        // the store link.
        _resolver.StopPipeline();
    }
    
    /// <summary>
    /// Trace: with 0 rejections it returns true. With 1 rejection it needs at least 3 whole days
    /// since the last reminder, and with 2 rejections at least 4. With 3 or more it returns false.
    /// </summary>
    bool ShouldRemindAboutUpdate()
    {
        if (_numRemindsRejected == 0)
            return true;
        
        if (_numRemindsRejected >= 3)
            return false;
        
        // Without a stored date, the span stays zero, so 0 days is compared against 3 or 4.
        System.TimeSpan timeSpanFromLastRemind = System.TimeSpan.Zero;
        if (_lastRemindDate != null)
        {
            timeSpanFromLastRemind = Utils.GetCurrentLocalDateTime() - (System.DateTime)_lastRemindDate;
        }
            
        int daysBeforeNextRemind = _numRemindsRejected == 1 ? DAYS_BEFORE_2ND_REMIND : DAYS_BEFORE_3RD_REMIND;
        // TimeSpan.Days truncates, so 2 days and 23 hours counts as 2, which is still short of 3.
        return timeSpanFromLastRemind.Days >= daysBeforeNextRemind;
    }

    void OnDeprecatedForcedUpdate(ForcedUpdateResolver resolver)
    {
        _resolver = resolver;
        
        if (ShouldRemindAboutUpdate())
        {
            string title 	= "NEW UPDATE AVAILABLE!";
            string message 	= "THE VERSION YOU HAVE INSTALLED IS OUT OF DATE. " + 
                              "PLEASE GO TO THE APP STORE AND INSTALL THE LATEST VERSION OF THE GAME.";
            
            ActivateUpdatePopup(title, message);
        }
        else
        {
            // With no reminder due, boot carries on at once as if the popup had been dismissed.
            _resolver.ResumePipeline();
        }
    }

    void OnUpdateAccepted()
    {
        Application.OpenURL(ForcedUpdate.GetUpdateURL());
    }
    
    /// <summary>
    /// The count and the date are saved before the pipeline resumes, so the next launch's
    /// ShouldRemindAboutUpdate sees this rejection.
    /// </summary>
    void OnUpdateRejected()
    {
        _numRemindsRejected += 1;
        _lastRemindDate = Utils.GetCurrentLocalDateTime();
        
        StorageManagerCached.Write("DeprecatedUpdate.NumRemindsRejected", _numRemindsRejected);
        StorageManagerCached.Write("DeprecatedUpdate.LastRemindDate", _lastRemindDate);
        
        _resolver.ResumePipeline();
    }

    void OnFail(System.Exception exception)
    {
        string title = "INTERNET CONNECTION IS LOST";
        string message = "INTERNET CONNECTION IS REQUIRED TO PERFORM AN UPDATE. " + "PLEASE, CHECK YOUR INTERNET CONNECTION AND TRY AGAIN.";
        
        Debug.Log("Fail");
        Debug.Log("source:" + DynamicContent.AssetBundlesIndexInfo.source);
        // The flag starts true and is ANDed with "latest error is empty" for each bundle that has
        // no loaded AssetBundle. The first such bundle with a non-empty error clears it and ends
        // the loop. If every bundle has loaded, it stays true.
        bool haveErrorForAllBundles = true;
        foreach(AssetBundleInfo info in DynamicContent.AssetBundlesIndexInfo.assetBundleInfo)
        {
            if (info.assetBundle != null)
            {
                // current bundle download successfully
                continue;
            }
            if (!(haveErrorForAllBundles &= string.IsNullOrEmpty(info.downloadInfo.LatestError)))
            {
                // at least one bundle failed by reason that do not appear if not enought space
                break;
            }
            Debug.Log("Fail bundle");
        }
        // A true flag switches the texts to the NO SPACE message; otherwise the connection-lost
        // message shown above stays.
        if (haveErrorForAllBundles)
        {
            // all bundles failed by nosapce reason
            title = "NO SPACE";
            message = "MORE SPACE IS REQUIRED TO UNPACK ASSETS FOR A BETTER GAMEPLAY EXPERIENCE.";
        }
        
        ActivatePopup(title, message, Popup.CloseType.DESTROY, () => {
            // Reloading scene 0 restarts the boot, which retries the content update.
            Application.LoadLevel(0);
        });
    }
    
    /// <summary>
    /// Logs that the A/B content downloaded, then lets Boot continue loading.
    /// </summary>
    void OnSuccess()
    {
		Analytics.LogABTestingDownloaded();
        _boot.OnLoadComplete();
    }
}
