/*
 * Keeps the player's settings: three volume levels, two on/off flags and a violence level. Volumes
 * and flags load from storage when constructed and are written back on every Set. Each volume also
 * has a temporary quiet multiplier, which a coroutine on the singleton fades in or out over real
 * time. Listeners on ChangeEvent receive the effective volume after every step of that fade. The
 * violence level is parsed from dynamic config on each Get, and the outer SetQuiet toggles all
 * three volumes together.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameOptions
{
    public enum ViolenceType
    {
        SCIENCE,
        NONE,
        TEEN,
        ADULT
    }

    /// <summary>
    /// The effective volume is the stored base value times _quietCoef, so a quiet fade never
    /// changes what is saved.
    /// </summary>
    public class VolumeOption
    {
        private readonly string _key;
        private float _value;
        private bool _quiet;
        private float _quietCoef = 1.0f;
        /// <summary>
        /// Counts fades as they start; each FadeQuiet keeps its own number and stops once a newer
        /// fade has begun.
        /// </summary>
        private int _quietFades;

        public event Action<float> ChangeEvent;
        public event Action<float> ChangeEventSpecial;

        public VolumeOption(string key)
        {
            _key = key;
            // Starts at 1.0 when storage has no value under the key.
            _value = StorageHelper.ReadXml<float>(key, 1.0f);
        }

        public float Get()
        {
            return _value * _quietCoef;
        }

        public float GetBaseValue()
        {
            return _value;
        }

        public void Set(float value)
        {
            // Values outside 0..1 are clamped before saving, so 1.3 is stored as 1.0 and -0.2 as
            // 0.
            _value = Mathf.Clamp01(value);
            StorageManagerCached.WriteCached(_key, _value);
            if (ChangeEventSpecial != null)
            {
                // The special event receives the base value, while ChangeEvent receives the
                // quiet-scaled one.
                ChangeEventSpecial(_value);
            }
            RaiseChange();
        }

        public void SetQuiet(bool quiet)
        {
            // A repeated call with the same state starts no new fade.
            if (_quiet != quiet)
            {
                _quiet = quiet;
                Singleton.Instance.StartCoroutine(FadeQuiet());
            }
        }

        private IEnumerator FadeQuiet()
        {
            // With two SetQuiet calls in a row, this fade gets number 1 and the next gets 2. Fade
            // 1 fails its loop test on its next frame, and fade 2 carries on from the coefficient
            // fade 1 left.
            int fade = ++_quietFades;
            float from = _quietCoef;
            float to = _quiet ? Singleton.CommonConfig.SoundQuietMultiplier : 1.0f;
            float fadeTime = Singleton.CommonConfig.SoundQuietFadeTime;
            // Advances by real-time delta, so the fade still runs when game time is paused or
            // scaled. A fade time of zero or less skips the loop and jumps straight to the target.
            for (float time = 0.0f; time < fadeTime && fade == _quietFades; time += Singleton.RealTime.Delta)
            {
                _quietCoef = Mathf.Lerp(from, to, time / fadeTime);
                RaiseChange();
                yield return null;
            }
            // Only the latest fade snaps to the exact target, because the loop's last Lerp ends
            // short of it.
            if (fade == _quietFades)
            {
                _quietCoef = to;
                RaiseChange();
            }
        }

        private void RaiseChange()
        {
            if (ChangeEvent != null)
            {
                ChangeEvent(Get());
            }
        }
    }

    public class FlagOption
    {
        private readonly string _key;
        private bool _value;

        public FlagOption(string key, bool defaultValue)
        {
            _key = key;
            _value = StorageHelper.ReadBool(key, defaultValue);
        }

        public bool Get()
        {
            return _value;
        }

        public void Set(bool value)
        {
            _value = value;
            StorageManagerCached.Write(_key, value);
        }
    }

    public class ViolenceOption
    {
        public ViolenceType Get()
        {
            ViolenceType violence;
            // Parsing ignores case; an unrecognised value falls back to ADULT.
            return Enum.TryParse(DynamicConfig.Violence, true, out violence) ? violence : ViolenceType.ADULT;
        }
    }

    public static readonly Color BLOOD_COLOR_DEFAULT = new Color(0.55f, 0.0f, 0.0f, 1.0f);
    public static readonly Color BLOOD_COLOR_COLORED = new Color(0.2f, 0.6f, 0.1f, 1.0f);

    public readonly VolumeOption SoundVolume = new VolumeOption("Options.SoundVolume");
    public readonly VolumeOption MenuMusicVolume = new VolumeOption("Options.MenuMusicVolume");
    public readonly VolumeOption GameMusicVolume = new VolumeOption("Options.GameMusicVolume");
    public readonly FlagOption NotificationsEnable = new FlagOption("Options.NotificationsEnable", true);
    public readonly FlagOption GameRated = new FlagOption("Options.GameRated", false);
    public readonly ViolenceOption Violence = new ViolenceOption();

    public void SetQuiet(bool quiet)
    {
        SoundVolume.SetQuiet(quiet);
        MenuMusicVolume.SetQuiet(quiet);
        GameMusicVolume.SetQuiet(quiet);
    }
}
