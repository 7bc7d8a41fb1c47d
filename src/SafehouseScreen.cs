/*
 * Main hub screen. When shown, it refreshes the challenges new-marker, wires the options,
 * missions, endless, challenges and store buttons, and may reveal a Facebook chat button. A static
 * reference to the live instance lets static callers update the screen from elsewhere. A static
 * flag remembers that chat is available across instances, so ShowFacebookChat works whether or not
 * the screen currently exists.
 */
using UnityEngine;
using Zenmetor.Localization;

public class SafehouseScreen : ScreenBase
{
    private const string CHALLENGES_NEW_ICON = "ChallengesNewIcon";
    private const string FACEBOOK_CHAT_BUTTON = "FacebookChatButton";
    private const string FACEBOOK_LOGGED_IN_KEY = "Facebook.WasLoggedIn";
    private const string OPTIONS_BUTTON = "OptionsButton";
    private const string MISSIONS_BUTTON = "MissionsButton";
    private const string KILLING_SPREE_BUTTON = "KillingSpreeButton";
    private const string CHALLENGES_BUTTON = "ChallengesButton";
    private const string STORE_BUTTON = "StoreButton";
    private const string OPTIONS_PREFAB_PATH = "Assets/GUI/Prefabs/Options/Settings.prefab";

    private static SafehouseScreen _instance;
    private static bool _isFacebookChatAvailable;

    public override string Name
    {
        get { return Strings.GetString("SAFEHOUSE"); }
    }

    public override BottomType Bottom
    {
        get { return BottomType.HEAVY; }
    }

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Clears the static reference only if it still points here, so a newer instance that set
    /// itself in its own Awake is not lost.
    /// </summary>
    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    protected override void OnShow()
    {
        ResetNewIcons();
        GUIUtils.HookButton(Utils.FindComponent<UIButton>(transform, OPTIONS_BUTTON), ShowOptions);
        GUIUtils.HookScreenSwitchButton<MissionsScreen>(Utils.FindComponent<UIButton>(transform, MISSIONS_BUTTON));
        GUIUtils.HookScreenSwitchButton<EndlessScreen>(Utils.FindComponent<UIButton>(transform, KILLING_SPREE_BUTTON));
        GUIUtils.HookScreenSwitchButton<ChallengesScreen>(Utils.FindComponent<UIButton>(transform, CHALLENGES_BUTTON));
        GUIUtils.HookScreenSwitchButton<StoreScreen>(Utils.FindComponent<UIButton>(transform, STORE_BUTTON));
        FacebookManager.CheckRewardForFirstLogin();
        // Chat shows if it was enabled earlier in this session or if the stored boolean under
        // FACEBOOK_LOGGED_IN_KEY is true.
        if (_isFacebookChatAvailable || StorageHelper.ReadBool(FACEBOOK_LOGGED_IN_KEY, false))
        {
            ShowFacebookChat();
        }
    }

    public static void ShowOptions()
    {
        // Each call instantiates a new copy of the options prefab and initializes it.
        Utils.LoadAndInstantiateFromAssetBundles(OPTIONS_PREFAB_PATH).GetComponent<Options>().Init();
    }

    public static void ResetNewIcons()
    {
        if (_instance == null)
        {
            return;
        }

        Transform newIcon = FindChildRecursive(_instance.transform, CHALLENGES_NEW_ICON);
        if (newIcon != null)
        {
            // The marker is visible only while at least one new challenge exists.
            newIcon.gameObject.SetActiveRecursively(ChallengesScreen.GetNewChallenges().Count > 0);
        }
    }

    public static void ShowFacebookChat()
    {
        // The flag is set before the instance check, so a later OnShow shows the button even if no
        // screen exists now.
        _isFacebookChatAvailable = true;
        if (_instance == null)
        {
            return;
        }

        Transform chatButton = FindChildRecursive(_instance.transform, FACEBOOK_CHAT_BUTTON);
        if (chatButton == null)
        {
            return;
        }
        chatButton.gameObject.SetActiveRecursively(true);
        GUIUtils.HookButton(chatButton.GetComponent<UIButton>(), FacebookManager.Chat);
    }

    /// <summary>
    /// Depth-first, pre-order search that returns the first descendant with the exact name, or
    /// null. The parent itself is not tested.
    /// </summary>
    private static Transform FindChildRecursive(Transform parent, string childName)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform child = parent.GetChild(i);
            if (child.name == childName)
            {
                return child;
            }
            Transform found = FindChildRecursive(child, childName);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
