/*
 * Binds three volume sliders and a notifications toggle to the stored game options. Each slider
 * gets its stored value once its knob exists, retried every frame from Update, and every drag
 * writes the new value back. The toggle flips the stored flag, swaps its ON and OFF children and
 * informs the notification manager.
 */
using System;
using UnityEngine;
using static AJavaTools;

public class OptionsTab : MonoBehaviour
{
    UISlider _soundEffects;
    UISlider _menuMusic;
    UISlider _gameplayMusic;
    UIButton _gameNotifications;

    /// <summary>
    /// Each flag records that its slider already holds the stored value, so later frames don't
    /// overwrite the user's drags.
    /// </summary>
    bool _wasSoundEffectsSet = false;
    bool _wasMenuMusicSet = false;
    bool _wasGameplayMusicSet = false;

    void Awake()
    {
        _soundEffects = Utils.FindComponent<UISlider>(transform, "SoundSlider");
        _menuMusic = Utils.FindComponent<UISlider>(transform, "MenuSlider");
        _gameplayMusic = Utils.FindComponent<UISlider>(transform, "GameplaySlider");
        _gameNotifications = Utils.FindComponent<UIButton>(transform, "NotificationsButton");
    }

    void Start()
    {
        _soundEffects.SetInputDelegate(OnSoundEffectsDragged);
        _menuMusic.SetInputDelegate(OnMenuMusicDragged);
        _gameplayMusic.SetInputDelegate(OnGameplayMusicDragged);

        TryToInitKnobs();

        GUIUtils.HookButton(_gameNotifications, ToggleNotifications);
        SetNotificationsButton(Singleton.GameOptions.NotificationsEnable.Get());  
    }

    void Update()
    {
        // Knobs may not exist yet at Start, so initialization is retried each frame until all
        // three sliders are set.
        TryToInitKnobs();
    }

    void OnDestroy()
    {   
        GUIUtils.UnHookButton(_gameNotifications);
    }

    void TryToInitKnobs()
    {
        if(!_wasSoundEffectsSet && _soundEffects.GetKnob() != null)
        {
            _soundEffects.Value = Singleton.GameOptions.SoundVolume.GetBaseValue();
            _wasSoundEffectsSet = true;
        }

        if (!_wasMenuMusicSet && _menuMusic.GetKnob() != null)
        {
            _menuMusic.Value = Singleton.GameOptions.MenuMusicVolume.GetBaseValue();
            _wasMenuMusicSet = true;
        }

        if (!_wasGameplayMusicSet && _gameplayMusic.GetKnob() != null)
        {
            _gameplayMusic.Value = Singleton.GameOptions.GameMusicVolume.GetBaseValue();
            _wasGameplayMusicSet = true;
        }

        // Cached storage is flushed on every call, so volumes written by the drag handlers are
        // saved within a frame.
        StorageManagerCached.Flush();
    }

    public void OnSoundEffectsDragged(ref POINTER_INFO ptr)
    {
        // Only drag events write the volume; other input events are ignored.
        if(POINTER_INFO.INPUT_EVENT.DRAG == ptr.evt)
        {
            Singleton.GameOptions.SoundVolume.Set(_soundEffects.Value);
        }
    }

    public void OnMenuMusicDragged(ref POINTER_INFO ptr)
    {
        if (POINTER_INFO.INPUT_EVENT.DRAG == ptr.evt)
        {
            Singleton.GameOptions.MenuMusicVolume.Set(_menuMusic.Value);
        }
    }

    public void OnGameplayMusicDragged(ref POINTER_INFO ptr)
    {
        if (POINTER_INFO.INPUT_EVENT.DRAG == ptr.evt)
        {
            Singleton.GameOptions.GameMusicVolume.Set(_gameplayMusic.Value);
        }
    }


    void ToggleNotifications()
    {
        // Inverts the stored flag rather than the button's look, so the button always follows
        // storage.
        SetNotifications(!Singleton.GameOptions.NotificationsEnable.Get());
    }

    void SetNotifications(Boolean isEnabled)
    {
        Singleton.GameOptions.NotificationsEnable.Set(isEnabled);
        SetNotificationsButton(isEnabled);
        ANotificationManager.SetEnabled(isEnabled);
    }

    void SetNotificationsButton(Boolean isEnabled)
    {
        // Exactly one of the ON and OFF children is visible.
        _gameNotifications.transform.FindChild("ON").gameObject.SetActiveRecursively(isEnabled);
        _gameNotifications.transform.FindChild("OFF").gameObject.SetActiveRecursively(!isEnabled);
    }
}
