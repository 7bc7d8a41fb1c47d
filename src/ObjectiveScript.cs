/// <summary>
/// Sets no result itself; the bullet camera fires only while a tutorial runs and the tutorial asks
/// for it on this kill.
/// </summary>
public sealed class ObjectiveScript : Objective
{
    public ObjectiveScript(ObjectiveParameters parameters) : base(parameters)
    {
    }

    public override void UpdateImpl()
    {
    }
    
    public override bool IsTimeToStartBulletCamera(Unit deadEnemy)
    {
        if (Singleton.Tutorial.InProgress)
        {
            return Singleton.Tutorial.ShouldShowBulletCamOnNextKill;
        }

        return false;
    }
}
