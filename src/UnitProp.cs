/*
 * Holds one unit type's fixed settings read from an XML element: combat counts and timing, idle
 * ranges, endless-mode scoring, damage rules, a weapon reference and a vision cone. FromNode fills
 * every field in one call. It resolves the visual character through the world's character manager
 * and the weapon through the table passed in, then precomputes the half-angle sine, cosine and
 * tangent of the cone. Most movement and model getters read straight through to that
 * VisualCharacter, so the object is meaningful only after FromNode has run. FireAttackCount is the
 * one getter that is not a stored value: it draws a new random count on every read.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Globalization;
public class UnitProp
{
    /// <summary>
    /// Value of the weapon attribute that means the unit has no weapon. The comparison is exact and
    /// case-sensitive, so any other spelling is looked up as a weapon name.
    /// </summary>
    private const string EMPTY_WEAPON_NAME = "none";
    private string _name;
    private float _hp;

    private UnitMindType _mindType;
    private int _xpReward;
    private float _visualConeAngle;

    /// <summary>
    /// Sine, cosine and tangent of half the vision cone angle, computed once in FromNode so callers
    /// can test cone membership without calling trigonometric functions on every query.
    /// </summary>
    private float _visualConeSinAngleHalh;
    private float _visualConeCosAngleHalh;
    private float _visualConeTanAngleHalh;

    private VisualCharacter _character;
    private int _immediateAttackCount;
    /// <summary>
    /// Bounds for the random count returned by FireAttackCount; both ends can be drawn.
    /// </summary>
    private int _fireAttackCountMin;
    private int _fireAttackCountMax;
    private int _shotsInSeries;
    private float _shotRate;
    private int _idleInAttackCount;

    private int _frontIdleRangeMin;
    private int _frontIdleRangeMax;
    private int _backIdleRangeMin;
    private int _backIdleRangeMax;

    private int _stunCycleCount;

    private float _endlessKillScore;
    private float _endlessSpecialKillScoreMin;
    private float _endlessSpecialKillScoreMax;
    private float _fragGrenadeDamageCoef;

    float _endlessAddTime;
    float _endlessSpecialAddTime;
    float _endlessAddTimeChance;

    bool _canBeKilledByMelee;
    bool _canBeKilledByKnife;

    float _directDamage;
    /// <summary>
    /// Stays null when the weapon attribute holds EMPTY_WEAPON_NAME, or when the named weapon is
    /// not in the table passed to FromNode.
    /// </summary>
    UnitWeaponProp _weapon;

    public string Name { get { return _name; } }
    /// <summary>
    /// Model, animation, head set, speeds, side steps, hide distances and scale are read from
    /// _character on each access. They follow that VisualCharacter object and need FromNode to have
    /// set it.
    /// </summary>
    public string Model { get { return _character.Model; } }
    public string Anim { get { return _character.Anim; } }
    public string HeadSet { get { return _character.HeadSet; } }
    public float HP { get { return _hp; } }
    public UnitMindType MindType{ get { return _mindType; } }
    public int XpReward { get { return _xpReward; } }
    public float VisualConeAngle { get { return _visualConeAngle; } }
    public float VisualConeSinAngleHalf { get { return _visualConeSinAngleHalh; } }
    public float VisualConeCosAngleHalf { get { return _visualConeCosAngleHalh; } }
    public float VisualConeTanAngleHalf { get { return _visualConeTanAngleHalh; } }
    public VisualCharacter Visual{ get { return _character; } }
    public float WalkSpeed { get { return _character.WalkSpeed; } }
    public float RunSpeed { get { return _character.RunSpeed; } }
    public float FastRunSpeed { get { return _character.FastRunSpeed; } }
    public float SquatWalkSpeed { get { return _character.SquatWalkSpeed; } }
    public float MoveBackSpeed { get { return _character.MoveBackSpeed; } }
    public float SideStepSitL { get { return _character.SideStepSitL; } }
    public float SideStepSitR { get { return _character.SideStepSitR; } }
    public float SideStepStandL { get { return _character.SideStepStandL; } }
    public float SideStepStandR { get { return _character.SideStepStandR; } }
    public float HideDistanceWalk { get { return _character.HideDistanceWalk; } }
    public float HideDistanceRun { get { return _character.HideDistanceRun; } }
    public float HideDistanceSitL { get { return _character.HideDistanceSitL; } }
    public float HideDistanceSitR { get { return _character.HideDistanceSitR; } }
    public float HideDistanceStandL { get { return _character.HideDistanceStandL; } }
    public float HideDistanceStandR { get { return _character.HideDistanceStandR; } }
    public float Scale { get { return _character.ScaleFactor; } }
    public int ImmediateAttackCount { get { return _immediateAttackCount; } }
    /// <summary>
    /// UnityEngine.Random.Range with int arguments excludes the upper bound, so adding 1 makes the
    /// maximum reachable: with min 2 and max 4, each read returns 2, 3 or 4, and two reads can
    /// differ.
    /// </summary>
    public int FireAttackCount { get { return Random.Range(_fireAttackCountMin, _fireAttackCountMax + 1); } }
    public int ShotsInSeries { get { return _shotsInSeries; } }
    public float ShotRate { get { return _shotRate; } }
    public int IdleInAttackCount{ get { return _idleInAttackCount; } }
    public int FrontIdleRangeMin { get { return _frontIdleRangeMin; } }
    public int FrontIdleRangeMax { get { return _frontIdleRangeMax; } }
    public int BackIdleRangeMin { get { return _backIdleRangeMin; } }
    public int BackIdleRangeMax { get { return _backIdleRangeMax; } }
    public int StunCycleCount { get { return _stunCycleCount; } }
    public float EndlessKillScore { get { return _endlessKillScore; } }
    public float EndlessSpecialKillScoreMin { get { return _endlessSpecialKillScoreMin; } }
    public float EndlessSpecialKillScoreMax { get { return _endlessSpecialKillScoreMax; } }
    public float EndlessAddTime { get { return _endlessAddTime; } }
    public float EndlessSpecialAddTime { get { return _endlessSpecialAddTime; } }
    public float EndlessAddTimeChance { get { return _endlessAddTimeChance; } }
    public float FragGrenadeDamageCoef { get { return _fragGrenadeDamageCoef; } }
    public bool CanBeKilledByMelee { get { return _canBeKilledByMelee; } }
    public bool CanBeKilledByKnife { get { return _canBeKilledByKnife; } }
    public float DirectDamage { get { return _directDamage; } }
    public UnitWeaponProp Weapon { get { return _weapon; } }

    /// <summary>
    /// Every attribute read here is required. A missing attribute makes the indexer return null and
    /// the .Value access throws, and malformed text throws from its Parse call, leaving the fields
    /// assigned before the failure filled and the rest unset.
    /// </summary>
    public void FromNode(XmlNode node, Hashtable weaponProps)
    {
        _name = node.Attributes["name"].Value;

        string visualName = node.Attributes["visualCharacter"].Value;
        _character = World.VisualCharacterManager.GetByName(visualName);

        // Floats are parsed with the invariant culture, so a dot is the decimal separator whatever
        // the device locale. The integer fields use the default int.Parse overload.
        _hp = float.Parse(node.Attributes["hp"].Value, CultureInfo.InvariantCulture);
        // The mindType text must match a UnitMindType member name with exact case, otherwise
        // Enum.Parse throws.
        _mindType = (UnitMindType)System.Enum.Parse(typeof(UnitMindType), node.Attributes["mindType"].Value);
        _xpReward = int.Parse(node.Attributes["xpReward"].Value);
        _visualConeAngle = float.Parse(node.Attributes["visionConeAngle"].Value, CultureInfo.InvariantCulture);

        _immediateAttackCount = int.Parse(node.Attributes["immediateAttackCount"].Value);
        _fireAttackCountMin = int.Parse(node.Attributes["fireAttackCountMin"].Value);
        _fireAttackCountMax = int.Parse(node.Attributes["fireAttackCountMax"].Value);
        _shotsInSeries = int.Parse(node.Attributes["shotsInSeries"].Value);
        _shotRate = float.Parse(node.Attributes["shotRate"].Value, CultureInfo.InvariantCulture);
        _idleInAttackCount = int.Parse(node.Attributes["idleInAttackCount"].Value);

        _frontIdleRangeMin = int.Parse(node.Attributes["frontIdleRangeMin"].Value);
        _frontIdleRangeMax = int.Parse(node.Attributes["frontIdleRangeMax"].Value);
        _backIdleRangeMin = int.Parse(node.Attributes["backIdleRangeMin"].Value);
        _backIdleRangeMax = int.Parse(node.Attributes["backIdleRangeMax"].Value);

        _stunCycleCount = int.Parse(node.Attributes["stunCycleCount"].Value);

        _endlessKillScore = float.Parse(node.Attributes["endlessKillScore"].Value, CultureInfo.InvariantCulture);
        _endlessSpecialKillScoreMin = float.Parse(node.Attributes["endlessSpecialKillScoreMin"].Value, CultureInfo.InvariantCulture);
        _endlessSpecialKillScoreMax = float.Parse(node.Attributes["endlessSpecialKillScoreMax"].Value, CultureInfo.InvariantCulture);
        
        _endlessAddTime = float.Parse(node.Attributes["endlessAddTime"].Value, CultureInfo.InvariantCulture);
        _endlessSpecialAddTime = float.Parse(node.Attributes["endlessSpecialAddTime"].Value, CultureInfo.InvariantCulture);
        _endlessAddTimeChance = float.Parse(node.Attributes["endlessAddTimeChance"].Value, CultureInfo.InvariantCulture);

        _fragGrenadeDamageCoef = float.Parse(node.Attributes["fragGrenadeDamageCoef"].Value, CultureInfo.InvariantCulture);
        _directDamage = float.Parse(node.Attributes["directDamage"].Value, CultureInfo.InvariantCulture);
        _canBeKilledByMelee = bool.Parse(node.Attributes["canBeKilledByMelee"].Value);
        _canBeKilledByKnife = bool.Parse(node.Attributes["canBeKilledByKnife"].Value);
        
        string weaponName = node.Attributes["weapon"].Value;
        // The sentinel skips the lookup and leaves _weapon null. For other names Hashtable returns
        // null on a missing key, so an unknown weapon name also yields null rather than an
        // exception.
        if(!weaponName.Equals(EMPTY_WEAPON_NAME))
        {
            _weapon = (UnitWeaponProp)weaponProps[weaponName];
        }

        // The angle in degrees is halved and converted to radians with 3.14159/180. For a 90
        // degree cone the half angle is 45, giving sine and cosine about 0.707 and tangent about
        // 1.
        _visualConeSinAngleHalh = Mathf.Sin(_visualConeAngle / 2.0f * 3.14159f / 180.0f);
        _visualConeCosAngleHalh = Mathf.Cos(_visualConeAngle / 2.0f * 3.14159f / 180.0f);
        _visualConeTanAngleHalh = Mathf.Tan(_visualConeAngle / 2.0f * 3.14159f / 180.0f);
    }
}
