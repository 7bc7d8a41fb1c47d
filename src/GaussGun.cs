/*
 * Hit-scan beam weapon: each Shot plays a muzzle effect, finds every live enemy whose chest lies
 * within radius r of the ray's line, hits each one and plays a hit effect at its chest. Start
 * fills two fixed effect pools under this object, three shot effects and ten hit effects, with the
 * prefabs chosen by the weapon type that Create sets. A pooled effect is free while its GameObject
 * is inactive. Playing an effect activates it, and a coroutine deactivates it after the effect's
 * duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GaussGun : MonoBehaviour
{
    /// <summary>
    /// Names for one gauss gun variant: the holder GameObject name and the asset paths of its shot
    /// and hit effect prefabs, set once in the constructor.
    /// </summary>
    private class GaussGunConfig
    {
        public GaussGunConfig(
            string holderName,
            string shotEffectPrefabPath,
            string hitEffectPrefabPath)
        {
            HolderName = holderName;
            ShotEffectPrefabPath = shotEffectPrefabPath;
            HitEffectPrefabPath = hitEffectPrefabPath;
        }

        public string HolderName { get; private set; }
        public string ShotEffectPrefabPath { get; private set; }
        public string HitEffectPrefabPath { get; private set; }
    }

    /// <summary>
    /// Pool sizes: while all three shot effects are playing, a further shot shows no muzzle effect;
    /// likewise beyond ten simultaneous hit effects.
    /// </summary>
    private const int SHOT_EFFECTS_MAX_COUNT = 3;
    private const int HIT_EFFECTS_MAX_COUNT = 10;

    private const float DEBUG_RAY_LENGTH = 200.0f;
    private const int DEBUG_NUM_RAYS = 64;
    private const float DEBUG_DRAW_DURATION = 1.0f;

    /// <summary>
    /// Only CHAIN and CHAIN_RED have entries; Create or effect loading with any other type throws
    /// KeyNotFoundException from the lookup.
    /// </summary>
    private static readonly Dictionary<Weapon.EType, GaussGunConfig> Config = new Dictionary<Weapon.EType, GaussGunConfig>
    {
        { 
            Weapon.EType.CHAIN, 
            new GaussGunConfig(
                "GaussGun",
                "Assets/Weapons/MuzzleFlash/GaussGunShotFX.prefab",
                "Assets/Weapons/MuzzleFlash/GaussGunHitFX.prefab") 
        },
        { 
            Weapon.EType.CHAIN_RED, 
            new GaussGunConfig(
                "GaussGunRed",
                "Assets/Weapons/MuzzleFlash/GaussGunShotFXRed.prefab",
                "Assets/Weapons/MuzzleFlash/GaussGunHitFXRed.prefab") 
        }
    };

    private Weapon.EType _gaussGunType = Weapon.EType.CHAIN;

    private GameObject[] _shotEffects = new GameObject[SHOT_EFFECTS_MAX_COUNT];
    /// <summary>
    /// For each shot effect, every ParticleSystem in its hierarchy, inactive ones included, cached
    /// so firing does not search the hierarchy.
    /// </summary>
    private ParticleSystem[][] _shotEffectsPSS = new ParticleSystem[SHOT_EFFECTS_MAX_COUNT][];
    /// <summary>
    /// Longest duration among the first shot effect's particle systems; every shot effect stays
    /// active for this long.
    /// </summary>
    private float _shotEffectDuration = 0.0f;

    private ParticleSystem[] _hitEffects = new ParticleSystem[HIT_EFFECTS_MAX_COUNT];

	private static Color DEBUG_RAY_COLOR = new Color(1.0f, 0.0f, 1.0f, 0.5f);

    /// <summary>
    /// The type is set right after AddComponent and before Start runs, so LoadEffects picks the
    /// prefabs of the requested variant.
    /// </summary>
    public static GaussGun Create(Weapon.EType gaussGunType)
    {
        GameObject obj = new GameObject(Config[gaussGunType].HolderName);
        GaussGun gaussGun = obj.AddComponent<GaussGun>();
        gaussGun.SetType(gaussGunType);

        return gaussGun;
    }

    /// <summary>
    /// Returns true when at least one unit lay within r of the ray. The muzzle effect is drawn even
    /// when nothing is hit, and each hit unit gets OnHit before its hit effect.
    /// </summary>
    public bool Shot(HitParams hitParams, Transform muzzleDummy, float r)
    {
        DrawShotEffect(hitParams.HitRay, muzzleDummy);

        List<Unit> unitList = GetUnitsNearRay(hitParams.HitRay, r);
        foreach (Unit unit in unitList)
        {
            unit.OnHit(hitParams);
            DrawHitEffectOnUnit(unit);
        }

        return unitList.Count > 0;
    }   
    
    private void SetType(Weapon.EType gaussGunType)
    {
        _gaussGunType = gaussGunType;
    }
    
 	private void Start()
	{
        LoadEffects();
	}

	private void OnDestroy()
	{
		_shotEffects = null;
		_shotEffectsPSS = null;
		_hitEffects = null;
	}
	
	/// <summary>
	/// After both pools are filled, every effect is reparented under this object, so the effects
	/// move with it and are destroyed along with it.
	/// </summary>
	private void LoadEffects()
	{
		LoadShotEffect();
		LoadHitEffect();

		foreach (GameObject obj in _shotEffects)
		{
			obj.transform.parent = base.transform;
		}
		
		foreach (ParticleSystem ps in _hitEffects)
		{
			ps.transform.parent = base.transform;
		}	
	}
	
	private void LoadShotEffect()
	{
		Object asset = Zenmetor.AssetBundles.AssetBundles.Load(Config[_gaussGunType].ShotEffectPrefabPath);

		// Each copy goes on the PlayerWeapon layer and starts inactive, which marks it free for
		// GetAvailableShotEffectID.
		for (int i = 0; i < _shotEffects.Length; ++i)
		{
			GameObject effect = (GameObject)Instantiate(asset);
			Utils.SetLayerToRenderers(effect, "PlayerWeapon");
			effect.SetActiveRecursively(false);
			_shotEffects[i] = effect;
			_shotEffectsPSS[i] = effect.GetComponentsInChildren<ParticleSystem>(true);
		}
		
		// calculate the shot effect duration
		_shotEffectDuration = 0.0f;
		
		// Example: particle durations 0.3 and 0.5 give 0.5 s. Only copy 0 is measured, because all
		// copies come from the same prefab.
		foreach (ParticleSystem ps in _shotEffectsPSS[0])
		{
			if (ps.duration > _shotEffectDuration)
			{
				_shotEffectDuration = ps.duration;
			}
		}
	}
	
	private void LoadHitEffect()
	{
		Object asset = Zenmetor.AssetBundles.AssetBundles.Load(Config[_gaussGunType].HitEffectPrefabPath);
		
		for (int i = 0; i < _hitEffects.Length; ++i)
		{
			GameObject effect = (GameObject)Instantiate(asset);
			// An inactive hit effect counts as free in GetAvailableHitEffect; only the prefab root
			// is searched for the ParticleSystem.
			effect.active = false;
			_hitEffects[i] = effect.GetComponent<ParticleSystem>();
		}
	}

	private void DrawShotEffect(Ray ray, Transform muzzleDummy)
    {
        // A negative ID means all shot effects are still playing, so this shot goes without a
        // muzzle effect.
        int id = GetAvailableShotEffectID();

        if (id < 0)
        {
            return;
        }

        GameObject effect = _shotEffects[id];
        ParticleSystem[] ps = _shotEffectsPSS[id];
        // The effect takes the muzzle's world pose at the moment of firing; it is not parented to
        // the muzzle, so it does not follow later muzzle motion.
        effect.transform.position = muzzleDummy.position;
        effect.transform.rotation = muzzleDummy.rotation;
        effect.SetActiveRecursively(true);
        foreach (ParticleSystem p in ps)
        {
            p.Play();
        }

        StartCoroutine(DisableShotEffectAfterTime(effect));
    }

    private int GetAvailableShotEffectID()
    {
        for (int i = 0; i < _shotEffects.Length; ++i)
        {
            if (!_shotEffects[i].active)
            {
                return i;
            }
        }

        return -1;
    }

    private IEnumerator DisableShotEffectAfterTime(GameObject shotEffect)
    {
        yield return new WaitForSeconds(_shotEffectDuration);
        shotEffect.SetActiveRecursively(false);
    }

    private void DrawHitEffectOnUnit(Unit unit)
    {
        // A unit without a body has no chest position to show an effect at; it has still received
        // its hit in Shot.
        if (unit == null || unit.GetBody() == null)
        {
            return;
        }

        // Null means all ten hit effects are busy; the hit has already been applied, only the
        // visual is skipped.
        ParticleSystem hitEffect = GetAvailableHitEffect();
        if (hitEffect == null)
        {
            return;
        }
        
        hitEffect.gameObject.SetActiveRecursively(true);
        hitEffect.transform.position = unit.GetBody().ChestPosition;
        hitEffect.Play();

        StartCoroutine(DisableHitEffectAfterTime(hitEffect));
    }

    private ParticleSystem GetAvailableHitEffect()
    {
        foreach (ParticleSystem ps in _hitEffects)
        {
            if (!ps.gameObject.active)
            {
                return ps;
            }
        }

        return null;
    }

    private IEnumerator DisableHitEffectAfterTime(ParticleSystem hitEffect)
    {
        yield return new WaitForSeconds(hitEffect.duration);
        hitEffect.gameObject.active = false;
    }

    /// <summary>
    /// Projects origin-to-chest onto the ray direction, takes the point at that projection and
    /// compares the squared distance with r squared, which avoids a square root. Example: origin
    /// (0,0,0), direction (0,0,1), chest (1,0,5), r 1.5: the projected point is (0,0,5), the
    /// squared distance 1 ≤ 2.25, so the unit is hit. A negative projection still counts, so units
    /// behind the origin can be included, and colliders are not checked.
    /// </summary>
    private static List<Unit> GetUnitsNearRay(Ray ray, float r)
	{
		List<Unit> unitList = World.EnemiesManager.LiveUnits;
		List<Unit> ans = new List<Unit>();
		
		float r2 = r * r; // квадрат радуса
		
		foreach (Unit unit in unitList)
		{
			Vector3 p = unit.GetBody().ChestPosition; // точка в которую будем проверять попадания (позиция груди)
			
			Vector3 dp = p - ray.origin;
			Vector3 pp = ray.origin + Vector3.Project(dp, ray.direction); // проекция точки p на луч
			float distSqr = Vector3.SqrMagnitude(p - pp); // расстояние от точки p до точки pp
			
			if (distSqr <= r2)
			{ // если это расстояние меньше или равно радиусу
				ans.Add(unit); // добавляем юнита в массив заденных
			}			
		}

		return ans;
	}

	/// <summary>
	/// Editor-only: draws DEBUG_NUM_RAYS parallel rays around the ray at distance r, each rotated
	/// 360/64 = 5.625 degrees from the last, outlining the cylinder that GetUnitsNearRay tests. If
	/// the ray points straight up or down, the cross product is zero and every ray is drawn on the
	/// axis.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
    private static void DebugDrawCylinder(Ray ray, float r)
    {
        Vector3 rv = r * Vector3.Cross(ray.direction, Vector3.up).normalized;
        Vector3 ray2d = DEBUG_RAY_LENGTH * ray.direction;
        Quaternion q = Quaternion.AngleAxis(360.0f / DEBUG_NUM_RAYS, ray.direction);
		for (int i = 0; i < DEBUG_NUM_RAYS; ++i)
		{
            Debug.DrawRay(ray.origin + rv, ray2d, DEBUG_RAY_COLOR, DEBUG_DRAW_DURATION);
            rv = q * rv;
		}
    }
}
