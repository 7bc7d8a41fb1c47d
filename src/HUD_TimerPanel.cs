/*
 * Counts down a duration shown as mm:ss, hiding the object when time runs out or StopTimer is
 * called. StartTimer adds to any time left, so repeated calls stack up.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class HUD_TimerPanel : MonoBehaviour
{
    float _duration;
    int _prevIntegerValue;

    SpriteText _spriteText;

    public void Awake()
    {
        _spriteText = GetComponent<SpriteText>();
        gameObject.SetActiveRecursively(false);
    }

    public void StartTimer(float duration)
    {
        _duration += duration;
        gameObject.SetActiveRecursively(true);
        // -1 never equals a rounded time left, so the label redraws on the next Update.
        _prevIntegerValue = -1;
    }
    public void StopTimer()
    {
        _duration = 0;
        gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Hides the panel when no time is left.
    /// </summary>
    public void CheckVisibility()
    {
        if (_duration == 0)
            StopTimer();
    }

    void UpdateLabel()
    {
        // Rounds to the nearest second, so 59.6 shows 01:00. The text is rewritten only when that
        // whole second changes.
        var roundedDuration = Mathf.RoundToInt(_duration);
        if (roundedDuration != _prevIntegerValue)
        {
            _prevIntegerValue = roundedDuration;
            _spriteText.Text = string.Format("{0:D2}:{1:D2}", roundedDuration/60, roundedDuration%60);
        }
    }

    public void Update()
    {
        if(_duration == 0)
            return;

        if(World.IsPaused)
            return;

        // Dividing by timeScale makes the countdown run on real time rather than scaled game time.
        _duration -= Time.deltaTime / Time.timeScale;
        if (_duration > 0)
        {
            UpdateLabel();
        }
        else
        {
            StopTimer();
        }
    }//Update
}
