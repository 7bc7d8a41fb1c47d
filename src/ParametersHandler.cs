/*
 * Draws five stat bars (damage, range, capacity, fire rate and accuracy) for one weapon, each as a
 * gray fill whose width is the stat's share of a global maximum, and can overlay green or red
 * segments that show how a second weapon differs. Init must run first: it stores the weapon, reads
 * the full bar width, sets every fill and subscribes to scope and magazine changes, which
 * OnDestroy later removes. CompareWith and the two change handlers all go through GetStatBarWidth,
 * so every bar uses the same scale.
 */
using UnityEngine;
using Zenmetor.Localization;
using System;

public class ParametersHandler : MonoBehaviour
{
	Transform _colorBars;
	Weapon _weapon;
	float _barMaxWidth;
	int _maxAccuracy;
	int _maxRange;
	
	float GetClipSize(Weapon weapon)
	{
		// A clip size of -1 counts as the largest magazine capacity, so such a weapon fills the
		// capacity bar completely.
		if (weapon.ClipSize == -1)
			return Singleton.MagazineManager.MaxCapacity;
		return weapon.ClipSize;
	}
	
	public void Init(Weapon weapon)
	{
		_weapon = weapon;
		// Recalculated first because GUIRange and GUIAccuracy are read below.
		_weapon.RecalculateAccuracyAndRange();
		// The accuracy maximum adds the scope maximum to the floored weapon maximum, and the range
		// maximum multiplies by the scope modifier, so bars are scaled against the best weapon
		// fitted with the best scope.
		_maxAccuracy = Mathf.FloorToInt(Singleton.WeaponManager.MaxAccuracy) + Singleton.ScopeManager.MaxAccuracy;
		_maxRange = Mathf.FloorToInt(Singleton.WeaponManager.MaxRange * Singleton.ScopeManager.MaxRangeModifier);
		
		PackedSprite spr = transform.Find("Damage/Bar/FillGray").GetComponent<PackedSprite>();
		// The damage fill's starting width becomes the full width for all five bars, so it must be
		// read before any fill is resized.
		_barMaxWidth = spr.width;
		spr.width = GetStatBarWidth(_weapon.Damage, Singleton.WeaponManager.MaxDamage);
		
		spr = transform.Find("Range/Bar/FillGray").GetComponent<PackedSprite>();
		spr.width = GetStatBarWidth(_weapon.GUIRange, _maxRange);

		spr = transform.Find("Capacity/Bar/FillGray").GetComponent<PackedSprite>();
		spr.width = GetStatBarWidth(GetClipSize(_weapon), Singleton.MagazineManager.MaxCapacity);

		spr = transform.Find("FireRate/Bar/FillGray").GetComponent<PackedSprite>();
		spr.width = GetStatBarWidth(_weapon.FireRate, Singleton.WeaponManager.MaxFireRate);

		spr = transform.Find("Accuracy/Bar/FillGray").GetComponent<PackedSprite>();
		spr.width = GetStatBarWidth(_weapon.GUIAccuracy, _maxAccuracy);

		_colorBars = transform.Find("ColorBars");
		// Comparison overlays stay hidden until CompareWith turns them on.
		_colorBars.gameObject.SetActiveRecursively(false);
		_weapon.OnScopeEquipStateChanged += OnScopeChanged;
		_weapon.OnMagazineEquipStateChanged += OnMagazineChanged;
	}

	void OnDestroy()
	{
		if (_weapon == null)
			return;
		_weapon.OnScopeEquipStateChanged -= OnScopeChanged;
		_weapon.OnMagazineEquipStateChanged -= OnMagazineChanged;
	}

	public float GetStatBarWidth(float stat, float maxStat)
	{
		// Linear scale: with a full width of 200, a stat of 30 against a maximum of 120 gives 200
		// * 30 / 120 = 50.
		return _barMaxWidth * stat / maxStat;
	}
	
	public void CompareWith(Weapon weapon)
	{
		_colorBars.gameObject.SetActiveRecursively(true);
		
		ManageStatBar(GetStatBarWidth(_weapon.Damage, Singleton.WeaponManager.MaxDamage),
					  GetStatBarWidth(weapon.Damage, Singleton.WeaponManager.MaxDamage),
					  _colorBars.FindChild("DamageBar"));
		ManageStatBar(GetStatBarWidth(_weapon.GUIRange, _maxRange),
					  GetStatBarWidth(weapon.GUIRange, _maxRange),
					  _colorBars.FindChild("RangeBar"));
		ManageStatBar(GetStatBarWidth(GetClipSize(_weapon), Singleton.MagazineManager.MaxCapacity),
					  GetStatBarWidth(GetClipSize(weapon), Singleton.MagazineManager.MaxCapacity),
					  _colorBars.FindChild("CapacityBar"));
		ManageStatBar(GetStatBarWidth(_weapon.FireRate, Singleton.WeaponManager.MaxFireRate),
					  GetStatBarWidth(weapon.FireRate, Singleton.WeaponManager.MaxFireRate),
					  _colorBars.FindChild("FireRateBar"));
		ManageStatBar(GetStatBarWidth(_weapon.GUIAccuracy, _maxAccuracy),
					  GetStatBarWidth(weapon.GUIAccuracy, _maxAccuracy),
					  _colorBars.FindChild("AccuracyBar"));
	}
	
	/// <summary>
	/// Finds the "Green" and "Red" child sprites of the given overlay bar and passes them on.
	/// </summary>
	void ManageStatBar(float width, float compareWith, Transform bar)
	{
		ManageStatBar(width,
					  compareWith,
					  Utils.FindComponent<PackedSprite>(bar, "Green"),
					  Utils.FindComponent<PackedSprite>(bar, "Red"));
	}
	
	/// <summary>
	/// Both segments are hidden first, then at most one is shown over the gap between the two
	/// widths. Green runs from compareWith to width when this weapon is larger, and red runs from
	/// width to compareWith when the other is larger. Equal widths leave both hidden; for example,
	/// 80 against 50 puts green at x = 50 with a width of 30.
	/// </summary>
	void ManageStatBar(float width, float compareWith, PackedSprite green, PackedSprite red)
	{
		green.gameObject.active = false;
		red.gameObject.active = false;
		if (width > compareWith)
		{
			green.gameObject.active = true;
			Vector3 pos = green.transform.localPosition;
			green.transform.localPosition = new Vector3(compareWith, pos.y, pos.z);
			green.width = width - compareWith;
		}
		else if (compareWith > width)
		{
			red.gameObject.active = true;
			Vector3 pos = red.transform.localPosition;
			red.transform.localPosition = new Vector3(width, pos.y, pos.z);
			red.width = compareWith - width;
		}
	}
	
	private void OnScopeChanged(int id)
	{
		// The event fires for any scope id, and only the currently equipped one redraws; only
		// accuracy and range are refreshed here.
		if (id != this._weapon.CurrentScopeId)
			return;
		
		PackedSprite accuracy = transform.Find("Accuracy/Bar/FillGray").GetComponent<PackedSprite>();
		accuracy.SetSize(GetStatBarWidth(_weapon.GUIAccuracy, _maxAccuracy), accuracy.height);
		
		PackedSprite range = transform.Find("Range/Bar/FillGray").GetComponent<PackedSprite>();
		range.SetSize(GetStatBarWidth(_weapon.GUIRange, _maxRange), range.height);
	}
	
	private void OnMagazineChanged(int id)
	{
		if (id != this._weapon.CurrentMagazineId)
			return;

		PackedSprite capacity = transform.Find("Capacity/Bar/FillGray").GetComponent<PackedSprite>();
		capacity.SetSize(GetStatBarWidth(GetClipSize(_weapon), Singleton.MagazineManager.MaxCapacity), capacity.height);
	}
}
