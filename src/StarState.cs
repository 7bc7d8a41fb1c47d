/*
 * Animates one star through its spawn, pop-in and shot-out phases, all driven from Update.
 * SetState(true) enables drawing and resets the visuals to inactive. SetSpawnTime then either
 * activates the star at once or arms a millisecond countdown, after which the star appears at
 * scale 15 and shrinks toward 1 before IsShowed turns true. When the static OnShotingOut flag is
 * set, each star waits OrderIndex times the shared shot-out rate, then swaps to a bullet hole with
 * a hit effect and marks itself shot out. The sounds, effect prefab, mode and pause flags and the
 * rate are static, so every star shares them.
 */
using UnityEngine;

public class StarState : MonoBehaviour
{
    /// <summary>
    /// Child objects found by name in Awake; which of them is active is the star's visible state.
    /// </summary>
    private GameObject _activeStar;
    private GameObject _inactiveStar;
    private GameObject _bulletHole;

    private bool _showed = true;
    private int  _spawnTime;
    private bool _needToDraw;

	/// <summary>
	/// AmIOnTop and OnShotingOut are not set anywhere in this class, yet they gate Update for every
	/// star.
	/// </summary>
	public static AudioClip Sound = null;
    public static bool AmIOnTop = false;

    public static AudioClip ShotOutSound    = null;
    public static bool      OnShotingOut    = false;

	private static GameObject effectPrefab	= null;
	public static bool AnimationPause = false;
	public static bool NewStarsCreatingPause = false;

	private int _myOrderIndex = 0;
    private bool _shotedOut = false;

    private float _scale = 1f;
    /// <summary>
    /// Negative until shot-out begins; after that it holds the milliseconds left before this star
    /// is hit.
    /// </summary>
    private float _shotingStage = -1f;

    private static float _starsShotoutRate = 100f;

    public int OrderIndex
    {
        get
        {
            return _myOrderIndex;
        }
        set
        {
            _myOrderIndex = value;
        }
    }

    public bool IsShowed
    {
        get
        {
            return _showed;
        }

        set
        {
            _showed = value;
        }
    }

    public bool IsVisible
    {
        get
        {
            return _activeStar.active;
        }

        set
        {
        }
    }

    public bool IsShotedOut
    {
        get
        {
            return _shotedOut;
        }
        set
        {
            _shotedOut = value;
        }
    }

	void OnDestroy()
	{
		// Destroying any star clears these shared references for all stars; the next star's Awake
		// reloads the effect prefab and the sound.
		Sound = null;
		ShotOutSound = null;
		effectPrefab = null;
	}

    public static void RecalculateStarsShotoutRate( int totalStarsCount )
    {
        const int MIN_COUNT = 10;
        const float DELTA_COUNT = 20f;

        // Example: 10 or fewer stars give 160 ms per order step, 20 stars give 130 ms, and 30 or
        // more give 100 ms.
        float percentShowed = Mathf.Clamp01((totalStarsCount - MIN_COUNT) / DELTA_COUNT);
        float quickStarsRate = 100f;
        float slowStarsRate = 160f;

        _starsShotoutRate = slowStarsRate - (slowStarsRate - quickStarsRate) * percentShowed;
    }

	private void Awake()
	{
		// Every new star resets both shared pause flags to false.
		AnimationPause = false;
		NewStarsCreatingPause = false;
		IsShowed = false;

		if(null == effectPrefab)
		{
			effectPrefab = (GameObject) Resources.Load("HitEffects/HitEffectMetal/hit_effect_starsshotout", typeof(GameObject));
		}

        _activeStar   = Utils.FindObject(gameObject, "Active");
        _inactiveStar = Utils.FindObject(gameObject, "Inactive");
        _bulletHole = Utils.FindObject(gameObject, "BulletHole");
        _activeStar.SetActiveRecursively(false);
        _inactiveStar.SetActiveRecursively(true);
        _bulletHole.SetActiveRecursively(false);

        // The spawn sound comes from the GUI manager when in the GUI, otherwise from a
        // PostGameplayEvents in the scene. If neither is found, it stays null and spawns are
        // silent.
        if (null == Sound)
        {
            if( GUIUtils.IsInGUI )
            {
                Sound = GUIManager.Instance.OnBuySound;
            }
            else
            {
				var postPlayEvents = FindObjectOfType(typeof(PostGameplayEvents)) as PostGameplayEvents;
                if(null != postPlayEvents)
                {
                    Sound = postPlayEvents.OnBuySound;
                }
            }
        }
    }

    public void SetSpawnTime(int spawnTime)
    {
        // Zero shows the star immediately at scale 1 and marks it shown; any other value arms the
        // countdown and the scale-15 pop-in.
        if(0 == spawnTime)
        {
            _spawnTime = 0;
            _scale = 1f;
            _activeStar.SetActiveRecursively(true);
            _inactiveStar.SetActiveRecursively(false);

	        IsShowed = true;
        }
        else
        {
            _spawnTime = spawnTime;
            _scale = 15f;
	        IsShowed = false;
        }
    }

    public void SetState(bool isActive)
    {
        // This resets the star to inactive, so calling it after SetSpawnTime(0) hides a star that
        // call had just shown.
        _needToDraw = isActive;
        _activeStar.SetActiveRecursively(false);
        _inactiveStar.SetActiveRecursively(true);
        _bulletHole.SetActiveRecursively(false);
    }

    void Update()
    {
        if (!_needToDraw)
            return;

        if (!AmIOnTop) return;

		if(AnimationPause) return;

        if (OnShotingOut)
        {
            if (0 > _shotingStage)
            {
                // Example: at 130 ms per step, the star with OrderIndex 3 is hit about 390 ms
                // after shot-out starts. A star at OrderIndex 0 gets stage 0, never shows the hit,
                // and is only marked shot out.
                _shotingStage = _myOrderIndex * _starsShotoutRate;
            }
            else
            {
                float deltaTime = Time.deltaTime * 1000f;
                // The hit fires on the frame whose duration reaches the remaining stage, so it
                // happens once; after that the stage is pinned at 0.
                if (0 < _shotingStage && deltaTime >= _shotingStage)
                {
                    if (null != ShotOutSound)
                    {
                        Singleton.Sound.Play(ShotOutSound);
                    }
                    _bulletHole.transform.Rotate(0, 0, Random.Range(0f, 100f));
                    Vector3 offset = _bulletHole.transform.localPosition;
                    _bulletHole.transform.localPosition = new Vector3(offset.x + Random.Range(-1.5f, 1.5f), offset.y + Random.Range(-1.5f, 1.5f), offset.z);
                    _bulletHole.SetActiveRecursively(true);
                    _activeStar.SetActiveRecursively(false);

                    GameObject effect = Instantiate(effectPrefab) as GameObject;
                    effect.transform.parent = _activeStar.transform.parent;
                    effect.transform.localPosition = _activeStar.transform.localPosition;
                    effect.transform.localScale = new Vector3(10f, 10f, 10f);
                }

                _shotingStage -= deltaTime;

                if (0 >= _shotingStage)
                {
                    _shotingStage = 0f;
                    IsShotedOut = true;
                }
            }
        }
        else if (_spawnTime > 0)
        {
			if (!NewStarsCreatingPause)
			{
	            // Frame time is truncated to whole milliseconds before it is subtracted.
	            _spawnTime -= (int)(Time.deltaTime*1000f);

	            if(_spawnTime <= 0)
	            {
	                _activeStar.SetActiveRecursively(true);
	                _inactiveStar.SetActiveRecursively(false);
	                _activeStar.transform.localScale = new Vector3(_scale, _scale, 1f);

	                if(null != Sound)
	                {
                        Singleton.Sound.Play(Sound);
	                }
	            }
			}
        }
        else if(_scale > 1f)
        {
            // From scale 15, shrinking by 0.9 per frame reaches 1 on the 26th frame; only on a
            // later frame does the final branch set IsShowed.
            _scale *= 0.9f;
            if(_scale < 1f)
            {
                _scale = 1f;
            }

            _activeStar.transform.localScale = 
                new Vector3(_scale, _scale, 1f);
        }
        else
        {
            IsShowed = true;
        }
    }
}
