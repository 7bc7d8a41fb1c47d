/*
 * Melee kill weapon whose data comes from XML in Init, with resources loaded and released
 * separately. Its use count is not stored here but kept by Singleton.Player under the weapon's Id.
 * MeleeKillAnimationInfo reads only the offset attribute from the same node.
 */
using System.Xml;
using UnityEngine;

public class MeleeKillAnimationInfo
{
    public MeleeKillAnimationInfo(XmlNode node)
    {
        Offset = XmlHelper.GetFloatAttribute(node, "offset");
    }

    public float Offset { get; private set; }
}

public class MeleeKillWeapon
{
    private string _animationPath;
    private string _killSoundPath;

    public AudioClip KillSound;

    public string Id { get; private set; }
    public int MaxUsesCount { get; private set; }

    /// <summary>
    /// Read through on each access, so it reflects the count currently stored for Id; Init must
    /// have set Id first.
    /// </summary>
    public int UsesCount
    {
        get
        {
            return Singleton.Player.GetMeleeWeaponUsesCount(Id);
        }
    }

    public void SetCount(int count)
    {
        Singleton.Player.SetMeleeWeaponsCount(Id, count);
    }

    /// <summary>
    /// Read-modify-write: 3 uses plus delta -2 stores 1. No bound is applied here.
    /// </summary>
    public void AddCount(int delta)
    {
		int sumUsesCount = UsesCount + delta;
        SetCount(sumUsesCount);
    }

    public float Durability
    {
        get
        {
            // A MaxUsesCount of -1 is passed through as -1 instead of a ratio.
            if (MaxUsesCount == -1)
            {
                return -1f;
            }

            // Multiplying by 1f makes the division floating point; 3 of 4 uses gives 0.75 instead
            // of integer 0, and values above 1 are capped at 1.
            return Mathf.Min(UsesCount * 1f / MaxUsesCount, 1f);
        }
    }

    public float InnerRadius { get; private set; }
    public float OuterRadius { get; private set; }
    public float SkullRadius { get; private set; }
    public float RotationSpeed { get; private set; }
    public float SafeZone { get; private set; }
    public int Power { get; private set; }
    public string NameId { get; private set; }

    public string FullPrefab { get; private set; }

    public string ReducedPrefab { get; private set; }

    public string StorePrefab { get; private set; }
    public string HudPrefab { get; private set; }

    public MeleeKillAnimationInfo MeleeKillInfo { get; private set; }
    public GameObject AnimationObject { get; private set; }
    public string EnemyAnimationPath { get; private set; }

    /// <summary>
    /// Must run before LoadResources, which needs the animation and kill sound paths set here.
    /// </summary>
    public void Init(XmlNode node)
    {
        Id             = XmlHelper.GetStringAttribute(node, "id");
        MaxUsesCount   = XmlHelper.GetIntAttribute(node, "usesCount");
        InnerRadius    = XmlHelper.GetFloatAttribute(node, "innerRadius");
        OuterRadius    = XmlHelper.GetFloatAttribute(node, "outerRadius");
        SkullRadius    = XmlHelper.GetFloatAttribute(node, "skullRadius");
        RotationSpeed  = XmlHelper.GetFloatAttribute(node, "rotationSpeed");
        SafeZone       = XmlHelper.GetFloatAttribute(node, "safeZone");
        Power          = XmlHelper.GetIntAttribute(node, "power");
        EnemyAnimationPath = XmlHelper.GetStringAttribute(node, "enemyAnimation");
        NameId         = XmlHelper.GetStringAttribute(node, "nameId");
        FullPrefab     = XmlHelper.GetStringAttribute(node, "fullPrefab");
        ReducedPrefab  = XmlHelper.GetStringAttribute(node, "reducedPrefab");
        StorePrefab    = XmlHelper.GetStringAttribute(node, "storePrefab");
        HudPrefab      = XmlHelper.GetStringAttribute(node, "hudPrefab");
        _animationPath = XmlHelper.GetStringAttribute(node, "animation");
        _killSoundPath = XmlHelper.GetStringAttribute(node, "killSound");
        MeleeKillInfo  = new MeleeKillAnimationInfo(node);
    }

    /// <summary>
    /// Each call instantiates a new animation object; ReleaseResources destroys the one currently
    /// held in AnimationObject.
    /// </summary>
    public void LoadResources()
    {
        AnimationObject = Utils.LoadAndInstantiateFromAssetBundles(_animationPath);

        LoadSounds();
    }

    public void ReleaseResources()
    {
        Object.Destroy(AnimationObject);
    }

    public void LoadSounds()
    {
        // If the loaded object is not an AudioClip, the as-cast leaves KillSound null instead of
        // throwing.
        KillSound = Zenmetor.AssetBundles.AssetBundles.Load(_killSoundPath) as AudioClip;	
    }
}
