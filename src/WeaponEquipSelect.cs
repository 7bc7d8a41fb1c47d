/*
 * A popup that puts one chosen weapon into the player's primary or backup slot. Init stores that
 * weapon, shows the weapon currently in each slot on its plate and wires each slot's select
 * button. Choosing a slot, or pressing cancel, ends by calling ClosePopupDelegate. If the opener
 * never sets that delegate, the popup does not close.
 */
using System;
using UnityEngine;

public class WeaponEquipSelect : MonoBehaviour
{
    public Action ClosePopupDelegate;

    private Weapon _weapon;

    public void Init(Weapon weapon)
    {
        _weapon = weapon;

        HookSlot("PrimaryItem", EquipAsPrimary, Singleton.Player.PrimaryWeapon);
        HookSlot("BackupItem", EquipAsBackup, Singleton.Player.SecondaryWeapon);

        UIButton cancel = Utils.FindComponent<UIButton>(transform, "CancelButton");
        if (cancel != null)
        {
            GUIUtils.HookButton(cancel, Close);
        }
    }

    /// <summary>
    /// A missing child object is skipped without error. An empty slot leaves its plate as it was
    /// rather than clearing it.
    /// </summary>
    private void HookSlot(string slotName, Action onSelect, Weapon current)
    {
        Transform slot = Utils.FindTransform(transform, slotName);
        if (slot == null)
        {
            return;
        }
        InventoryStoreFrontItemPlate plate = slot.GetComponent<InventoryStoreFrontItemPlate>();
        if (plate != null && current != null)
        {
            plate.Init(current, false, false);
        }
        UIButton button = Utils.FindComponent<UIButton>(slot, "SelectButton");
        if (button != null)
        {
            GUIUtils.HookButton(button, onSelect);
        }
    }

    public void EquipAsPrimary()
    {
        Singleton.Player.PrimaryWeapon = _weapon;
        Close();
    }

    public void EquipAsBackup()
    {
        Singleton.Player.SecondaryWeapon = _weapon;
        Close();
    }

    private void Close()
    {
        if (ClosePopupDelegate != null)
        {
            ClosePopupDelegate();
        }
    }
}
