/*
 * Muzzle flash that switches its whole object tree on when fired and off again after a timer that
 * Update counts down. Flash shows it for 0.1 s, or for the length of the object's default
 * animation clip when there is one, and plays that clip from the start.
 */
using UnityEngine;

public class AnimatedMuzzleFlash : MuzzleFlash
{
    private const float DEFAULT_FLASH_TIME = 0.1f;

    private float _showTimeLeft;

    void Awake()
    {
        _showTimeLeft = 0.0f;
        SetVisible(false);
    }

    public override void SetVisible(bool visible)
    {
        gameObject.SetActiveRecursively(visible);
    }

    void Update()
    {
        // A non-positive timer means idle, so Update does nothing until ShowFor sets a time.
        if (_showTimeLeft <= 0.0f)
        {
            return;
        }
        _showTimeLeft -= Time.deltaTime;
        if (_showTimeLeft <= 0.0f)
        {
            SetVisible(false);
        }
    }

    protected void ShowFor(float seconds)
    {
        SetVisible(true);
        _showTimeLeft = seconds;
    }

    public override void Flash()
    {
        ShowFor(DEFAULT_FLASH_TIME);

        Animation anim = animation;
        if (anim == null || anim.clip == null)
        {
            return;
        }

        string clipName = anim.clip.name;
        AnimationState state = anim[clipName];
        // A clip length above zero replaces the default duration, so the flash stays visible
        // exactly as long as the clip.
        if (state != null && state.length > 0.0f)
        {
            _showTimeLeft = state.length;
        }
        anim.Stop();
        anim.Play(clipName);
    }
}
