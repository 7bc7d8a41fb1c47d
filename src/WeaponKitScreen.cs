/*
 * A screen showing the player's primary and backup weapons, each with a button that switches to
 * the store filtered to that slot's weapon group. While shown, it listens to the player's
 * weapon-change events and redraws the matching slot. OnHide removes those handlers, so every show
 * needs a matching hide or the handlers are added more than once.
 */
using UnityEngine;
using Zenmetor.Localization;

public class WeaponKitScreen : ScreenBase
{
    public const string PRIMARY_GROUP = "automatic";
    public const string BACKUP_GROUP = "sniper_rifle";

    public override string Name
    {
        get { return Strings.GetString("WEAPON KIT"); }
    }

    public static void AdjustStoreScreenForPrimary(ScreenBase storeScreen)
    {
        AdjustStoreScreen(storeScreen, PRIMARY_GROUP);
    }

    public static void AdjustStoreScreenForBackup(ScreenBase storeScreen)
    {
        AdjustStoreScreen(storeScreen, BACKUP_GROUP);
    }

    /// <summary>
    /// Receives the screen being switched to, and only a StoreScreen is adjusted; any other screen
    /// type is ignored. Init gets the group id, such as "sniper_rifle" for the backup slot, before
    /// the combo request.
    /// </summary>
    private static void AdjustStoreScreen(ScreenBase screen, string groupId)
    {
        StoreScreen storeScreen = screen as StoreScreen;
        if (storeScreen == null)
        {
            return;
        }
        storeScreen.Init(groupId);
        storeScreen.RequestCombo(false);
    }

    protected override void OnShow()
    {
        Singleton.Player.OnPrimaryWeaponChanged += UpdatePrimary;
        Singleton.Player.OnSecondaryWeaponChanged += UpdateBackup;
        InitSlot(true);
        InitSlot(false);
    }

    protected override void OnHide()
    {
        Singleton.Player.OnPrimaryWeaponChanged -= UpdatePrimary;
        Singleton.Player.OnSecondaryWeaponChanged -= UpdateBackup;
    }

    private void UpdatePrimary()
    {
        InitSlot(true);
    }

    private void UpdateBackup()
    {
        InitSlot(false);
    }

    /// <summary>
    /// Runs on show and after every weapon change, and the change button is hooked again on each
    /// run. The backup slot is the child named SecondaryItem here, while the equip popup uses
    /// BackupItem.
    /// </summary>
    private void InitSlot(bool isPrimary)
    {
        Transform slot = Utils.FindTransform(transform, isPrimary ? "PrimaryItem" : "SecondaryItem");
        if (slot == null)
        {
            return;
        }
        InventoryStoreFrontItemPlate plate = slot.GetComponent<InventoryStoreFrontItemPlate>();
        if (plate != null)
        {
            plate.Init(isPrimary ? Singleton.Player.PrimaryWeapon : Singleton.Player.SecondaryWeapon, false, false);
        }
        UIButton changeButton = Utils.FindComponent<UIButton>(slot, "ChangeButton");
        if (changeButton != null)
        {
            if (isPrimary)
            {
                GUIUtils.HookScreenSwitchButton<StoreScreen>(changeButton, AdjustStoreScreenForPrimary);
            }
            else
            {
                GUIUtils.HookScreenSwitchButton<StoreScreen>(changeButton, AdjustStoreScreenForBackup);
            }
        }
    }
}
