/*
 * Lets the player save game data to the cloud or load it back, through a chain of popups. A static
 * entry point attaches this component to a new child object, and Start checks iCloud support and
 * availability before offering the Save/Load window. Each tap closes the current popup and, if the
 * network is reachable, opens a confirmation. On confirm, a non-dismissable loading popup is
 * shown. Saving then flushes cached storage and uploads its bytes through PlayGameServices.
 * Loading hands off to a coroutine on Singleton.Instance.
 */
using UnityEngine;
using Zenmetor.Plugins.ASocial;

public class ICloudPopup : MonoBehaviour 
{
	private ICloud iCloud;
	/// <summary>
	/// Each popup field holds the most recently opened window so that a later handler can close it.
	/// </summary>
	private PopupWindow _saveLoadPopup = null;
	private PopupWindow _okCancelPopup = null;
	private PopupWindow _loadingPopup = null;
	
	/// <summary>
	/// Returns right away; the flow itself starts in Start, which Unity calls on the new component
	/// before its first Update.
	/// </summary>
	public static void OnICloudIconTapped(Transform parent)
	{
		var go       = new GameObject("iCloudObject");
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		
        go.AddComponent<ICloudPopup>();
	}

	void Start()
	{
		iCloud = new ICloud();
		
		string caption = string.Empty;
		string message = string.Empty; 
		
		// Support is checked before availability, so an unsupported device only ever sees the
		// unsupported message.
		if (!iCloud.IsSupported)
		{
			caption = Zenmetor.Localization.Strings.GetString("iCloudIsUnsupported(title)");
			message = Zenmetor.Localization.Strings.GetString("iCloudIsUnsupported(text)");
			
			PopupsManager.CreateOKPopupWindow(caption, message, null);
			return;
		}
		
		if (!iCloud.IsAvailable)
		{	
			caption = Zenmetor.Localization.Strings.GetString("iCloudIsNotAvailable(title)");
			message = Zenmetor.Localization.Strings.GetString("iCloudIsNotAvailable(text)");
			PopupsManager.CreateOKPopupWindow(caption, message, null);
			return;
		}
		
		CreateSaveLoadPopup();
	}
	
	void Update()
	{
		// The ICloud instance is pumped every frame; Update only runs after Start has assigned it.
		iCloud.Update();
	}
	
	private void OnRemoteFileFindComplete(string filename, string remotePath, bool success)
	{
		// On failure an error popup is shown; on success the Save/Load window is reopened.
		if (!success)
		{
			string caption = Zenmetor.Localization.Strings.GetString("iCloud_mistake(title)");
            string message = Zenmetor.Localization.Strings.GetString("iCloud_mistake(text)");
			PopupsManager.CreateOKPopupWindow(caption, message, null);
			return;
		}
		
		CreateSaveLoadPopup();
	}
	
	private void CreateSaveLoadPopup()
	{
		var go = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/ICloud/ICloudWindow.prefab" );
		
		var saveButton = Utils.FindComponent<UIButton>( go, "SaveButton" );
		var loadButton = Utils.FindComponent<UIButton>( go, "LoadButton" );
		
		_saveLoadPopup = PopupsManager.CreatePopupWindow( Zenmetor.Localization.Strings.GetString("Cloud"), go, true );
		
		GUIUtils.HookButton( saveButton, OnSaveButtonTapped );
		GUIUtils.HookButton( loadButton, OnLoadButtonTapped );
	}
	
	private void OnSaveButtonTapped()
	{
		// The choice window is closed before the network check, so with no network the player is
		// left with only the no-network popup.
		_saveLoadPopup.Close();
		
		if (!Utils.IsNetworkReachable())
		{
			GUIUtils.CreateNoNetworkPopup();
			return;
		}
		
		string caption = Zenmetor.Localization.Strings.GetString("iCloud_confirmationForSave(title)");
		string message = Zenmetor.Localization.Strings.GetString("iCloud_confirmationForSave(text)");
		
		CreateOkCancelPopup(caption, message, OnSaveConfirmed);
	}
	
	private void OnLoadButtonTapped()
	{
		_saveLoadPopup.Close();
		
		if (!Utils.IsNetworkReachable())
		{
			GUIUtils.CreateNoNetworkPopup();
			return;
		}
		
		string caption = Zenmetor.Localization.Strings.GetString("iCloud_confirmationForLoad(title)");
		string message = Zenmetor.Localization.Strings.GetString("iCloud_confirmationForLoad(text)");
		
		CreateOkCancelPopup(caption, message, OnLoadConfirmed);
	}
	
	private void OnSaveConfirmed()
	{
		Analytics.ICloudSavePressed();
		
		// Closing the confirmation and opening the loading popup happen before the save call,
		// because the save result is handled synchronously on the next lines.
		_okCancelPopup.Close();
		
		string caption = Zenmetor.Localization.Strings.GetString("iCloud_waitingForSave(title)");
		string message = Zenmetor.Localization.Strings.GetString("iCloud_waitingForSave(text)");
		CreateLoadingPopup(caption, message);

		// Cached storage is flushed before its byte array is taken for upload.
		StorageManagerCached.Flush();

		bool saved = PlayGameServices.SaveToCloud(StorageManagerCached.getByteArray());

		OnSaveComplete("save", saved);
	}
	
	private void OnLoadConfirmed()
	{
		Analytics.ICloudLoadPressed();
		
		_okCancelPopup.Close();
		
		string caption = Zenmetor.Localization.Strings.GetString("iCloud_waitingForLoad(title)");
		string message = Zenmetor.Localization.Strings.GetString("iCloud_waitingForLoad(text)");
		CreateLoadingPopup(caption, message);
		
        OnLoadComplete( null, null );
	}
	
	private void OnSaveComplete(string filename, bool success)
	{
		// Closes the loading popup opened in OnSaveConfirmed, then reports the success or failure
		// of the save.
		_loadingPopup.Close();
		
		string caption = success ? Zenmetor.Localization.Strings.GetString("iCloudSaveSuccess(title)") : Zenmetor.Localization.Strings.GetString("iCloudSaveFailed(title)");
		string message = success ? Zenmetor.Localization.Strings.GetString("iCloudSaveSuccess(text)") : Zenmetor.Localization.Strings.GetString("iCloudSaveFailed(text)");
		PopupsManager.CreateOKPopupWindow(caption, message, null);
	}
	
	private void OnLoadComplete( string filename, byte[] data )
	{
        // Ignores both arguments; the load runs in a coroutine on Singleton.Instance with the
        // argument 10 and its LoadICloudResult callback.
        StartCoroutine(Singleton.Instance.LoadFromICloud(10, Singleton.Instance.LoadICloudResult));
	}
	
	private void CreateOkCancelPopup(string title, string message, System.Action onOk)
	{
		var go = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/Common/OkCancel.prefab" );
		
        _okCancelPopup = PopupsManager.CreatePopupWindow( title, message, go, null, true);
		// The prefab supplies its own OK and Cancel buttons, so the window's default OK button is
		// removed.
		_okCancelPopup.RemoveOKButton();
		
		var okButton = Utils.FindComponent<UIButton>( go, "OkButton" );
		var cancelButton = Utils.FindComponent<UIButton>( go, "CancelButton" );
		
		GUIUtils.HookButton( okButton, onOk );
        // Cancel is bound to the Close method of the popup that was just created.
        GUIUtils.HookButton( cancelButton, _okCancelPopup.Close );
	}
	
	private void CreateLoadingPopup(string title, string message)
	{
		var go = Utils.LoadAndInstantiateFromAssetBundles( "Assets/GUI/Prefabs/Store/Loading.prefab" );
        _loadingPopup = PopupsManager.CreatePopupWindow(title, message, go, null, true);
		// With both buttons removed, the player cannot dismiss the loading popup; code must close
		// it through _loadingPopup.
		_loadingPopup.RemoveCloseButton();
		_loadingPopup.RemoveOKButton();
	}
    
    private void ResetGame()
    {
        StorageManagerCached.Reload();
        Singleton.Instance.MainReset();
    }
}
