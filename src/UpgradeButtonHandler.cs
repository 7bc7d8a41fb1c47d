/*
 * Gives a purchased weapon's plate an upgrades button with a red badge counting available
 * upgrades; for an unpurchased weapon, Init destroys the whole object. The button switches to the
 * upgrades screen, where AdjustUpgradesScreen initializes that screen with the weapon and runs
 * LogEvent. SetScreen picks which analytics call LogEvent makes, based on the screen hosting the
 * button. Setting UpgradeButtonDelegate replaces the hook with a plain callback, or removes it
 * when set to null.
 */
using UnityEngine;

public class UpgradeButtonHandler : MonoBehaviour {
	
	private Weapon _weapon;
	private UIButton _button;
	private System.Action _upgradeButtonDelegate = null;
	/// <summary>
	/// Holds the analytics call for the current host screen; AdjustUpgradesScreen invokes it
	/// directly, so Init or SetScreen must set it first.
	/// </summary>
	private System.Action LogEvent;
	
	public UpgradeButtonHandler() : base() 
	{
	}
	
	public void Init(Weapon weapon)
	{
		_weapon = weapon;
		if (!_weapon.Purchased)
		{
			DestroyObject(gameObject);
		}
		else
		{
			_button = Utils.FindComponent<UIButton>(transform, "Button");
			GUIUtils.HookScreenSwitchButton<UpgradesScreen>(_button, AdjustUpgradesScreen);
			LogEvent = () => { Analytics.LogUpgradeButtonPressed(_weapon.NameId); };
			RecalculateAvailCount();
		}
	}
	
	public void RecalculateAvailCount()
	{
		GameObject oneDigitBadge = transform.FindChild("AvailCountOffset/RedBadge1").gameObject;
		GameObject twoDigitsBadge = transform.FindChild("AvailCountOffset/RedBadge2").gameObject;
		int availableCount = _weapon.GetAvailableUpgradesCount();
		// A count of 0 hides both badges, 1 to 9 uses the one-digit badge and 10 or more the
		// two-digit one; a count of 0 still writes "0" into the hidden one-digit text.
		oneDigitBadge.SetActiveRecursively(0 < availableCount && availableCount < 10);
		twoDigitsBadge.SetActiveRecursively(10 <= availableCount);
		if (availableCount < 10)
			oneDigitBadge.transform.FindChild("AvailableCount1").gameObject.GetComponent<SpriteText>().Text = availableCount.ToString();
		else
			twoDigitsBadge.transform.FindChild("AvailableCount2").gameObject.GetComponent<SpriteText>().Text = availableCount.ToString();
	}

	public System.Action UpgradeButtonDelegate
	{
		get
		{
			return _upgradeButtonDelegate;
		}
		set
		{
			_upgradeButtonDelegate = value;
			// Before Init has found the button, the value is only stored and not hooked.
			if (_button != null)
			{
				if (value == null)
				{
					GUIUtils.UnHookButton(_button);
				}
				else
				{
					GUIUtils.HookButton(_button, _upgradeButtonDelegate);
				}
			}
		}
	}
	
	public void SetScreen(ScreenBase screen)
	{
		if (_button == null) return;
		
		// For any other screen type, the button is left unhooked and LogEvent keeps its previous
		// call.
		GUIUtils.UnHookButton(_button);
		StoreScreen storeScreen = screen as StoreScreen;
		if (storeScreen != null)
		{
			GUIUtils.HookScreenSwitchButton<UpgradesScreen>(_button, AdjustUpgradesScreen);
			LogEvent = () => { Analytics.LogUpgradeButtonPressed(_weapon.NameId); };
		}
		else
		{
			CompareItemsScreen compareItemsScreen = screen as CompareItemsScreen;
			if (compareItemsScreen != null)
			{
				GUIUtils.HookScreenSwitchButton<UpgradesScreen>(_button, AdjustUpgradesScreen);
				LogEvent = () => { Analytics.LogUpgradeButtonFromComparePressed(compareItemsScreen.LeftWeapon.NameId, compareItemsScreen.RightWeapon.NameId); };
			}
			else
			{
				WeaponKitScreen weaponKitScreen = screen as WeaponKitScreen;
				if (weaponKitScreen != null)
				{
					GUIUtils.HookScreenSwitchButton<UpgradesScreen>(_button, AdjustUpgradesScreen);
					LogEvent = () => { Analytics.LogWeaponKitUpgradePressed(_weapon.NameId); };
				}
			}
		}
	}
	
	public void AdjustUpgradesScreen(ScreenBase upgradesScreen)
	{
		UpgradesScreen upgradesScr = upgradesScreen as UpgradesScreen;
		upgradesScr.Init(_weapon);
		LogEvent();
	}
}
