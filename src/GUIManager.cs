/*
 * Root of the menu GUI scene, exposed through the static Instance. Awake reparents the
 * ScreensManager under it and adds the common GUI. Start runs a one-shot initialization action
 * left in Singleton, or else opens SafehouseScreen when no screen is showing, and then raises
 * OtOffer's GUI-loaded event. While NeedCheckForNewContentAvailable is set, Update calls
 * SafehouseScreen.ResetNewIcons at most once per second of real time.
 */
using System;
using UnityEngine;

public class GUIManager : MonoBehaviour
{
    private const float NEW_CONTENT_CHECK_PERIOD_SEC = 1.0f;

    public static GUIManager Instance { get; private set; }

    public static bool NeedCheckForNewContentAvailable { get; set; }

    public AudioClip OnBuySound;
    public AudioClip OnEquipSound;

    private float _nextNewContentCheckTime;

    static GUIManager()
    {
        NeedCheckForNewContentAvailable = true;
    }

    void Awake()
    {
        Instance = this;

        ScreensManager screens = ScreensManager.Instance;
        screens.transform.parent = transform;
        screens.transform.localPosition = Vector3.zero;
        screens.gameObject.layer = gameObject.layer;
        screens.AddCommonGUI();
    }

    void Start()
    {
        Action initialization = Singleton.GUIInitializationAction;
        // Clearing the field before running makes the action run only once, even if a later
        // GUIManager starts.
        Singleton.GUIInitializationAction = null;

        if (initialization != null)
        {
            initialization();
        }
        else if (ScreensManager.Instance.CurrentScreen == null)
        {
            ScreensManager.Instance.InitScreen<SafehouseScreen>();
        }
        OtOffer.RaiseGUILoaded();
    }

    void Update()
    {
        if (!NeedCheckForNewContentAvailable || Time.realtimeSinceStartup < _nextNewContentCheckTime)
        {
            return;
        }
        _nextNewContentCheckTime = Time.realtimeSinceStartup + NEW_CONTENT_CHECK_PERIOD_SEC;
        SafehouseScreen.ResetNewIcons();
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
