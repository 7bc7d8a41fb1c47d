/*
 * Turns the integer events raised by the unit's animation clips into calls on the owning Unit:
 * fake shots, step sounds and grenade throws. Init must run before any event arrives, because
 * every handled case uses the stored unit.
 */
using UnityEngine;
using System;

public partial class Unit
{
}

//------------------------------

public class UnitAnimListener : MonoBehaviour
{
    private Unit _unit = null;
    private int _backMoveShotCount = 0;

    public void Init(Unit host)
    {
        _unit = host;
    }

    //----------------------------------------------------
    void OnAnimationEvent(int type)
    {
        UnitAnimEvent eventType = (UnitAnimEvent)type;
        switch (eventType)
        {
            case UnitAnimEvent.MoveBackShot:
                // The counter cycles 1, 2, 3, 4, 5, 0, so only every sixth move-back event fires a
                // fake two-shot series.
                ++_backMoveShotCount;
                _backMoveShotCount %= 6;
                if (0 == _backMoveShotCount)
                {
                    _unit.Shot(2, false, true);
                }
                break;
            case UnitAnimEvent.StepSound:
                {
                    _unit.GetSound().Play(UnitAudioChannel.Step);
                }

                break;
            case UnitAnimEvent.FakeShot:
                {
                    // The integer overload of Random.Range excludes its upper bound, so shotSeries
                    // is 1 or 2. The second argument is true only for 2, and the constant true in
                    // the third slot marks the shot as fake.
                    int shotSeries = UnityEngine.Random.Range(1, 3);
                    bool isLeftShot = true;
                    bool allowMultiple = 0 == shotSeries % 2;
                    _unit.Shot(shotSeries, allowMultiple, isLeftShot);
                }
                break;
            case UnitAnimEvent.ThrowingGrenade:
                _unit.ThrowGrenade();
                break;
            // Event types without a case here are ignored.
            default:
                break;

        }
    }
}
