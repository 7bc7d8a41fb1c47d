/*
 * Keeps a fixed pool of ten explosion effects built once from a resource prefab, so explosions
 * reuse inactive instances instead of instantiating. Awake loads the prefab, preloads its textures
 * through a throwaway copy, builds the pool and then measures the effect length; Explode activates
 * a free instance at a position, and a coroutine deactivates it after that length.
 */
using System.Collections;
using UnityEngine;

public class ExplosionsPool : MonoBehaviour {

    private const string OBJECT_NAME = "ExplosionsPool";
    private const string EXPLOSION_RESOURCE_PATH = "Particles/Explosion_big";
    private const int EXPLOSIONS_MAX_COUNT = 10;
	
    private float _explosionDuration;
    private readonly GameObject[] _explosions = new GameObject[EXPLOSIONS_MAX_COUNT];

    public static ExplosionsPool Create()
    {
        return new GameObject(OBJECT_NAME).AddComponent<ExplosionsPool>();
	}

    /// <summary>
    /// Scans the whole array without stopping, so the last inactive instance wins; when all ten are
    /// active the request is dropped.
    /// </summary>
    public void Explode(Vector3 position, Vector3 lookAtPosition)
    {
        GameObject explosion = null;
        for(int i = 0; i < _explosions.Length; ++i)
        {
            if (!_explosions[i].active)
            {
                explosion = _explosions[i];
            }
        }
        if (explosion == null)
        {
            return;
        }
        Explode(explosion, position, lookAtPosition);
    }

    private void Awake()
	{
        Object prefab = Resources.Load(EXPLOSION_RESOURCE_PATH);
        PrefetchExplosionTextures(prefab);
        CreatePool(prefab);
        // Must run after CreatePool because it reads _explosions[0]; this one measured duration is
        // used for every instance.
        _explosionDuration = GetMaxPSDuration(_explosions[0]);
	}

    private void PrefetchExplosionTextures(Object prefab)
    {
        var obj = Instantiate(prefab) as GameObject;
        TexturesPreloader.Preload(obj);
        Destroy(obj);
    }

    private void CreatePool(Object prefab)
    {
        for (int i = 0; i < _explosions.Length; ++i)
        {
            var obj = (GameObject)Instantiate(prefab);
            obj.transform.parent = transform;
            obj.SetActiveRecursively(false);
            _explosions[i] = obj;
        }
    }

    private float GetMaxPSDuration(GameObject go)
    {
        var maxDuration = 0f;
        // Passes true so inactive children count, since pool instances are deactivated when this
        // runs.
        var psList = go.GetComponentsInChildren<ParticleSystem>(true);
        foreach(var ps in psList)
        {
            if (ps.duration > maxDuration)
            {
                maxDuration = ps.duration;
            }
        }
        return maxDuration;
    }

    private void Explode(GameObject explosion, Vector3 position, Vector3 lookAtPosition)
    {
        explosion.transform.position = position;
        explosion.transform.LookAt(lookAtPosition);
        explosion.SetActiveRecursively(true);
        explosion.GetComponent<ParticleSystem>().Play(true);
        StartCoroutine(DisableExplosionEfterItComplete(explosion));
    }

    /// <summary>
    /// Deactivating the instance is what makes it selectable again by Explode.
    /// </summary>
    private IEnumerator DisableExplosionEfterItComplete(GameObject explosion)
    {
        yield return new WaitForSeconds(_explosionDuration);
        explosion.SetActiveRecursively(false);
    }
}
