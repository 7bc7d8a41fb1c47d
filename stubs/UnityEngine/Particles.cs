// Stand-in for Unity particles (Shuriken ParticleSystem and the legacy emitter/animator/renderer): settings and play state, nothing emitted.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool _playing;
        private double _startTime;

        public float duration = 5f;
        public bool loop = true;

        public bool isPlaying
        {
            get
            {
                // A non-looping system counts as stopped once duration has passed, whereas Unity
                // keeps isPlaying true until its live particles die.
                if (_playing && !loop && Time._time - _startTime > duration)
                {
                    _playing = false;
                }
                return _playing;
            }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            _playing = true;
            _startTime = Time._time;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (!ReferenceEquals(child, this))
                    {
                        child.Play(false);
                    }
                }
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            _playing = false;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (!ReferenceEquals(child, this))
                    {
                        child.Stop(false);
                    }
                }
            }
        }
    }

    public class ParticleEmitter : Component
    {
        public float minSize = 0.1f;
        public float maxSize = 0.1f;
        public float maxEnergy = 3f;
        public Vector3 worldVelocity;
        public Vector3 localVelocity;
        public Vector3 rndVelocity;
    }

    public sealed class ParticleAnimator : Component
    {
        public Vector3 force;
        public Vector3 rndForce;
    }

    public sealed class ParticleRenderer : Renderer
    {
        public float maxParticleSize = 0.25f;
    }
}
