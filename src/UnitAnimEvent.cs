/// <summary>
/// Named unit animation events; as no values are given, they number from zero in declaration order.
/// </summary>
public enum UnitAnimEvent
{
    MoveBackShot,
    StepSound,
    FakeShot,
    ThrowingGrenade,
    ShootMuzzle,
    LaunchRocket
}
