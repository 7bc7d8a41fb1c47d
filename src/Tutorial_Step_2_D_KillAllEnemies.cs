/*
 * Runs the final kill step. OnStart shows the objective and plays the boss sound if one was given.
 * Each update looks up the boss by name again, then marks and tags it. The step ends when no
 * enemies are alive.
 */
using UnityEngine;

public class Tutorial_Step_2_D_KillAllEnemies : TutorialStep
{
    private Unit _boss;
    private AudioClip _bossSpawnedSound;

    public Tutorial_Step_2_D_KillAllEnemies(AudioClip bossSpawnedSound)
    {
        _bossSpawnedSound = bossSpawnedSound;
    }

    public override void OnStart()
    {
        Singleton.Tutorial.View.Message = Zenmetor.Localization.Strings.GetString("Kill Sammy Wu and his Bodyguards");
        World.PlayerController.PointTagsController.SetMaxFrontToShow(5);

        if (_bossSpawnedSound != null)
        {
            Singleton.Sound.Play(_bossSpawnedSound);
        }
    }

    public override void OnUpdate()
    {
        // Because the lookup repeats every frame, the boss gets marked as soon as it exists.
        _boss = World.EnemiesManager.GetUnitByScreenName("Sammy Wu");
        if (_boss != null)
        {
            _boss.MarkAsTarget();
            _boss.OnTagged();
        }
    }

    public override bool StepComplete()
    {
        return World.EnemiesManager.LiveUnits.Count <= 0;
    }

    public override void OnFinish()
    {
    }
}
