/// <summary>
/// Sound channels a unit can play, from steps and hit reactions to alert states such as Suspicious,
/// Wartime and Alerted.
/// </summary>
public enum UnitAudioChannel
{
    Step,
    Injured,
    Death,
    Shot,
    KnifeHit,
    CriticalShot,
    LegShot,
    BodyShot,
    HeadShot,
    Reloading,
    TargetArrives,
    Suspicious,
    Stunned,
    Wartime,
    Alerted
}
