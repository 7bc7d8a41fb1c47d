/*
 * Makes a car's glass breakable. The child hit target forwards hits here, and after three hits
 * with glass present the glass is destroyed and a shatter sound plays. With FX quality off the
 * glass is removed at start and hits do nothing.
 */
using UnityEngine;
using System;

public class Car : MonoBehaviour, IHitTarget 
{
    const int HITS_COUNT = 3;
	
    GameObject _glass;
	int _hitsLeft;
    GameObject _sound;

	// Use this for initialization
	public void Awake () 
    {
        GetComponentInChildren<HitTarget>().Base = this;
        _glass = transform.FindChild("Glass").gameObject;       

        if (!Singleton.Quality.FX)
        {
            Destroy(_glass);
            _glass = null;
            return;
        }

        _hitsLeft = HITS_COUNT;

        SetupSound();
	}

    public void OnTagged() { }
	
	public void OnHit (HitParams hitParams) 
    {
		// The null check comes first, so no count is kept without glass; destroyed glass compares
		// equal to null under Unity's object equality.
		if (_glass != null && --_hitsLeft <= 0)
		{			
			BreakGlass();
		}
	}

    void SetupSound()
    {
        UnityEngine.Object fxObj = Resources.Load("Car/GlassShatterSound");
        _sound = GameObject.Instantiate(fxObj) as GameObject;
        _sound.transform.parent = transform;
        _sound.transform.localPosition = Vector3.zero;

        _sound.SetActive(false);
    }

    void BreakGlass()
    {        
		GameObject.Destroy(_glass);

        _sound.SetActive(true);
        _sound.GetComponent<AudioSource>().volume = Singleton.GameOptions.SoundVolume.Get();
        _sound.GetComponent<AudioSource>().Play();
        Destroy(_sound, _sound.GetComponent<AudioSource>().clip.length);
    }

    public void OnHitMissed() { }
    public void OnStun(int sourceGUID) { }
    public void OnBlow (HitParams hitParams) { }
	public void OnKnifeHit (HitParams hitParams) { }
}
