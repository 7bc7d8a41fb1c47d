/// <summary>
/// Callbacks an object receives when it is hit, missed, stunned or blown.
/// </summary>
public interface IHitTarget
{
    void OnHit(HitParams hitParams);
    void OnHitMissed();
    void OnStun(int sourceGUID);
    void OnBlow(HitParams hitParams);
}
