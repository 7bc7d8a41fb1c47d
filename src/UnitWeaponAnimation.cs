/*
 * Shows a weapon's muzzle flash for the length of its shoot animation. Awake finds the renderers
 * under the muzzle dummy and hides them. Shoot shows them, plays the clip and starts a timer that
 * Update counts down before hiding them again.
 */
using UnityEngine;

public class UnitWeaponAnimation : MonoBehaviour
{
    private const string SHOOT_ANIMATION_NAME = "shoot";
    private const string MUZZLE_DUMMY_NAME = "muzzle_dummy";

    private Animation _animation;
    private Renderer[] _muzzleFlashRenderers;
    private float _shootAnimationDuration;
    private bool _visible;

    private float _timeLeftToShowFlash;

    private bool Visible
    {
        get
        {
            return _visible;
        }
        // Renderers are toggled only when the value actually changes.
        set
        {
            if (value)
            {
                if (!_visible)
                {
                    foreach (Renderer r in _muzzleFlashRenderers)
                        r.enabled = true;
                    _visible = true;
                }
            }
            else
            {
                if (_visible)
                {
                    foreach (Renderer r in _muzzleFlashRenderers)
                        r.enabled = false;
                    _visible = false;
                }
            }
        }
    }


    void Awake()
    {
        _animation = gameObject.animation;
        AnimationState shootState = _animation[SHOOT_ANIMATION_NAME];

        Transform muzzleDummy = Utils.FindTransform(transform, MUZZLE_DUMMY_NAME);
        _muzzleFlashRenderers = muzzleDummy.gameObject.GetComponentsInChildren<Renderer>();
        _shootAnimationDuration = shootState.length;
        // Setting the flag to true first makes the setter below disable every renderer, whatever
        // state they start in.
        _visible = true;
        Visible = false;
        _timeLeftToShowFlash = 0.0f;
    }

    public void Shoot()
    {
        Visible = true;
        _animation.Play(SHOOT_ANIMATION_NAME);
        // Shooting again while the flash is showing restarts the full duration.
        _timeLeftToShowFlash = _shootAnimationDuration;
    }

    void Update()
    {
        if (_timeLeftToShowFlash <= 0.0f)
            return;

        _timeLeftToShowFlash -= Time.deltaTime;
        if(_timeLeftToShowFlash <= 0.0f)
        {
            Visible = false;
        }
    }
}
