/*
 * What a health bar reads from a target, plus a tag callback.
 */
using UnityEngine;

public interface IHitTargetHuman
{
    void OnTagged();
    float HealthNormalized();
    bool HealthPivotPresent();
    Vector3 HealthBarPosition();
}
