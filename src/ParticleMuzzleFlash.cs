/*
 * Shows one run of a particle flash. Flash activates the object, restarts the countdown at the
 * particle system's duration and plays the system; Update hides the object once the countdown
 * reaches zero.
 */
using UnityEngine;

public class ParticleMuzzleFlash : MuzzleFlash
{
    protected ParticleSystem _particleSystem;
    protected float _duration;
    protected float _showTimeLeft;

    void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        _particleSystem.Stop();
        _showTimeLeft = 0;
        _duration = _particleSystem.duration;
        SetVisible(false);
        var layer = LayerMask.NameToLayer("PlayerWeapon");
        _particleSystem.gameObject.layer = layer;
    }

    public override void SetVisible(bool visible)
    {
        gameObject.SetActiveRecursively(visible);
    }

    void Update()
    {
        // Once hidden the object is inactive, so Update stops running until Flash reactivates it.
        if (_showTimeLeft <= 0)
        {
            SetVisible(false);
            return;
        }
        _showTimeLeft -= Time.deltaTime;
    }

    public override void Flash()
    {
        SetVisible(true);
        _showTimeLeft = _duration;
        _particleSystem.Play();
    }
}
