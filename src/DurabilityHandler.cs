/*
 * Draws a fill bar whose width is its starting width times a durability value, and hides the whole
 * object at zero or below. The value comes from a melee or armour item, refreshed after each
 * purchase, or from a fixed number.
 */
using UnityEngine;

public class DurabilityHandler : MonoBehaviour
{
    private MeleeWeaponItem         _meleeWeaponItem;
    private ArmorShopItem           _armorShopItem;

    private PackedSprite _durabilityBar;
    
    private float _durability;
    private float _maxFillBarWidth;
    
    void Awake()
    {
        _durabilityBar          = Utils.FindComponent<PackedSprite>(transform, "Fill", true);
        // Full width captured once in Awake. Every later size scales from it.
        _maxFillBarWidth    = _durabilityBar.width;
    }
    
    public void Init(InventoryShopItem item)
    {
        _meleeWeaponItem 	= item as MeleeWeaponItem;        
        _armorShopItem 		= item as ArmorShopItem;
        
        if (_meleeWeaponItem != null)
        {
            // Only the first matching type is subscribed, and OnDestroy checks the same order.
            _meleeWeaponItem.AddOnPurchaseAction(ShowDurability);
        }
        else if (_armorShopItem != null)
        {
            _armorShopItem.AddOnPurchaseAction(ShowDurability);
        }
        
        // Unpurchased items start hidden until the purchase callback shows the bar.
        if (!item.IsPurchaised())
        {
            gameObject.SetActiveRecursively(false);
        }
        else
        {        
            ShowDurability(item.id);
        }
    }
    
    /// <summary>
    /// On a handler with no item, ShowDurability keeps this value instead of reading one.
    /// </summary>
    public void Init(float durability)
    {
        _durability = durability;
        ShowDurability(string.Empty);
    }
    
    private void ShowDurability(string id)
    {
        if (_meleeWeaponItem != null)
        {
            _durability = _meleeWeaponItem.Durability;
        }
        else if (_armorShopItem != null)
        {
            _durability = _armorShopItem.Durability;
        }
        
        if (_durability <= 0)
        {
            gameObject.SetActiveRecursively(false);            
        }
        else
        {
            gameObject.SetActiveRecursively(true);
            
            // Example: width 100 and durability 0.25 give a bar 25 wide.
            _durabilityBar.SetSize(_maxFillBarWidth * _durability, _durabilityBar.height);
        }
    }
    
    private void OnDestroy()
    {
        if (_meleeWeaponItem != null)
        {
            _meleeWeaponItem.RemoveOnPurchaseAction(ShowDurability);
        }
        else if (_armorShopItem != null)
        {
            _armorShopItem.RemoveOnPurchaseAction(ShowDurability);
        }
    }
}
