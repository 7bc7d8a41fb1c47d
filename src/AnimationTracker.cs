/*
 * Plays one named clip at a time on an Animation, with a queue of clips to play next. It counts
 * each clip's elapsed time itself rather than reading it back, and raises OnFinish when a
 * non-looping clip ends. InitFromAnimation must come first; before it, Play and PlayQueued do
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationTracker
{
    public delegate void OnAnimationFinished(Track track);

    public class Track
    {
        public string _animName;
        public float _speed;
        public bool _isReverse;
        public bool _loop;
        public float _length;
        public float _time;

        public Track(string animName, float speed, bool isReverse, bool loop, float length)
        {
            _animName = animName;
            _speed = speed;
            _isReverse = isReverse;
            _loop = loop;
            _length = length;
            _time = 0.0f;
        }

        public bool IsFinished
        {
            // A looping track never finishes, so it stays current until Play replaces it and
            // anything queued behind it never starts.
            get { return !_loop && _time >= _length; }
        }

        public void Advance(float deltaTime)
        {
            // Time always counts up by |speed|, reversed or not; a 2 s clip at speed -0.5 finishes
            // after 4 s of deltaTime.
            _time += deltaTime * Mathf.Abs(_speed);
        }
    }

    private Animation _animation;
    private Track _current;
    private readonly Queue<Track> _queue = new Queue<Track>();

    public OnAnimationFinished OnFinish;

    public void InitFromAnimation(Animation animation)
    {
        _animation = animation;
        _current = null;
        _queue.Clear();
    }

    public void Play(string name, float speed, bool isReverse)
    {
        Track track = CreateTrack(name, speed, isReverse);
        if (track == null)
        {
            return;
        }
        // Play drops everything queued and starts at once; an unknown name leaves the current
        // track and the queue untouched.
        _queue.Clear();
        Start(track);
    }

    public void PlayQueued(string name, float speed, bool isReverse)
    {
        Track track = CreateTrack(name, speed, isReverse);
        if (track == null)
        {
            return;
        }
        if (_current == null)
        {
            Start(track);
        }
        else
        {
            _queue.Enqueue(track);
        }
    }

    public void Update(float deltaTime, float speedFactor)
    {
        // Non-finite deltaTime or speedFactor skips the whole update.
        if (_current == null || !IsFinite(deltaTime) || !IsFinite(speedFactor))
        {
            return;
        }

        AnimationState state = _animation[_current._animName];
        if (state != null)
        {
            state.speed = (_current._isReverse ? -1.0f : 1.0f) * Mathf.Abs(_current._speed) * speedFactor;
        }

        _current.Advance(deltaTime);
        if (!_current.IsFinished)
        {
            return;
        }

        // The next queued track is started before OnFinish runs, so the callback already sees it
        // as current.
        Track finished = _current;
        _current = null;
        if (_queue.Count > 0)
        {
            Start(_queue.Dequeue());
        }
        if (OnFinish != null)
        {
            OnFinish(finished);
        }
    }

    private static bool IsFinite(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    private Track CreateTrack(string name, float speed, bool isReverse)
    {
        if (_animation == null || name == null)
        {
            return null;
        }
        AnimationState state = _animation[name];
        if (ReferenceEquals(state, null))
        {
            return null;
        }
        // Default falls back to the Animation's own wrap mode; Once and Clamp finish, while Loop,
        // PingPong and ClampForever count as looping.
        WrapMode mode = state.wrapMode == WrapMode.Default ? _animation.wrapMode : state.wrapMode;
        bool loop = mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever;
        return new Track(name, speed, isReverse, loop, state.length);
    }

    private void Start(Track track)
    {
        _current = track;
        AnimationState state = _animation[track._animName];
        state.speed = (track._isReverse ? -1.0f : 1.0f) * Mathf.Abs(track._speed);
        _animation.Stop();
        _animation.Play(track._animName);
        if (track._isReverse)
        {
            // A reversed track is set to start at the clip's end, after Play is called.
            state.time = state.length;
        }
    }
}
