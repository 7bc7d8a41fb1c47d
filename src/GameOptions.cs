using System;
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

    public class VolumeOption
    {
        private const float QUIET_COEF = 0.3f;

        private readonly string _key;
        private float _value;
        private bool _quiet;

        public event Action<float> ChangeEvent;
        public event Action<float> ChangeEventSpecial;

        public VolumeOption(string key)
        {
            _key = key;
            _value = StorageHelper.ReadXml<float>(key, 1.0f);
        }

        public float Get()
        {
            return _quiet ? _value * QUIET_COEF : _value;
        }

        public float GetBaseValue()
        {
            return _value;
        }

        public void Set(float value)
        {
            _value = Mathf.Clamp01(value);
            StorageManagerCached.WriteCached(_key, _value);
            if (ChangeEventSpecial != null)
            {
                ChangeEventSpecial(_value);
            }
            RaiseChange();
        }

        public void SetQuiet(bool quiet)
        {
            if (_quiet != quiet)
            {
                _quiet = quiet;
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
