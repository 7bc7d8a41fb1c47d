/*
 * Guides the player to the extraction point. OnStart finds the named escape cover point and adds a
 * mission tag on it. OnUpdate makes the tag pulse once the player stands on the same front.
 */
using UnityEngine;

public class Tutorial_Step_2_H_GoToEscapePoint : TutorialStep
{
    private PlayerPoint _targetPoint;
    private HUD_MissionObjects.MissionTag _tag;

    public override void OnStart()
    {
        Singleton.Tutorial.View.Message = Zenmetor.Localization.Strings.GetString("Tap the Extraction Point to escape");
        World.PlayerController.PointTagsController.SetDisabled(false);
        World.PlayerController.PointTagsController.SetMaxFrontToShow(6);
        _targetPoint = World.PlayerPointsController.GetPointWithName("z04_PlayerPoint_cover_02_escape");
        _tag = World.HUD.MissionObjects.Add(_targetPoint.transform);
    }

    public override void OnUpdate()
    {
        // Only the fronts are compared, so any point on the escape point's front starts the pulse.
        if (World.PlayerController.CurrentPlayerPoint.Front == _targetPoint.Front)
        {
            _tag.SetPulse(true);
        }
    }

    public override bool StepComplete()
    {
        // The player must be heading for the escape point itself.
        if (World.PlayerController.FinalPoint != _targetPoint)
        {
            return false;
        }

        // The player must also be within 9.2 units of it. For example, at 10 units away this still
        // returns false.
        float distance = (World.PlayerController.MyTransform.position - _targetPoint.transform.position).magnitude;
        if (distance > 9.2f)
        {
            return false;
        }

        return true;
    }

    public override void OnFinish()
    {
    }
}
