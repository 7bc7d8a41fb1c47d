/*
 * Shows a power number for a weapon, a melee kill weapon or a raw value, optionally with an arrow
 * and a text color marking whether it beats the player's current primary or melee power. Every
 * Init overload chains down to Init(float, bool, bool), which looks up child objects once and then
 * sets the number. The weapon overloads also subscribe to the player's weapon-changed event when
 * arrows are shown, and to the weapon's upgrade events; OnDestroy unsubscribes. CompareWith sets
 * the arrows and colors.
 */
using UnityEngine;
using Zenmetor.Localization;

public class PowerHandler : MonoBehaviour
{
	public Color BetterColor = Color.green;
	public Color WorseColor = Color.red;
	
	Color _neutralColor = Color.white;
	Weapon _weapon;
	MeleeKillWeapon _meleeKillWeapon;
	bool _wasInited;
	float _power;
	bool _shouldShowArrows;
	bool _shouldInverseArrows;
	SpriteText _countText;
	GameObject _powerArrowGreen;
	GameObject _powerArrowRed;
	
	
	public void Init(Weapon weapon)
	{
		Init(weapon, false);
	}
	
	public void Init(MeleeKillWeapon meleeKillWeapon)
	{
		Init(meleeKillWeapon, false);
	}
	
	public void Init(float power)
	{
		Init(power, false);
	}

	public void Init(Weapon weapon, bool shouldShowArrows)
	{
		Init(weapon, shouldShowArrows, false);
	}

	public void Init(MeleeKillWeapon meleeKillWeapon, bool shouldShowArrows)
	{
		Init(meleeKillWeapon, shouldShowArrows, false);
	}
	
	public void Init(float power, bool shouldShowArrows)
	{
		Init(power, shouldShowArrows, false);
	}

	public void Init(Weapon weapon, bool shouldShowArrows, bool shouldInverseArrows)
	{
		_weapon = weapon;
		if (_weapon != null)
		{
			Init((float)_weapon.Power, shouldShowArrows, shouldInverseArrows);
			// _shouldShowArrows has just been stored by the nested Init, so this subscription and
			// the immediate comparison follow the argument.
			if (_shouldShowArrows)
			{
				Singleton.Player.OnPrimaryWeaponChanged += OnPrimaryWeaponChanged;
				OnPrimaryWeaponChanged();
			}
		}
		
		if (_weapon != null)
		{
			// The upgrade events are hooked whether or not arrows are shown.
			_weapon.OnScopeEquipStateChanged += OnUpgradeChanged;
			_weapon.OnSilencerEquipStateChanged += OnUpgradeChanged;
			_weapon.OnMagazineEquipStateChanged += OnUpgradeChanged;
		}
	}
	
	public void Init(MeleeKillWeapon meleeKillWeapon, bool shouldShowArrows, bool shouldInverseArrows)
	{
		_meleeKillWeapon = meleeKillWeapon;
		if (_meleeKillWeapon != null)
		{
			Init((float)_meleeKillWeapon.Power, shouldShowArrows, shouldInverseArrows);
			if (_shouldShowArrows)
			{
				Singleton.Player.OnMeleeWeaponChanged += OnMeleeWeaponChanged;
				OnMeleeWeaponChanged();
			}
		}
	}
	
	public void Init(float power, bool shouldShowArrows, bool shouldInverseArrows)
	{
		Transform caption = Utils.FindTransform(transform, "Caption");
		// Children are looked up only on the first call, and the text's starting color is kept as
		// the neutral color to restore later.
		if (!_wasInited)
		{
			_countText = Utils.FindComponent<SpriteText>(transform, "PowerCount");
			_neutralColor = _countText.Color;
			AlignedParent ap = caption.GetComponent<AlignedParent>();
			ap.UpdateChildren();
			_powerArrowGreen = Utils.FindObject(this.gameObject, "PowerArrowGreen", true);
			_powerArrowRed = Utils.FindObject(this.gameObject, "PowerArrowRed", true);
			_wasInited = true;
		}
		_power = power;
		_shouldShowArrows = shouldShowArrows;
		_shouldInverseArrows = shouldInverseArrows;
		
		_countText.Text = _power.ToString();
		
		// Without arrows, the caption is moved onto the red arrow's position, both arrows are
		// collapsed to zero scale and the text turns neutral.
		if (!_shouldShowArrows)
		{
			caption.transform.position = _powerArrowRed.transform.position;
			_powerArrowRed.transform.localScale = Vector3.zero;
			_powerArrowGreen.transform.localScale = Vector3.zero;
			_countText.Color = _neutralColor;
		}
	}
	
	void OnPrimaryWeaponChanged()
	{
		CompareWith(Singleton.Player.PrimaryWeapon.Power);
	}
	
	void OnMeleeWeaponChanged()
	{	
		CompareWith(Singleton.Player.MeleePower);
	}
	
	public void CompareWith(float powerToCompare)
	{
		if (!_shouldShowArrows)
			return;
		
		// An exact float match hides both arrows.
		if (_power == powerToCompare)
		{
			_powerArrowRed.transform.localScale = Vector3.zero;
			_powerArrowGreen.transform.localScale = Vector3.zero;
			_countText.Color = _neutralColor;
		}
		else
		{		
			bool isBetter = _power > powerToCompare;
			// Inverting swaps the outcome; for example, power 50 against 40 then shows the red
			// arrow and WorseColor.
			if (_shouldInverseArrows)
				isBetter = !isBetter;
			
			_powerArrowRed.transform.localScale = isBetter ? Vector3.zero : Vector3.one;
			_powerArrowGreen.transform.localScale = isBetter ? Vector3.one : Vector3.zero;
			_countText.Color = isBetter ? BetterColor : WorseColor;
		}
	}
	
	private void OnUpgradeChanged( int id )
	{
		// Re-reads the power after an attachment changes, keeps the current arrow settings, then
		// compares again with the primary weapon.
		Init((float)_weapon.Power, _shouldShowArrows, _shouldInverseArrows);
		if (_shouldShowArrows)
			OnPrimaryWeaponChanged();
	}
	
	void OnDestroy()
	{
		if (_weapon != null)
		{
			_weapon.OnScopeEquipStateChanged -= OnUpgradeChanged;
			_weapon.OnSilencerEquipStateChanged -= OnUpgradeChanged;
			_weapon.OnMagazineEquipStateChanged -= OnUpgradeChanged;
		}
		
		// Matches the Init path: a weapon used the primary event, otherwise a melee kill weapon
		// used the melee event.
		if (_shouldShowArrows)
		{
			if (_weapon != null)
				Singleton.Player.OnPrimaryWeaponChanged -= OnPrimaryWeaponChanged;
			else if (_meleeKillWeapon != null)
				Singleton.Player.OnMeleeWeaponChanged -= OnMeleeWeaponChanged;
		}
	}
}
