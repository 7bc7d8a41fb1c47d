/*
 * Plays clips on a growing pool of AudioSource components at the global sound volume, with an
 * optional highlighted track. While that track plays, every other clip is scaled by
 * HighlightedCoeff. Volumes are recomputed when the volume option changes, when the highlighted
 * clip starts and when it is stopped. Sources paused by SetPause are held out of reuse until they
 * resume.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sound : MonoBehaviour
{
    private readonly List<AudioSource> _sources = new List<AudioSource>();
    /// <summary>
    /// Paused sources are not playing, but they must not be handed to a new clip, or resuming would
    /// restart the wrong sound.
    /// </summary>
    private readonly List<AudioSource> _paused = new List<AudioSource>();

    public float HighlightedCoeff { get; set; }
    public AudioClip HighlightedTrack { get; set; }

    private void Awake()
    {
        HighlightedCoeff = 1.0f;
        Singleton.GameOptions.SoundVolume.ChangeEvent += OnSoundVolumeChanged;
    }

    private void OnDestroy()
    {
        // The Created check stops the Singleton.GameOptions access from recreating the root while
        // the game shuts down.
        if (Singleton.Created)
        {
            Singleton.GameOptions.SoundVolume.ChangeEvent -= OnSoundVolumeChanged;
        }
    }

    public void Play(AudioClip clip)
    {
        Play(clip, false);
    }

    public void Play(AudioClip clip, bool loop)
    {
        if (clip == null)
        {
            return;
        }
        // Reuses an idle source that is not paused and otherwise adds a new one. The pool
        // therefore grows to the largest number of clips that played at once.
        AudioSource source = _sources.Find(s => !s.isPlaying && !_paused.Contains(s));
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.bypassEffects = true;
            _sources.Add(source);
        }
        source.clip = clip;
        source.loop = loop;
        // For example, a volume of 0.8 with a coefficient of 0.5 gives 0.4 for other clips while
        // the highlighted track plays, and 0.8 for the track itself.
        source.volume = Singleton.GameOptions.SoundVolume.Get() * CheckForHighlight(clip);
        source.Play();
        // Starting the highlighted track dims the sources that are already playing, which the
        // per-source volume set above cannot do.
        if (clip == HighlightedTrack)
        {
            UpdateVolumes();
        }
    }

    public void Stop(AudioClip clip)
    {
        foreach (AudioSource source in FindSources(clip))
        {
            source.Stop();
            // Removing the source from the paused list keeps a later resume from restarting a
            // stopped clip.
            _paused.Remove(source);
        }
        if (clip == HighlightedTrack)
        {
            ResetHighlightedTrack();
        }
    }

    public bool IsPlaying(AudioClip clip)
    {
        return FindSources(clip).Exists(s => s.isPlaying);
    }

    public void SetPause(bool pause)
    {
        if (pause)
        {
            // Paused sources are no longer playing, so a second pause request adds no duplicates
            // to _paused.
            foreach (AudioSource source in _sources.FindAll(s => s.isPlaying))
            {
                source.Pause();
                _paused.Add(source);
            }
            return;
        }
        foreach (AudioSource source in _paused)
        {
            source.Play();
        }
        _paused.Clear();
    }

    public int GetTimeSamples(AudioClip clip)
    {
        AudioSource source = FindSources(clip).Find(s => s.isPlaying);
        return source != null ? source.timeSamples : 0;
    }

    public void ChangeVolume(AudioClip clip, float volume)
    {
        foreach (AudioSource source in FindSources(clip))
        {
            source.volume = volume * CheckForHighlight(clip);
        }
    }

    public float CheckForHighlight(AudioClip clip)
    {
        // The coefficient applies only to clips other than the highlighted one, and only while
        // that track is actually playing on some source.
        if (HighlightedTrack == null || clip == HighlightedTrack || !IsPlaying(HighlightedTrack))
        {
            return 1.0f;
        }
        return HighlightedCoeff;
    }

    public void ResetHighlightedTrack()
    {
        HighlightedTrack = null;
        HighlightedCoeff = 1.0f;
        UpdateVolumes();
    }

    private List<AudioSource> FindSources(AudioClip clip)
    {
        // A null clip matches no sources.
        return _sources.FindAll(s => clip != null && s.clip == clip);
    }

    private void UpdateVolumes()
    {
        float volume = Singleton.GameOptions.SoundVolume.Get();
        foreach (AudioSource source in _sources)
        {
            source.volume = volume * CheckForHighlight(source.clip);
        }
    }

    private void OnSoundVolumeChanged(float volume)
    {
        UpdateVolumes();
    }
}
