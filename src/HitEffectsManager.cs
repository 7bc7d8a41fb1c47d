using UnityEngine;

/// <summary>
/// Singleton, creates HitEffects (dynamic components)
/// </summary>
public class HitEffectsManager
{
    /// <summary>
    /// COUNT must stay last: it sizes the prefab array and is not an effect.
    /// </summary>
    public enum EHitEffects
    {
        BLOOD = 0,
        BLOOD_BIG,
        SPARK,
        STONE,
        ELECTRO,

        COUNT,
    }

    /// <summary>
    /// Cache of the EHitEffects prefabs
    /// </summary>
    private GameObject[] _hitEffects;

    // Public methods
    /// <summary>
    /// Attachs the Hit effect to the game object.
    /// </summary>
    /// <returns>The HitEffect to which you could AttachCallback handler.</returns>
    /// <param name="gameObject">Game object to which hit effect has to be attached.</param>
    /// <param name="effect">Type of the effect.</param>
    public HitEffect AttachHitEffect(GameObject gameObject, EHitEffects effect)
    {
        // With hit effects off, LoadPrefabs never allocates _hitEffects. Checking first keeps
        // GetPrefabByType from indexing a null array.
        if (!Singleton.Quality.HitEffects)
        {
            return null;
        }

        var hitEffectPrefab = GetPrefabByType(effect);
        // A null prefab, such as blood with violence off, means no component is attached.
        if (hitEffectPrefab == null)
        {
            return null;
        }
        
        // An existing HitEffect is reused, so a later call replaces the prefab of an earlier one.
        var hitEffect = gameObject.GetComponent<HitEffect>();
        if (hitEffect == null)
        {
            hitEffect = gameObject.AddComponent<HitEffect>();
        }

        hitEffect.HitEffectPrefab = hitEffectPrefab;

        return hitEffect;
    }

    /// <summary>
    /// Load prefabs of all hit effects from resources.
    /// </summary>
    public void LoadPrefabs()
    {
        if (!Singleton.Quality.HitEffects)
        {
            return;
        }
        
        _hitEffects = new GameObject[(int)EHitEffects.COUNT];

        LoadBloodEffects();

        _hitEffects[(int)EHitEffects.SPARK] = (GameObject)Resources.Load("HitEffects/HitEffectMetal/hit_effect_metal", typeof(GameObject));
        _hitEffects[(int)EHitEffects.STONE] = (GameObject)Resources.Load("HitEffects/HitEffectStone/hit_effect_stone", typeof(GameObject));
        _hitEffects[(int)EHitEffects.ELECTRO] = (GameObject)Resources.Load("Particles/Electro_shocker", typeof(GameObject));

        // Each prefab is instantiated once so its textures preload. The copy is destroyed 0.01 s
        // later.
        foreach (GameObject go in _hitEffects)
        {
            if (go == null)
            {
                continue;
            }

            var gameObject = Object.Instantiate(go) as GameObject;
            TexturesPreloader.Preload(gameObject);
            Object.Destroy(gameObject, 0.01f);
        }
    }

    private void LoadBloodEffects()
    {
        // With violence NONE, blood slots stay null and AttachHitEffect returns null for them.
        if (Singleton.GameOptions.Violence.Get() == GameOptions.ViolenceType.NONE)
        {
            return;
        }

        string postfux = string.Empty;
        if (Singleton.GameOptions.Violence.Get() == GameOptions.ViolenceType.TEEN)
        {
            // TEEN loads the "_green" variants of both blood prefabs.
            postfux = "_green";
        }

        _hitEffects[(int)EHitEffects.BLOOD] = (GameObject)Resources.Load("HitEffects/HitEffectBlood/hit_effect_blood" + postfux, typeof(GameObject));
        _hitEffects[(int)EHitEffects.BLOOD_BIG] = (GameObject)Resources.Load("HitEffects/HitEffectBlood/hit_effect_critical_blood" + postfux, typeof(GameObject));
    }
    
    /// <summary>
    /// Gets the prefab of the HitEffect by its type
    /// </summary>
    public GameObject GetPrefabByType(EHitEffects effect)
    {
        // Requires LoadPrefabs to have run with hit effects enabled.
        return _hitEffects[(int)effect];
    }
}
