/*
 * Drives the settings and pause popup. Awake gathers the Help, Credits and About texts and finds
 * the text, slider and scroll list; Init must run after it, because it wraps this object in a
 * popup window and picks the opening tab. Tabs are OptionItem objects. SetItem selects one and
 * either shows a stored text inside the scroll list or instantiates that tab's own panel beside
 * it. In a mission the popup acts as a pause menu whose close delegate unpauses the world, unless
 * OnForfeitPressed and OnForfeit triggered a forfeit, which they signal through _isForfeited.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using static AJavaTools;
using Zenmetor.Plugins.AJavaTools_Private;

[RequireComponent(typeof(OptionsDevUnlock))]
public class Options : MonoBehaviour
{
    /// <summary>
    /// Set by OnForfeit, then read and reset by the in-mission close delegate, so a forfeit leaves
    /// the world paused.
    /// </summary>
    bool _isForfeited = false;
    OptionItem[] _items;
    UIScrollList _list;

    /// <summary>
    /// Panel instantiated by SetItem for a non-text tab; it is destroyed when any other tab is
    /// chosen.
    /// </summary>
    GameObject _activeObject = null;
    SpriteText _text;
    GameObject _slider;

    /// <summary>
    /// Keys are tab button names without the "Button" suffix, so SetItem looks up "AboutButton" as
    /// "About".
    /// </summary>
    Dictionary<string, string> _texts = new Dictionary<string, string>();
    Action<bool> _onWindowClosed;

    public void Awake()
    {
        // Once the dev unlock fires, the About text is rebuilt with developer build info.
        GetComponent<OptionsDevUnlock>().UnlockedEvent += () => SetAboutText(true);

        string helpText = Zenmetor.Localization.Strings.GetString("IDS_HELP");
               
        _texts["Help"] = helpText;
        _texts["Credits"] = Zenmetor.Localization.Strings.GetString("IDS_CREDITS");
        SetAboutText(false);
        
        _text = Utils.FindComponent<SpriteText>(gameObject, "Text");
        _text.gameObject.active = false;
        _slider = Utils.FindObject(gameObject, "Slider");
        _list = Utils.FindComponent<UIScrollList>(transform, "List");
    }   

    void SetAboutText(bool devInfo)
    {
        // The About text is the localized version line, then the plugin licenses, then the build
        // info selected by devInfo.
        string aboutString = String.Format(Zenmetor.Localization.Strings.GetString("IDS_ABOUT"), GameInfo.GetVersionName());
        aboutString += "\n" + Licensing.GetPluginsLicenses();
        _texts["About"] = aboutString + BuildInfoText.Get(devInfo);
    }

    public void Init()
    {
        Init(null);
    }

    public void Init(Action<bool> onWindowClosed)
    {        
        // True only in a mission outside the tutorial; it selects the Pause title and makes the
        // Objective tab the opening one.
        bool isInMission = GUIUtils.IsInMission && !Singleton.Tutorial.InProgress;
        var title = isInMission ? Zenmetor.Localization.Strings.GetString("PAUSE") : Zenmetor.Localization.Strings.GetString("SETTINGS");
        // This object becomes the popup's content, and the OK button hooked below closes it.
        var options = PopupsManager.CreatePopupWindow(String.Empty, gameObject, false);
        options.RemoveCloseButton();
        _onWindowClosed = onWindowClosed;

        if (GUIUtils.IsInMission)
        {
            options.RemoveOKButton();
            // Runs on every close in a mission: it unpauses the world only if no forfeit happened,
            // clears the flag for the next opening and passes false to the caller's callback.
            options.AddOnCloseDelegate(() =>
                    {
                        if(!_isForfeited)
                        {
                            World.IsPaused = false;
                        }

                        _isForfeited = false; 
                        if(_onWindowClosed != null)
                        {
                            _onWindowClosed(false);
                        }
                    } );
            options.RemoveCurrency();

            if(Singleton.Tutorial.InProgress == true)
            {
                // Forfeiting is not offered during the tutorial, so the button is hidden rather
                // than hooked.
                Utils.FindObject(gameObject, "ForfeitButton").SetActiveRecursively(false);
            }
            else
            {
                GUIUtils.HookButton(Utils.FindComponent<UIButton>(transform, "ForfeitButton"), OnForfeitPressed);
            }
        }

        var buttonsContainerName = isInMission ? "ButtonsSettings" : "ButtonsPause"; 
        var buttonsContainer = Utils.FindTransform(transform, buttonsContainerName);
        buttonsContainer.gameObject.SetActiveRecursively(false);

        Utils.FindComponent<SpriteText>(transform, "TitleText").Text = title;
        GUIUtils.HookButton(Utils.FindComponent<UIButton>(transform, "OKButton"), options.Close);
        
        // FindObjectsOfType searches the whole scene for active OptionItem objects, so _items
        // holds every such tab, not only this object's children.
        _items = FindObjectsOfType(typeof(OptionItem)) as OptionItem[];
        foreach (OptionItem item in _items)
        {
            // Opens on the Objective tab in a mission outside the tutorial, otherwise on the
            // Settings tab; if no item has that name, no tab is selected.
            var itemName = (isInMission && !Singleton.Tutorial.InProgress) ? "ObjectiveButton" : "SettingsButton"; 
            if (item.name == itemName)
            {
                SetItem(item);
                break;
            }
        }

        OptionsPrivacy[] privacyOptions = FindObjectsOfType(typeof(OptionsPrivacy)) as OptionsPrivacy[];
        foreach (OptionsPrivacy privacyOption in privacyOptions)
        {
            privacyOption.GoPrivacy();
        }

        // Cached storage is flushed whenever the popup closes, in or out of a mission.
        options.AddOnCloseDelegate(StorageManagerCached.Flush);
    }

    void OnForfeitPressed()
    {
        // Non-endless and special endless missions forfeit at once; plain endless ones first show
        // a warning about losing progress.
        if(!Singleton.MissionManager.ActiveMission.IsEndless || Singleton.MissionManager.ActiveMission.IsEndlessSpecial)
        {
            OnForfeit();
            return;
        }

        GameObject content = Utils.LoadAndInstantiateFromAssetBundles("Assets/GUI/Prefabs/Endless/ProgressLosingWarning.prefab");
        var popup = PopupsManager.CreatePopupWindow(Zenmetor.Localization.Strings.GetString("WARNING"), content, true);
        popup.RemoveCloseButton();
        popup.RemoveCurrency();

        string missionType = string.Empty;
        // An endless type not listed here leaves the mission name empty in the warning text.
        switch(Singleton.MissionManager.ActiveMission.EndlessType)
        {
        case EndLessMissionType.Sniper:
            missionType = Zenmetor.Localization.Strings.GetString("Sniper");
            break;
        case EndLessMissionType.Ground:
            missionType = Zenmetor.Localization.Strings.GetString("Assault");
            break;
        case EndLessMissionType.Combined:
            missionType = Zenmetor.Localization.Strings.GetString("Combined");
            break;
        }

        var warningText = Utils.FindComponent<SpriteText>(content, "Warning");
        warningText.Text = Zenmetor.Localization.Strings.GetStringFormat("PROGRESS_LOSING_WARNING_ID", missionType);

        var back = Utils.FindComponent<UIButton>(content, "BackButton");
        GUIUtils.HookButton(back, popup.Close);

        var ok = Utils.FindComponent<UIButton>(content, "OKButton");
        // Confirming forfeits the mission, while Back only closes the warning.
        GUIUtils.HookButton(ok, OnForfeit);
    }

    void OnForfeit()
    {
        _isForfeited = true;
        // Sound effects are muted and the objective is marked forfeited; the world stays paused
        // because the close delegate checks the flag.
        World.Instance.MainCameraScriptObject.SetSoundEffectsEnabled(false);
        Singleton.Objective.SetObjectiveResult(ObjectiveResult.FORFEITED);
    }

    void OnDestroy()
    {
        _onWindowClosed = null;
        if (_list != null)
        {
            _list.ClearList(true);
        }
    }

    /// <summary>
    /// Selects the given tab and deselects every other entry in _items by reference; if item is not
    /// in _items, all are deselected and the content stays as it was.
    /// </summary>
    public void SetItem(OptionItem item)
    {
        foreach (OptionItem i in _items)
        {
            bool show = object.ReferenceEquals(i, item);
            i.SetSelected(show);

            if (show)
            {
                // Removes the previous non-text tab's panel, whatever tab replaces it.
                if (_activeObject != null)
                {
                    DestroyImmediate(_activeObject);
                }

                // The text object is wrapped as the list's single item only the first time, so
                // later text tabs reuse it by changing its text.
                if (_list.Count == 0)
                {
                    UIListItemContainer container = _text.gameObject.AddComponent<UIListItemContainer>();
                    container.ScanChildren();
                    _list.AddItem(container);
                }

                switch (i.name)
                {
                    case "HelpButton":
                    case "CreditsButton":
                    case "AboutButton":
                        _list.ScrollListTo(0.0F);
                        // Maps the button name to its _texts key, so "CreditsButton" becomes
                        // "Credits".
                        string textKey = i.name.Replace("Button", String.Empty);

                        _text.Text = _texts[textKey];
                        _slider.SetActiveRecursively(true);

                        _list.UpdateCamera();
                        GUIUtils.SetToVisibleLayer(_list);
                        break;
                    // Privacy clicks are handled by OptionsPrivacy, hooked in Init, so nothing is
                    // shown here.
                    case "PrivacyButton": break;
                    default:
                        _text.Text = String.Empty;

                        GameObject objectToInstantiate = i.ObjectToShow;
                        _activeObject = Instantiate(objectToInstantiate) as GameObject;

                        // The panel sits beside the scroll list, under the same parent and at that
                        // parent's origin, and the text slider is hidden.
                        _activeObject.transform.parent = _list.transform.parent;
                        _activeObject.transform.localPosition = Vector3.zero;

                        _slider.SetActiveRecursively(false);
                        GUIUtils.SetToVisibleLayer(_activeObject);
                        break;
                }                
            }
        }
    }
}
