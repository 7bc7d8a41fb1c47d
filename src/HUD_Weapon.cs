/*
 * Drives the weapon panel: icons for the two player weapons, the ammo label, and the reload and
 * overheat labels. Awake finds the labels and hides them; the first Update after the world is
 * ready instantiates both weapon icons, and later frames refresh overheat and ammo.
 * OnWeaponChanged picks which icon is shown and whether its silencer part is visible.
 */
using UnityEngine;

public class HUD_Weapon : MonoBehaviour
{
    private const int UNLIMITED_AMMO_NUMBER = 99;

    private GameObject  _reloadLabel;           // reload label game object
    private GameObject  _heatLabel;             // heat label game object
    private SpriteText _ammoLabel;              // ammo label component
    private int        _cachedBulletsCount;     // cached ammo text
    private int        _cachedAvailableAmmo;    // cached ammo text
    private bool       _bulletsWarning;         // bullets warning
    private bool       _devMode;                // if we are in HUD scene mode
    private bool       _isWeaponPanelInited;    // is weapon panel inited
    
    private GameObject _primaryWeapon;
    private GameObject _secondaryWeapon;

    private void Awake()
    {
        // When the loaded level is "HUD", Update does nothing.
        _devMode = Application.loadedLevelName.Equals("HUD");
        
        _reloadLabel = Utils.FindObject(gameObject, "ReloadLabel", true);
        _reloadLabel.active = false;

        _heatLabel = Utils.FindObject(gameObject, "HeatLabel", true);
        _heatLabel.active = false;
        
        _ammoLabel   = Utils.FindComponent<SpriteText>(transform, "AmmoLabel");
    }

    public void InitWeaponPanel()
    {
        _reloadLabel.active = false;
        // −1 forces the first Update to write the ammo label.
        _cachedBulletsCount = -1;
		_cachedAvailableAmmo = -1;
        
        Transform icon = Utils.FindTransform(transform, "WeaponIcon");
        // Both icons are created once under WeaponIcon; OnWeaponChanged only switches which one is
        // active.
        _primaryWeapon = Utils.LoadAndInstantiateFromAssetBundles(Singleton.Player.PrimaryWeapon.HudPrefab);
        _primaryWeapon.transform.parent = icon;
        _primaryWeapon.transform.localPosition = Vector3.zero;

        _secondaryWeapon = Utils.LoadAndInstantiateFromAssetBundles(Singleton.Player.SecondaryWeapon.HudPrefab);
        _secondaryWeapon.transform.parent = icon;
        _secondaryWeapon.transform.localPosition = Vector3.zero;
 
        OnWeaponChanged();
    }

    public void OnWeaponChanged()
    {
        bool isPrimaryActive = World.PlayerController.ActiveWeapon == Singleton.Player.PrimaryWeapon;
        // While zooming the icon of the other weapon is shown, and the silencer state is read from
        // InactiveWeapon to match.
        if (World.PlayerController.InZoomingState) isPrimaryActive = !isPrimaryActive;

        GameObject offWeapon = isPrimaryActive ? _secondaryWeapon : _primaryWeapon;
        offWeapon.SetActiveRecursively(false);

        GameObject onWeapon = isPrimaryActive ? _primaryWeapon : _secondaryWeapon;
        onWeapon.SetActiveRecursively(true);
        
        Transform silencer = Utils.FindTransform(onWeapon.transform, "Silencer");
        if (silencer != null)
        {
            if (World.PlayerController.InZoomingState)
                silencer.gameObject.active = World.PlayerController.InactiveWeapon.IsSilencerAttached;
            else
                silencer.gameObject.active = World.PlayerController.ActiveWeapon.IsSilencerAttached;    
        }
    }

    private void Update()
    {
        if (_devMode) return;
        if (!World.Ready) return;

        // The panel is built lazily, because the player's weapons are read only after World.Ready.
        if (!_isWeaponPanelInited)
        {
            InitWeaponPanel();
            _isWeaponPanelInited = true;
        }

        Weapon weapon = World.PlayerController.ActiveWeapon;

        // overheat
        if (weapon.IsOverheat && !_heatLabel.active) _heatLabel.active = true;
        else if (!weapon.IsOverheat && _heatLabel.active) _heatLabel.active = false;
        
		
		
        // ammo
        bool isUnlimited = weapon.ClipSize == -1;
        // A ClipSize of −1 means unlimited ammo and is shown as 99/99.
        int bulletsCount       = isUnlimited ? UNLIMITED_AMMO_NUMBER : weapon.BulletsRemain;
        int availableBulletsAmmo  = isUnlimited ? UNLIMITED_AMMO_NUMBER : weapon.ClipSize;
		if (availableBulletsAmmo < 0)  availableBulletsAmmo = 0;
        
        // The label and the warning state are touched only when either number changes.
        if (bulletsCount != _cachedBulletsCount || _cachedAvailableAmmo != availableBulletsAmmo)
        {
            _cachedBulletsCount  = bulletsCount;
            _cachedAvailableAmmo = availableBulletsAmmo;
            
            _ammoLabel.Text = string.Format("{0}/{1}", bulletsCount, availableBulletsAmmo);
            UpdateAmmoPanel(weapon.IsCriticalAmmoLevel());
        }
    }
    
    private void UpdateAmmoPanel(bool isWarning)
    {
        // Acts only when the warning state flips, so the critical-ammo sound plays once on
        // entering the warning state.
        if (_bulletsWarning == isWarning) return;
        
        _bulletsWarning = isWarning;
        _ammoLabel.Color = isWarning ? Color.red : Color.white;
        _reloadLabel.active = isWarning;
        if (isWarning) World.PlayerController.PlayCriticalAmmoSound();
    }
}
