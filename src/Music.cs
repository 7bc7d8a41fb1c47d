/*
 * Fades a set of looping music tracks in and out, each on its own AudioSource added to this
 * GameObject. Init wraps every AudioClip in a Clip, which starts silent and stopped. SetMusic
 * starts a fade on one track by index, and Update advances every track's fade by the frame time,
 * so several tracks can cross-fade at once. A track starts playing when it is given a non-zero
 * volume or a fade, and stops when it reaches zero.
 */
using UnityEngine;


public class Music : MonoBehaviour
{
	public AudioClip[] SourceClips;
	Clip[] _clips;

	void Awake()
	{
		// With no clips assigned, setup is left to an explicit Init call.
		if(SourceClips == null)
			return;
		
		Init(SourceClips);
	}

	public void Init(AudioClip[] sourceClips)
	{
		SourceClips = sourceClips;
		// Clips keep the order of SourceClips, so a clipID in SetMusic is an index into that
		// array.
		_clips = new Clip[SourceClips.Length];
		for(int i = 0 ; i < SourceClips.Length ; ++i)
		{
			AudioSource audio = gameObject.AddComponent<AudioSource>();
			audio.bypassEffects = true;
			Clip clip = new Clip(audio, SourceClips[i]);
			_clips[i] = clip;
		}
	}

	void Update()
	{
		float dt = Time.deltaTime;
		foreach (Clip clip in _clips) {
			clip.Update(dt);
		}
	}

	public void SetMusic(int clipID, float volume, float changeTime)
	{
		// clipID must be between 0 and SourceClips.Length - 1.
		_clips[clipID].SetVolume(volume, changeTime);
	}

	class Clip
	{
		public Clip(AudioSource audio, AudioClip clip)
		{
			m_audio = audio;
			m_audio.clip = clip;
			m_audio.playOnAwake = false;
			// A pan level of 0 plays the track as 2D sound, whatever the listener's position.
			m_audio.panLevel = 0;
			m_audio.rolloffMode = AudioRolloffMode.Linear;
			m_audio.loop = true;
			m_audio.volume = 0;
			m_audio.Stop();
			m_changing = false;
		}

		// Setting
		public void SetVolume(float volume, float changeTime)
		{
			// Asking for the current volume does nothing, so a fade that passes through 0.5 on its
			// way to 1 keeps running after SetVolume(0.5, t).
			if (Mathf.Approximately(m_audio.volume, volume)) {
				return;
			}

			if (Mathf.Approximately(changeTime, 0)) {
				m_audio.volume = volume;
				if (Mathf.Approximately(volume, 0)) {
					m_audio.Stop();
				} else if (!m_audio.isPlaying) {
					m_audio.Play();
				}
				m_changing = false;
				return;
			}
				
			// A fade starts from the current volume, so a track at 0.4 that is told SetVolume(0,
			// 2) fades from 0.4 to 0 over two seconds.
			m_sourceVolume = m_audio.volume;
			m_targetVolume = volume;
			m_changeTime = changeTime;
			m_timer = 0;
			m_changing = true;
			if (!m_audio.isPlaying) {
				m_audio.Play();
			}
		}

		// Update
		public void Update(float dt)
		{
			if (!m_changing) {
				return;
			}

			// Update volume
			m_timer += dt;
			if (m_timer >= m_changeTime) {
				m_audio.volume = m_targetVolume;
				if (Mathf.Approximately(m_targetVolume, 0)) {
					m_audio.Stop();
				}
				m_changing = false;
			} else {
				// With changeTime 2, at 0.5 seconds a fade from 0 to 1 gives 0.25.
				m_audio.volume = Mathf.Lerp(m_sourceVolume, m_targetVolume, m_timer / m_changeTime);
			}
		}

		// Fields
		AudioSource m_audio;
		float m_changeTime;
		float m_timer;
		float m_sourceVolume;
		float m_targetVolume;
		bool m_changing;
	}
}
