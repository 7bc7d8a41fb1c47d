/*
 * Countdown that advances only when the caller passes elapsed time to Update. Start arms it, and
 * OnTimerFinished fires once when the time runs out.
 */
using System;

public class ManualTimer
{
    private float _duration;
    private bool _running;

    public Action OnTimerFinished { get; set; }
    public float RemainTime { get; private set; }

    public void Start(float seconds)
    {
        _duration = seconds;
        RemainTime = seconds;
        _running = true;
    }

    public void Update(float dt)
    {
        if (!_running)
        {
            return;
        }
        RemainTime -= dt;
        if (RemainTime <= 0.0f)
        {
            // Clamped to zero and stopped before the callback, so the handler sees a finished
            // timer and may restart it; e.g. 0.1 left with dt 0.3 ends at 0, not -0.2.
            RemainTime = 0.0f;
            _running = false;
            if (OnTimerFinished != null)
            {
                OnTimerFinished();
            }
        }
    }

    public void Reset()
    {
        _running = false;
        RemainTime = 0.0f;
        _duration = 0.0f;
    }

    public float GetProgress()
    {
        // Fraction elapsed: with a 10 s duration and 2.5 s left, 1 - 0.25 = 0.75. A zero duration,
        // as after Reset, gives 0.
        return _duration > 0.0f ? 1.0f - RemainTime / _duration : 0.0f;
    }
}
