/*
 * Pools bullet trail objects per trail type and hands them out for shots. The constructor loads
 * one prefab per type, preloads its textures, and creates ten inactive instances of each under a
 * shared root. Shoot and Show then pick the next inactive instance round-robin and start it
 * through the trail, while DoUpdate ticks every pooled trail. When the quality setting disables
 * bullet trails the constructor builds nothing, and every public method except HideEternal returns
 * at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletTrailManager
{
    /// <summary>
    /// Values index the pool arrays; Count sizes them and None is not a valid index.
    /// </summary>
    public enum TrailType
    {
        None = -1,
        Assault = 0,
        Pink = 1,
        Laser = 2,
        Player = 3,
        LaserPlayer = 4,
        Chain = 5,
        Spline = 6,
        LaserFallout = 7,
        Count // 8
    };

    private GameObject [] _trailsPrefabs;
    private List<BulletTrail>[] _trailGroups;
    /// <summary>
    /// For each type, the index where the next search for a free trail starts: one past the last
    /// trail handed out.
    /// </summary>
    private int[] _possibleAvailableTrailID;
    private int _maxTrailsCount = 10;

    public BulletTrailManager()
    {
        // Leaves all arrays null; the same flag check at the top of the public methods keeps them
        // from being touched.
        if (!Singleton.Quality.BulletTrails)
        {
            return;
        }

        _trailsPrefabs = new GameObject[(int)TrailType.Count];
        _trailGroups = new List<BulletTrail>[(int)TrailType.Count];
        _possibleAvailableTrailID = new int[(int)TrailType.Count];

        _trailsPrefabs[(int)TrailType.Assault] = Resources.Load("BulletTrail/BulletTrailAssault") as GameObject;
        _trailsPrefabs[(int)TrailType.Pink] = Resources.Load("BulletTrail/BulletTrailPink") as GameObject;
        _trailsPrefabs[(int)TrailType.Laser] = Resources.Load("BulletTrail/BulletTrailLaser") as GameObject;
        _trailsPrefabs[(int)TrailType.Player] = Resources.Load("BulletTrail/BulletTrailPlayer") as GameObject;
        _trailsPrefabs[(int)TrailType.LaserPlayer] = Resources.Load("BulletTrail/BulletTrailLaserPlayer") as GameObject;
        _trailsPrefabs[(int)TrailType.Chain] = Resources.Load("BulletTrail/BulletTrailChain") as GameObject;
		_trailsPrefabs[(int)TrailType.Spline] = Resources.Load("BulletTrail/BulletTrailSpline") as GameObject;
        _trailsPrefabs[(int)TrailType.LaserFallout] = Resources.Load("BulletTrail/BulletTrailLaserFallout") as GameObject;

        PreloadPrefabs();

		GameObject trailsRootFolder = new GameObject("Trails");
        for (int i = 0; i != _trailGroups.Length; ++i)
        {
            // Types without a loaded prefab get no pool list.
            if (null == _trailsPrefabs[i])
            {
                continue;
            }
            _trailGroups[i] = new List<BulletTrail>();

            for (int k = 0; k != _maxTrailsCount; ++k)
            {
                GameObject goTrail = GameObject.Instantiate(_trailsPrefabs[i]) as GameObject;
                goTrail.transform.parent = trailsRootFolder.transform;
                _trailGroups[i].Add(goTrail.GetComponent<BulletTrail>());
                // Pooled instances start inactive, which is what marks them free for
                // FindFirstAvailableTrailID.
                goTrail.SetActive(false);
            }

            _possibleAvailableTrailID[i] = 0;
        }
    }

    private void PreloadPrefabs()
    {
        foreach (GameObject prefab in _trailsPrefabs)
        {
            if (null == prefab)
            {
                continue;
            }
            // Each prefab is instantiated once so its textures can be preloaded, then destroyed
            // 0.01 s later.
            GameObject instance = (GameObject)GameObject.Instantiate(prefab);
            TexturesPreloader.Preload(instance);
            GameObject.Destroy(instance, 0.01f);
        }
    }

    public void DoUpdate()
    {
        if (!Singleton.Quality.BulletTrails)
        {
            return;
        }

        foreach (List<BulletTrail> trailGroup in this._trailGroups)
        {
            foreach(BulletTrail trail in trailGroup)
            {
                trail.DoUpdate();
            }
        }
    }
    
    /// <summary>
    /// Scans at most _maxTrailsCount slots, starting at the hint and wrapping to 0, and returns the
    /// first whose GameObject is inactive, or -1 when all are in use. Example: with a hint of 8,
    /// slots 8 and 9 active and slot 0 idle, it returns 0.
    /// </summary>
    private int FindFirstAvailableTrailID(TrailType type, int currentTrailID)
    {
        for (int i = 0; i < _maxTrailsCount; ++i)
        {
            if (currentTrailID >= _maxTrailsCount)
            {
                currentTrailID = 0;
            }
            if (!_trailGroups[(int)type][currentTrailID].gameObject.activeInHierarchy)
            {
                return currentTrailID;
            }

            ++currentTrailID;
        }

        return -1;
    }

    public Transform Shoot(TrailType type, Vector3 shootFrom, Vector3 shootTo)
    {
        if (!Singleton.Quality.BulletTrails)
        {
            return null;
        }

        int availableID = FindFirstAvailableTrailID(type, this._possibleAvailableTrailID[(int)type]);
        if (availableID < 0)
        {
            return null;
        }

        BulletTrail bt = _trailGroups[(int)type][availableID];
        bt.Blink(shootFrom, shootTo);
        // Advancing the hint past the used slot spreads reuse across the pool; a value of 10 wraps
        // on the next search.
        _possibleAvailableTrailID[(int)type] = availableID + 1;
        return bt.gameObject.transform;
    }

    public BulletTrail Show(TrailType type, Vector3 posFrom, Vector3 posTo)
    {
        if (!Singleton.Quality.BulletTrails)
        {
            return null;
        }

        int availableID = FindFirstAvailableTrailID(type, this._possibleAvailableTrailID[(int)type]);
        if (availableID < 0)
        {
            return null;
        }

        // Unlike Shoot, this returns the trail itself so the caller can later pass it to
        // HideEternal.
        _trailGroups[(int)type][availableID].Show(posFrom, posTo);
        _possibleAvailableTrailID[(int)type] = availableID + 1;
        return _trailGroups[(int)type][availableID];
    }

    public void HideEternal(BulletTrail trail)
    {
        if (null != trail)
        {
            trail.Hide();
        }
    }

    public void HideAllTrails()
    {
        if (!Singleton.Quality.BulletTrails)
        {
            return;
        }

        for (int i = 0; i != _trailGroups.Length; ++i)
        {
            foreach (BulletTrail trail in _trailGroups[i])
            {
                if (trail != null)
                {
                    trail.Hide();
                }
            }
        }
    }
}
