/*
 * Holds one weapon's stats, filled from an XML element by FromNode and read through getters.
 * UnitProp finds these objects by the name in its weapon attribute.
 */
using UnityEngine;
using System.Xml;

public class UnitWeaponProp
{
    private const string MODEL_FILE_EXTENSION = ".fbx";

    private string _name;
    private string _model;
    private string _shotSoundName;
    private float _damage;
    private float _rateOfFire;
    private float _reloadSpeed;
    private int _clipSize;
    private int _shotsCount;
    private bool _isProjectile;
    private bool _isLaserAiming;

    public string Name { get { return _name; } }
    public string Model { get { return _model; } }
    public string ShotSount { get { return _shotSoundName; } }
    public float Damage { get { return _damage; } }
    public float RateOfFire { get { return _rateOfFire; } }
    public float ReloadSpeed { get { return _reloadSpeed; } }
    public int ClipSize { get { return _clipSize; } }
    public int ShotsCount { get { return _shotsCount; } }
    public bool IsProjectile { get { return _isProjectile; } }
    public bool IsLaserAiming { get { return _isLaserAiming; } }

    /// <summary>
    /// Each attribute is required: a missing one throws on .Value, and malformed text throws from
    /// its Parse call. Floats use the invariant culture, so a dot is the decimal separator.
    /// bool.Parse accepts true or false in any letter case.
    /// </summary>
    public void FromNode(XmlNode node)
    {
        _name = node.Attributes["name"].Value;
        _model = node.Attributes["model"].Value;
        _shotSoundName = node.Attributes["shotSoundName"].Value;
        _damage = float.Parse(node.Attributes["damage"].Value, System.Globalization.CultureInfo.InvariantCulture);
        _rateOfFire = float.Parse(node.Attributes["rate_of_fire"].Value, System.Globalization.CultureInfo.InvariantCulture);
        _reloadSpeed = float.Parse(node.Attributes["reload_speed"].Value, System.Globalization.CultureInfo.InvariantCulture);
        _clipSize = int.Parse(node.Attributes["clip_size"].Value);
        _shotsCount = int.Parse(node.Attributes["shots_count"].Value);
        _isProjectile = bool.Parse(node.Attributes["isProjectile"].Value);
        _isLaserAiming = bool.Parse(node.Attributes["isLaserAiming"].Value);
    }
}
