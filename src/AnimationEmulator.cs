/*
 * Tracks which named animation would be playing, reading clip lengths from an Animation without
 * driving it. Play builds a Track, Update advances it by elapsed time, and OnFinish receives each
 * track that completes. Queued plays wait behind the current track and start in order as each one
 * finishes.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationEmulator
{
    private readonly Animation _animation;
    private AnimationTracker.Track _current;
    private readonly Queue<AnimationTracker.Track> _queue = new Queue<AnimationTracker.Track>();

    public AnimationTracker.OnAnimationFinished OnFinish;

    public AnimationEmulator(Animation animation)
    {
        _animation = animation;
    }

    public void Play(string name, float speed, bool queued, bool loop)
    {
        AnimationState state = _animation != null ? _animation[name] : null;
        float length = state != null ? state.length : 0.0f;
        // A negative speed marks the track as reversed, and a missing clip gives a length of 0.
        AnimationTracker.Track track = new AnimationTracker.Track(name, speed, speed < 0.0f, loop, length);

        // A queued play with nothing current starts at once. An unqueued play drops every pending
        // track.
        if (queued && _current != null)
        {
            _queue.Enqueue(track);
            return;
        }
        _queue.Clear();
        _current = track;
    }

    public bool IsAnimationPlaying(string name)
    {
        return _current != null && _current._animName == name;
    }

    public void Update(float deltaTime)
    {
        // NaN or infinite steps are ignored so they never reach the track's timing.
        if (_current == null || float.IsNaN(deltaTime) || float.IsInfinity(deltaTime))
        {
            return;
        }

        _current.Advance(deltaTime);
        if (!_current.IsFinished)
        {
            return;
        }

        AnimationTracker.Track finished = _current;
        // The next track becomes current before OnFinish runs, so a Play call made inside the
        // handler acts on the next track, not the finished one.
        _current = _queue.Count > 0 ? _queue.Dequeue() : null;
        if (OnFinish != null)
        {
            OnFinish(finished);
        }
    }
}
