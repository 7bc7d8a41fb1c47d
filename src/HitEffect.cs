/*
 * Spawns HitEffectPrefab at the hit point when hit effects are enabled in quality settings,
 * optionally aligned with the surface normal, and destroys the spawned object one second later.
 */
using System.Collections;
using UnityEngine;

public class HitEffect : MonoBehaviour
{
	public GameObject HitEffectPrefab = null;
	public bool UseSurfaceNormal      = false;

	public void OnHit(HitParams hitParams)
	{
		if(!Singleton.Quality.HitEffects)
		{
			return;
		}

		Quaternion rotation = UseSurfaceNormal
			? Quaternion.LookRotation(hitParams.HitInfo.normal)
			: Quaternion.identity;
		
		var go = Instantiate(HitEffectPrefab,
				             hitParams.HitInfo.point,
				             rotation) as GameObject;

		if(UseSurfaceNormal)
		{
			// After the forward axis is aligned with the normal, the instance is turned a further
			// 90 degrees about its X axis.
			go.transform.Rotate(90, 0, 0);
		}

		// The removal coroutine only starts while this object is active; otherwise the spawned
		// effect is not scheduled for removal here.
		if(gameObject.active) 
		{
			StartCoroutine(DestroyAfter(go, 1));
		}
	}

	private static IEnumerator DestroyAfter(GameObject go, float t)
	{
		yield return new WaitForSeconds(t);
		GameObject.Destroy(go);
		yield break;
	}

}
