// Stand-in for legacy UnityEngine.Animation: clips (as long as their curves) and states that play in game time and fire their AnimationEvents (the default clip on its own once enabled, if playAutomatically); nothing moves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName = "";
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        public float time;
        public AnimationState animationState { get; internal set; }
    }

    public sealed class AnimationClip : Object
    {
        private readonly List<AnimationEvent> _events = new List<AnimationEvent>();
        internal float _length;

        public AnimationClip()
        {
        }
        public WrapMode wrapMode;

        public float length
        {
            get
            {
                float last = _events.Count == 0 ? 0f : _events.Max(e => e.time);
                return Math.Max(_length, last);
            }
        }

        internal List<AnimationEvent> Events { get { return _events; } }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            _length = Math.Max(_length, curve._endTime);
        }

        public void AddEvent(AnimationEvent evt)
        {
            _events.Add(evt);
            _events.Sort((a, b) => a.time.CompareTo(b.time));
        }
    }

    public class AnimationCurve
    {
        internal float _endTime;

        /// <summary>
        /// Only the later of the two times is kept, as the curve's end. Unity keeps both keys, and
        /// a curve made here has no Evaluate.
        /// </summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { _endTime = Math.Max(timeStart, timeEnd) };
        }
    }

    public sealed class AnimationState
    {
        // A state of a clip that the (blank) art lacks: usable, but it compares equal to null as a missing clip's state does.
        internal bool _grown;
        private readonly Animation _owner;
        private double _time;
        private double _lastGameTime;
        private int _startFrame;
        private bool _playing;

        internal AnimationState(Animation owner, string name, AnimationClip clip)
        {
            _owner = owner;
            this.name = name;
            this.clip = clip;
            wrapMode = clip.wrapMode;
        }

        public static bool operator ==(AnimationState a, AnimationState b)
        {
            if (ReferenceEquals(b, null))
            {
                return ReferenceEquals(a, null) || a._grown;
            }
            if (ReferenceEquals(a, null))
            {
                return b._grown;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(AnimationState a, AnimationState b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string name { get; set; }
        public AnimationClip clip { get; private set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public float length { get { return clip.length; } }

        public float time
        {
            get
            {
                Advance();
                return (float)_time;
            }
            set
            {
                Advance();
                _time = value;
            }
        }

        /// <summary>
        /// ClampForever and PingPong count as looping here, so time wraps back to zero and events
        /// fire again on each pass. In Unity, PingPong runs back and forth and ClampForever holds
        /// the last frame.
        /// </summary>
        internal bool Loops
        {
            get
            {
                WrapMode mode = wrapMode == WrapMode.Default ? _owner.wrapMode : wrapMode;
                return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever;
            }
        }

        internal bool IsPlaying
        {
            get
            {
                Advance();
                return _playing;
            }
        }

        internal void Start()
        {
            _playing = true;
            _time = speed < 0f ? length : 0f;
            _lastGameTime = Time._time;
            _startFrame = Time._frameCount;
            weight = 1f;
            FireEvents(-1f, _time);
        }

        internal void Stop()
        {
            _playing = false;
            _time = 0f;
            weight = 0f;
        }

        internal void Advance()
        {
            if (!_playing)
            {
                _lastGameTime = Time._time;
                return;
            }
            double delta = (Time._time - _lastGameTime) * speed;
            _lastGameTime = Time._time;
            if (delta == 0f)
            {
                return;
            }
            double from = _time;
            double to = _time + delta;
            float clipLength = length;
            if (Loops && clipLength > 0f)
            {
                for (int guard = 0; to > clipLength && guard < 100; guard++)
                {
                    FireEvents(from, clipLength);
                    from = -1f;
                    to -= clipLength;
                }
                FireEvents(from, to);
                _time = to;
                return;
            }
            FireEvents(from, Math.Min(to, clipLength));
            _time = to;
            if (!Loops && _startFrame != Time._frameCount && (to >= clipLength || to < 0f))
            {
                _playing = false;
                _time = 0f;
                weight = 0f;
            }
        }

        private void FireEvents(double after, double upTo)
        {
            foreach (AnimationEvent evt in clip.Events.ToArray())
            {
                if (evt.time > after && evt.time <= upTo)
                {
                    evt.animationState = this;
                    _owner.SendEvent(evt);
                }
            }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> _states = new List<AnimationState>();
        [NonSerialized]
        private int _lastTickFrame = -2;

        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;

        /// <summary>
        /// An unknown name adds and keeps a new state that compares equal to null. Unity returns
        /// null and adds nothing.
        /// </summary>
        public AnimationState this[string name]
        {
            get { return GetState(name, true); }
        }

        private AnimationState GetState(string name, bool create)
        {
            if (name == null)
            {
                return null;
            }
            AnimationState state = _states.FirstOrDefault(s => s.name == name);
            if (ReferenceEquals(state, null) && create)
            {
                bool known = !ReferenceEquals(clip, null) && clip.name == name;
                state = new AnimationState(this, name, known ? clip : new AnimationClip { name = name });
                state._grown = !known;
                _states.Add(state);
            }
            return state;
        }

        public bool isPlaying
        {
            get { return _states.Any(s => s.IsPlaying); }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = GetState(name, false);
            return !ReferenceEquals(state, null) && state.IsPlaying;
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = GetState(name, true);
            return state._grown ? null : state.clip;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            _states.Add(new AnimationState(this, newName, clip));
        }

        public void RemoveClip(string clipName)
        {
            _states.RemoveAll(s => s.name == clipName);
        }

        public bool Play()
        {
            return ReferenceEquals(clip, null) ? false : Play(clip.name);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        /// <summary>
        /// Always returns true, even for a name with no clip, which gets a new empty state. Unity
        /// returns false when the animation cannot be played.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = GetState(animation, true);
            foreach (AnimationState other in _states)
            {
                if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer))
                {
                    other.Stop();
                }
            }
            state.Start();
            return true;
        }

        /// <summary>
        /// fadeLength is ignored and the switch happens at once, while Unity blends the weights
        /// over that time.
        /// </summary>
        public void CrossFade(string animation, float fadeLength)
        {
            _states.ForEach(s => s.Advance());
            Play(animation);
        }

        public void Stop()
        {
            foreach (AnimationState state in _states)
            {
                state.Stop();
            }
        }

        public void Stop(string name)
        {
            AnimationState state = GetState(name, false);
            if (!ReferenceEquals(state, null))
            {
                state.Stop();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _states.ToArray().GetEnumerator();
        }

        internal void Tick()
        {
            if (_lastTickFrame != Time._frameCount - 1 && playAutomatically && !ReferenceEquals(clip, null))
            {
                Play();
            }
            _lastTickFrame = Time._frameCount;
            foreach (AnimationState state in _states.ToArray())
            {
                state.Advance();
            }
        }

        internal void SendEvent(AnimationEvent evt)
        {
            if (ReferenceEquals(_gameObject, null) || _destroyed || !_gameObject._inScene || !_gameObject.activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (Component component in _gameObject._components.ToArray())
            {
                if (!(component is MonoBehaviour behaviour) || behaviour._destroyed)
                {
                    continue;
                }
                foreach (MethodInfo method in EngineLoop.GetMethods(behaviour.GetType(), evt.functionName))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    object argument;
                    if (parameters.Length == 0)
                    {
                        argument = null;
                    }
                    else if (parameters.Length != 1)
                    {
                        continue;
                    }
                    else
                    {
                        Type type = parameters[0].ParameterType;
                        if (type == typeof(AnimationEvent))
                        {
                            argument = evt;
                        }
                        else if (type == typeof(int) || type.IsEnum)
                        {
                            argument = type.IsEnum ? Enum.ToObject(type, evt.intParameter) : (object)evt.intParameter;
                        }
                        else if (type == typeof(float))
                        {
                            argument = evt.floatParameter;
                        }
                        else if (type == typeof(string))
                        {
                            argument = evt.stringParameter;
                        }
                        else if (typeof(Object).IsAssignableFrom(type))
                        {
                            argument = evt.objectReferenceParameter;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    received = true;
                    EngineLoop.Call(behaviour, method, argument);
                    break;
                }
            }
            if (!received)
            {
                Debug.LogError("AnimationEvent '" + evt.functionName + "' has no receiver! Are you missing a component?");
            }
        }

        internal override void CopyStateFrom(Component source)
        {
            Animation original = (Animation)source;
            _states.Clear();
            foreach (AnimationState state in original._states)
            {
                AnimationState copy = new AnimationState(this, state.name, state.clip);
                copy.speed = state.speed;
                copy.wrapMode = state.wrapMode;
                copy.layer = state.layer;
                copy._grown = state._grown;
                _states.Add(copy);
            }
        }
    }
}
