// Stand-in for UnityEngine audio: clips carry name and length (a placeholder's, the one Resources.ClipLengths holds for its path when asked); a source knows its clip, volume, loop and whether it plays (nothing is heard).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private int _samples;
        private int _frequency = 44100;
        internal string _placeholderPath;

        internal AudioClip()
        {
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            // Channels, the 3D flag and streaming are dropped here; a Unity clip keeps them.
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip._samples = Math.Max(0, lengthSamples);
            clip._frequency = Math.Max(1, frequency);
            return clip;
        }

        public float length
        {
            get
            {
                float seconds;
                return _placeholderPath != null && Resources.ClipLengths.TryGetValue(_placeholderPath, out seconds) ? seconds : (float)_samples / _frequency;
            }
        }
        public int frequency { get { return _frequency; } }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data != null)
            {
                // Fills the buffer with silence here; Unity copies the clip's real sample data.
                Array.Clear(data, 0, data.Length);
            }
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool _playing;
        private double _startRealtime;
        private int _startFrame;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool bypassEffects;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float panLevel = 1f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

        public bool isPlaying
        {
            get
            {
                if (!_playing)
                {
                    return false;
                }
                if (loop || _startFrame == Time._frameCount || ReferenceEquals(clip, null))
                {
                    return true;
                }
                if (Elapsed >= clip.length)
                {
                    _playing = false;
                }
                return _playing;
            }
        }

        private float Elapsed { get { return (float)(Time._realtime - _startRealtime) * Math.Abs(pitch); } }

        public float time
        {
            get
            {
                if (!isPlaying || ReferenceEquals(clip, null) || clip.length <= 0f)
                {
                    return 0f;
                }
                return loop ? Elapsed % clip.length : Math.Min(Elapsed, clip.length);
            }
            set { _startRealtime = Time._realtime - value / Math.Max(Math.Abs(pitch), 1E-06f); }
        }

        public int timeSamples
        {
            get { return ReferenceEquals(clip, null) ? 0 : (int)(time * clip.frequency); }
            set { time = ReferenceEquals(clip, null) ? 0f : (float)value / clip.frequency; }
        }

        public void Play()
        {
            if (ReferenceEquals(clip, null))
            {
                return;
            }
            _playing = true;
            _startRealtime = Time._realtime;
            _startFrame = Time._frameCount;
        }

        public void Stop()
        {
            _playing = false;
        }

        public void Pause()
        {
            // Same as Stop here, so the next Play starts from zero; in Unity a paused source keeps
            // its time.
            _playing = false;
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public sealed class AudioEchoFilter : Behaviour
    {
    }

    public sealed class AudioReverbFilter : Behaviour
    {
    }
}
