/*
 * Owns GUI screens as children of one singleton object and navigates between them with a back
 * stack. Screens are found in a cache or among children by type name, and are otherwise
 * instantiated from a prefab named after the type. InitScreen resets the stack to a single back
 * screen, SwitchScreen pushes the current screen, and Back pops to the most recent screen still
 * alive. For example, InitScreen<MissionsScreen>() leaves history [Safehouse], and
 * SwitchScreen<StoreScreen> then makes it [Safehouse, Missions].
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScreensManager : MonoBehaviour
{
    private const string SCREENS_PATH = "Assets/GUI/Prefabs/Screens/";
    private const string COMMON_GUI_NAME = "CommonGUI";
    private const string BACK_BUTTON_NAME = "BackButton";

    private static ScreensManager _instance;

    public static ScreensManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("ScreensManager").AddComponent<ScreensManager>();
            }
            return _instance;
        }
    }

    private readonly List<ScreenBase> _screens = new List<ScreenBase>();
    private readonly Stack<ScreenBase> _history = new Stack<ScreenBase>();

    public ScreenBase CurrentScreen { get; private set; }

    /// <summary>
    /// A manager placed in the scene takes the singleton slot here. For one created by Instance,
    /// AddComponent runs Awake immediately.
    /// </summary>
    void Awake()
    {
        _instance = this;
    }

    public void AddCommonGUI()
    {
        GameObject commonGUI = Utils.LoadAndInstantiateFromAssetBundles(SCREENS_PATH + COMMON_GUI_NAME + ".prefab");
        commonGUI.name = COMMON_GUI_NAME;
        commonGUI.transform.parent = transform;
        commonGUI.transform.localPosition = Vector3.zero;
        GUIUtils.HookButton(Utils.FindComponent<UIButton>(commonGUI, BACK_BUTTON_NAME), Back);
    }

    void Update()
    {
        if (CurrentScreen != null)
        {
            CurrentScreen.UpdateScreen();
        }
    }

    public T FindScreen<T>() where T : ScreenBase
    {
        // Destroyed screens compare equal to null in Unity and are purged before the cache is
        // searched.
        _screens.RemoveAll(s => s == null);
        foreach (ScreenBase screen in _screens)
        {
            T result = screen as T;
            if (result != null)
            {
                return result;
            }
        }

        for (int i = 0; i < transform.childCount; ++i)
        {
            // Children are matched by component type name, and the first match is cached.
            T result = transform.GetChild(i).GetComponent(typeof(T).Name) as T;
            if (result != null)
            {
                _screens.Add(result);
                return result;
            }
        }
        return null;
    }

    public void InitScreen<T>() where T : ScreenBase
    {
        InitScreen<T>(null);
    }

    public void InitScreen<T>(Action<ScreenBase> onInit) where T : ScreenBase
    {
        InitScreen<T, SafehouseScreen>(onInit);
    }

    public void InitScreen<T, TBack>() where T : ScreenBase where TBack : ScreenBase
    {
        InitScreen<T, TBack>(null);
    }

    private void InitScreen<T, TBack>(Action<ScreenBase> onInit) where T : ScreenBase where TBack : ScreenBase
    {
        // Any earlier navigation is discarded. The back screen becomes the only entry, and nothing
        // is pushed when T is the back screen itself.
        _history.Clear();
        ScreenBase back = GetOrCreateScreen<TBack>();
        ScreenBase screen = GetOrCreateScreen<T>();
        if (back != screen)
        {
            // Show hides the current screen later, so only a different back screen needs hiding
            // here.
            if (back != CurrentScreen)
            {
                back.HideScreen();
            }
            _history.Push(back);
        }
        Show(screen, onInit);
    }

    public void SwitchScreen<T>(Action<ScreenBase> onSwitch) where T : ScreenBase
    {
        ScreenBase next = GetOrCreateScreen<T>();
        if (CurrentScreen != null && CurrentScreen != next)
        {
            _history.Push(CurrentScreen);
        }
        Show(next, onSwitch);
    }

    public void Back()
    {
        while (_history.Count > 0)
        {
            ScreenBase previous = _history.Pop();
            // Entries whose screens were destroyed are dropped, and Back does nothing on an empty
            // stack.
            if (previous != null)
            {
                Show(previous, null);
                return;
            }
        }
    }

    private void Show(ScreenBase screen, Action<ScreenBase> onShow)
    {
        if (CurrentScreen != null && CurrentScreen != screen)
        {
            CurrentScreen.HideScreen();
        }
        CurrentScreen = screen;

        if (onShow != null)
        {
            onShow(screen);
        }
        screen.ShowScreen();
    }

    private T GetOrCreateScreen<T>() where T : ScreenBase
    {
        T screen = FindScreen<T>();
        if (screen != null)
        {
            return screen;
        }

        // The prefab must live under SCREENS_PATH and carry the type's name, for example
        // MissionsScreen.prefab.
        GameObject screenObject = Utils.LoadAndInstantiateFromAssetBundles(SCREENS_PATH + typeof(T).Name + ".prefab");
        screenObject.name = typeof(T).Name;
        screenObject.transform.parent = transform;
        screenObject.transform.localPosition = Vector3.zero;
        screenObject.layer = gameObject.layer;
        screen = screenObject.GetComponent<T>() ?? screenObject.AddComponent<T>();
        _screens.Add(screen);
        return screen;
    }
}
