// Stand-in for UnityEngine.Random: a seedable pseudo-random source with Unity's ranges.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unlike Unity, which seeds from an arbitrary value such as the startup time, this stub
        /// starts every run from the same fixed seed.
        /// </summary>
        internal const int DefaultSeed = 12345;

        private static System.Random _rng = new System.Random(DefaultSeed);
        private static int _seed = DefaultSeed;

        public static int seed
        {
            get { return _seed; }
            set
            {
                _seed = value;
                _rng = new System.Random(value);
            }
        }

        public static float value { get { return (float)(_rng.Next(0, 16777217) / 16777216.0); } }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return _rng.Next(min, max);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = _rng.NextDouble() * 2.0 - 1.0;
                double t = _rng.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(t)), (float)(r * Math.Sin(t)), (float)z);
            }
        }
    }
}
