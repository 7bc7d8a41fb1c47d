/*
 * Switches background music between a peace track and a war track on one Music component, scaling
 * each by its own maximum and the music-volume option. Init must run first; it subscribes to
 * option changes, which Destroy removes.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmotionMusic
{
    private const float CROSSFADE_DURATION = 1f;
    private const float PEACE_MUSIC_VOLUME = 0.6f;
    private const float WAR_MUSIC_VOLUME = 0.9f;

    private Music _emotion;
    /// <summary>
    /// Index into _clips: 0 is peace, 1 is war, and -1 after StopMusic matches no track.
    /// </summary>
    private int _currentPlayingMusicID;

    private readonly List<AudioClip> _clips = new List<AudioClip>();
    private readonly List<float> _maxVolumes = new List<float>();

    public void Init(AudioClip peaceTimeSound, AudioClip warTimeSound)
    {
        _clips.Add(peaceTimeSound);
        _maxVolumes.Add(PEACE_MUSIC_VOLUME);

        _clips.Add(warTimeSound);
        _maxVolumes.Add(WAR_MUSIC_VOLUME);

        GameObject go = new GameObject("Emotion");
        _emotion = go.AddComponent<Music>();
        _emotion.Init(_clips.ToArray());
        _currentPlayingMusicID = 0;

        Singleton.GameOptions.GameMusicVolume.ChangeEvent += OnGameMusicVolumeChanged;
    }

    public void Destroy()
    {
        Singleton.GameOptions.GameMusicVolume.ChangeEvent -= OnGameMusicVolumeChanged;
    }

    /// <summary>
    /// Reapplies the current track with zero fade so an option change is heard at once.
    /// </summary>
    private void OnGameMusicVolumeChanged(float volume)
    {
        SetMusic(_currentPlayingMusicID, 0.0f);
    }

    public void PeaceTime()
    {
        SetMusic(0, CROSSFADE_DURATION);
    }

    public void WarTime()
    {
        SetMusic(1, CROSSFADE_DURATION);
    }
    /// <summary>
    /// Sets every clip on each call: the chosen one to its maximum times the option volume, e.g.
    /// war 0.9 with option 0.5 gives 0.45, the rest to 0.
    /// </summary>
    private void SetMusic(int id, float fadeTime)
    {
        _currentPlayingMusicID = id;
        for (int i = 0; i < _clips.Count; ++i)
        {
            float volume = 0;
            if (i == _currentPlayingMusicID)
            {
                volume = _maxVolumes[i] * Singleton.GameOptions.GameMusicVolume.Get();
            }
            _emotion.SetMusic(i, volume, fadeTime);
        }
    }

    public void StopMusic()
    {
        SetMusic(-1, 0f);
    }
}
