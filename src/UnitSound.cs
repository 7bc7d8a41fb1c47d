/*
 * Gives a unit its own positional AudioSource and routes its sounds. Init adds the source to the
 * host, subscribes to sound volume changes and loads the weapon's shot clip. Destroy must be
 * called to unsubscribe, after which methods that use the source can no longer be called. Hit
 * sounds go through the location sound player, while shots and speech play a clip on this source.
 */
using UnityEngine;

public class UnitSound
{
    private AudioSource _source;
    private AudioClip _shotClip;
    Unit _unit;

    public void Init(Unit host)
    {
        _source = host.gameObject.AddComponent<AudioSource>();
        // Linear rolloff from 0 to 50 makes the volume fall evenly from full at the unit to silent
        // 50 units away.
        _source.rolloffMode = AudioRolloffMode.Linear;
        _source.minDistance = 0.0f;
        _source.maxDistance = 50.0f;
        _source.volume = Singleton.GameOptions.SoundVolume.Get();
        Singleton.GameOptions.SoundVolume.ChangeEvent += OnSoundVolumeChnaged;

        // инициализация звука выстрела
        UnitWeaponProp weaponProp = host.GetProp().Weapon;
        if(weaponProp != null)
        {
            // A shot sound name such as rifle resolves to Assets/Sounds/Unit/rifle.wav. Without a
            // weapon the clip stays null.
            string path = "Assets/Sounds/Unit/" + weaponProp.ShotSount + ".wav";
            _shotClip = Zenmetor.AssetBundles.AssetBundles.Load(path) as AudioClip;
        }

        _unit = host;
    }

    public void Destroy()
    {
        Singleton.GameOptions.SoundVolume.ChangeEvent -= OnSoundVolumeChnaged;
        _source = null;
        _shotClip = null;
        _unit = null;
    }

    public UnitAudioChannel GetHitAudioChannel(HitParams hitParams)
    {
        // A critical hit takes precedence over the hit zone.
        if(hitParams.IsCrit)
            return UnitAudioChannel.CriticalShot;

        switch(hitParams.HitZone)
        {
            case HitTargetHuman.HitZone.Regular:
                return UnitAudioChannel.LegShot;
            case HitTargetHuman.HitZone.Vital:
                return UnitAudioChannel.BodyShot;
            case HitTargetHuman.HitZone.Killed:
                return UnitAudioChannel.HeadShot;
            default:
                return UnitAudioChannel.BodyShot;
        }
    }

    public void PlayShotSound()
    {
        PlaySound(_shotClip);
    }

    private bool UseSingletonSound(UnitAudioChannel type)
    {
        switch (type)
        {
            case UnitAudioChannel.HeadShot:
            case UnitAudioChannel.BodyShot:
            case UnitAudioChannel.LegShot:
            case UnitAudioChannel.CriticalShot:
            case UnitAudioChannel.KnifeHit:
                return true;
            default:
                return false;
        }
    }

    public void Play(UnitAudioChannel type)
    {
        // Hit and knife channels are flagged true for the location sound player; all other
        // channels pass false.
        bool useSingleton = UseSingletonSound(type);

        World.LocationSounds.PlayUnitSound(type, _unit, useSingleton);
    }

    public void PlaySound(AudioClip clip)
    {
        _source.clip = clip;
        _source.Play();
    }

    private void OnSoundVolumeChnaged(float volume)
    {
        _source.volume = volume;
    }

    public void Speech(string filename)
    {
        PlaySound(Zenmetor.AssetBundles.AssetBundles.Load(filename) as AudioClip);
    }

    public void Stop()
    {
        _source.Stop();
    }

    public bool Playing { get { return _source.isPlaying; } }
}
