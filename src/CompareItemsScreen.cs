/*
 * Shows two weapons side by side: the tapped shop item or weapon on the left, and one of the
 * player's equipped weapons on the right. OnShow picks both weapons, then InitSide fills each
 * side's item plate, power and parameters widgets, found by child name. Finally each side's
 * parameters are told to compare against the other weapon. TappedWeapon or TappedWeaponItem should
 * be set before the screen is shown; if neither is set, the player's primary weapon goes on the
 * left.
 */
using UnityEngine;
using Zenmetor.Localization;

public class CompareItemsScreen : ScreenBase
{
    public Weapon TappedWeapon { get; set; }
    public WeaponShopItem TappedWeaponItem { get; set; }

    public Weapon LeftWeapon { get; private set; }
    public Weapon RightWeapon { get; private set; }

    public override string Name
    {
        get { return Strings.GetString("COMPARE"); }
    }

    protected override void OnShow()
    {
        LeftWeapon = TappedWeaponItem != null ? TappedWeaponItem.Weapon : TappedWeapon;
        if (LeftWeapon == null)
        {
            LeftWeapon = Singleton.Player.PrimaryWeapon;
        }

        // A sniper is set against the secondary slot and anything else against the primary slot.
        // If that slot holds the left weapon itself, the other slot is used instead, so opening
        // with the equipped primary compares it to the secondary.
        Weapon sameSlot = LeftWeapon.IsSniper ? Singleton.Player.SecondaryWeapon : Singleton.Player.PrimaryWeapon;
        Weapon otherSlot = LeftWeapon.IsSniper ? Singleton.Player.PrimaryWeapon : Singleton.Player.SecondaryWeapon;
        RightWeapon = sameSlot != LeftWeapon ? sameSlot : otherSlot;

        ParametersHandler left = InitSide("LeftItem", LeftWeapon, TappedWeaponItem);
        ParametersHandler right = InitSide("RightItem", RightWeapon, null);
        // InitSide returns null when a side or its weapon is missing, and then no comparison is
        // drawn.
        if (left != null && right != null)
        {
            left.CompareWith(RightWeapon);
            right.CompareWith(LeftWeapon);
        }
    }

    /// <summary>
    /// Returns the side's ParametersHandler, or null when the side transform is missing or weapon
    /// is null. A given shop item initialises the plate instead of the bare weapon, and the power
    /// widget is optional.
    /// </summary>
    private ParametersHandler InitSide(string sideName, Weapon weapon, WeaponShopItem item)
    {
        Transform side = Utils.FindTransform(transform, sideName);
        if (side == null || weapon == null)
        {
            return null;
        }
        InventoryStoreFrontItemPlate plate = side.GetComponent<InventoryStoreFrontItemPlate>();
        if (plate != null)
        {
            if (item != null)
            {
                plate.Init(item, false, false);
            }
            else
            {
                plate.Init(weapon, false, false);
            }
        }
        PowerHandler power = Utils.FindComponent<PowerHandler>(side, "Power");
        if (power != null)
        {
            power.Init(weapon);
        }
        ParametersHandler parameters = Utils.FindComponent<ParametersHandler>(side, "Parameters");
        parameters.Init(weapon);
        return parameters;
    }
}
