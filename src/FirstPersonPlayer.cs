/*
 * Drives the first-person hands and weapon. Load creates a container holding the hands model,
 * BindTo attaches that container under a parent, and BindWeapon maps the hand bones onto the
 * weapon and places the weapon in the container. Update, SwitchWeapon and PlayDrawAnimation use
 * the current weapon without a null check, so BindWeapon must run first. A switch requested while
 * zoomed is deferred: the weapon zooms out, the next weapon is stored behind a state flag, and
 * Update performs the switch once zoom has ended.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class FirstPersonPlayer : PlayerModel
{
    private enum EState
    {
        WEAPON_SWITCH = 1
    }

    private GameObject _hands;
    private GameObject _container;
    private Weapon _currentWeapon;
    private Weapon _nextWeapon;
    private bool _isVisible = true;

    private readonly State _state = new State("FirstPlayerModel");

    public override void Init()
    {
    }

    public override void Load()
    {
        _container = new GameObject("Hands_Container");

        _hands = Utils.LoadAndInstantiateFromAssetBundles("Assets/Characters/Player/Hands/Hands.fbx");
        _hands.animation.Stop();
        
        _hands.transform.parent = _container.transform;

        Utils.SetLayerToRenderers(_hands, "PlayerWeapon");

        Utils.UseLightProbes(_hands);
    }

    public override void Update()
    {
        // With a scope attached, the hands are hidden once the zoom animation has finished. They
        // are shown again, with their own animation stopped, while a zoom animation plays.
        if (_currentWeapon.Zoomed && !_currentWeapon.ZoomAnimationPlaying && _hands.active &&_currentWeapon.IsScopeAttached)
        {            
            _hands.SetActiveRecursively(false);
        }
        else if (_currentWeapon.Zoomed && _currentWeapon.ZoomAnimationPlaying && !_hands.active && _currentWeapon.IsScopeAttached)
        {
            _hands.SetActiveRecursively(true);
            _hands.animation.Stop();
        }
        // Completes a switch deferred by SwitchWeapon once the current weapon is no longer zoomed.
        if (!_currentWeapon.Zoomed && _state.IsInState((int) EState.WEAPON_SWITCH))
        {
            SetWeapon(_nextWeapon);
            _state.ClearState((int) EState.WEAPON_SWITCH);
            _nextWeapon = null;
        }
    }

    public override void BindTo(Transform parent)
    {
        _container.transform.parent = parent;
        _container.transform.localPosition = Vector3.zero;
        _container.transform.localRotation = Quaternion.identity;
    }

    public override void BindWeapon(Weapon weapon)
    {
        _currentWeapon = weapon;
        Utils.ReplaceBonesByRootBones(_hands, weapon.GetHandBones(), true);
        weapon.BindTo(_container.transform, Weapon.View.FIRST_PERSON);

		_container.transform.localRotation = Quaternion.identity;
        // After each bind the container is reset and then turned 270 degrees about Y.
        _container.transform.Rotate(0, 0 + 90 + 180, 0);

        weapon.PlayIdleAnimation(false);

        if (_isVisible)
        {
            weapon.SetView(Weapon.View.FIRST_PERSON);
        }
    }

    public void PlayDrawAnimation()
    {
        _currentWeapon.PlayDrawAnimation();
        _currentWeapon.PlayIdleAnimation(true);
    }

    public override void Show()
    {
        // Repeated Show or Hide calls are ignored, because both check the visibility flag first.
        if (_isVisible)
        {
            return;
        }

        _isVisible = true;
        _container.SetActiveRecursively(true);
   
        _hands.animation.Stop();
        

        if (_currentWeapon != null)
        {
            // Rebinding restores the container rotation and, since visibility was just set, the
            // first-person view.
            BindWeapon(_currentWeapon);
            _currentWeapon.Show();
        }
    }

    public override void Hide()
    {
        if (!_isVisible)
        {
            return;
        }

        _isVisible = false;
        _container.SetActiveRecursively(false);
        

        if (_currentWeapon != null)
        {
            _currentWeapon.Hide(Weapon.View.FIRST_PERSON);
        }
    }

    private void SetWeapon(Weapon weapon)
    {
        if (_currentWeapon != null)
        {
            _currentWeapon.Hide(Weapon.View.FIRST_PERSON);
        }

        BindWeapon(weapon);

        if (_isVisible)
        {
            weapon.SetView(Weapon.View.FIRST_PERSON);
            weapon.Show();
            weapon.PlayDrawAnimation();
            weapon.PlayIdleAnimation(true);
        }
    }

    public override void SwitchWeapon(Weapon weapon)
    {
        if (_currentWeapon.Zoomed)
        {
            _currentWeapon.ZoomOut();
            _nextWeapon = weapon;
            _state.SetState((int) EState.WEAPON_SWITCH);
        }
        else
        {
            SetWeapon(weapon);
        }
    }
}
