/*
 * Parameters for a melee kill: three radii, a rotation speed turned into an angular speed of 2π ×
 * RotationSpeed / 100, and a safe zone turned into an angle window centered on π. The derived
 * values are computed only in Awake and in the property setters, not from the field defaults.
 */
using UnityEngine;

public class MeleeKillParams
{
    const float PI_2 = 2 * Mathf.PI;
    
    public float InnerRadius = 50;
    public float OuterRadius = 60;
    public float Radius = 55;

    float _minAngle;
    public float MinAngle
    {
        get { return _minAngle; }
    }

    float _maxAngle;
    public float MaxAngle
    {
        get { return _maxAngle; }
    }

    float _angularSpeed;
    public float AnglularSpeed
    {
        get { return _angularSpeed; }
    }
    
    /// <summary>
    /// The caller must invoke this, since the class is not a MonoBehaviour; with the default
    /// RotationSpeed of 50 it gives an angular speed of π.
    /// </summary>
    public void Awake()
    {
        _angularSpeed = PI_2 * RotationSpeed / 100.0f;
    }
    
    float _rotationSpeed = 50;
    public float RotationSpeed
    {
        get { return _rotationSpeed; }
        set 
        { 
            _rotationSpeed = value;
            _angularSpeed  = PI_2 * value / 100.0f;
        }
    }

    float _safeZone = 0.25f;
    public float SafeZone
    {
        get { return _safeZone; }
        set
        {
            _safeZone   = value;
            // Example: SafeZone 0.25 gives MinAngle 0.75π and MaxAngle 1.25π, a window 2 ×
            // SafeZone × π wide. Both angles stay 0 until this setter runs.
            _minAngle   = (1 - _safeZone) * Mathf.PI;
            _maxAngle   = PI_2 - _minAngle;
        }
    }
}
