/// <summary>
/// Wins the mission once every enemy unit is dead, either from the per-frame check or from the
/// silent all-killed notification, and each path sets the result with a delay. The bullet camera
/// runs only for the last enemy, and only outside the tutorial.
/// </summary>
public sealed class ObjectiveKillAll : Objective
{
    public ObjectiveKillAll(ObjectiveParameters parameters) : base(parameters)
    {
        _startMessage = Zenmetor.Localization.Strings.GetString("Kill all enemies - Use all of your weapons!");
    }
    
    public override void UpdateImpl()
    {
        if (World.EnemiesManager.AreAllUnitsDead())
        {
            SetObjectiveResultWithDelay(ObjectiveResult.WIN);
        }
    }

    public override bool IsTimeToStartBulletCamera(Unit deadEnemy)
    {
        return World.EnemiesManager.IsLastUnit() && (false == Singleton.Tutorial.InProgress);
    }

    public override string GetWinString()
    {
        string text = Zenmetor.Localization.Strings.GetString("You killed all of the [FACTION NAME] enemies!");
        // The localized faction name of the active mission's location replaces the placeholder
        // inside the already localized sentence.
        return text.Replace("[FACTION NAME]", Zenmetor.Localization.Strings.GetString(Singleton.MissionManager.GetLocationInfo(ActiveMissionForResult.LocationNameId).FactionName));
    }

    public override void OnAllUnitKilledSilent()
    {
        SetObjectiveResultWithDelay(ObjectiveResult.WIN);
    }
}
