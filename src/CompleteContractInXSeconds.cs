/*
 * Completes when a won mission finished between 0.1 s and the configured time. Progress then jumps
 * straight to TargetValue; it is 0 otherwise and during a mission.
 */
using System;
using UnityEngine;

public class CompleteContractInXSeconds : Challenge
{
    private float time;

    public override int GetProgress()
    {
        if (Singleton.Stats.IsInMission)
            return 0;

        if (Singleton.Stats.IsWin && Singleton.Stats.InMissionTimer > 0.1f && Singleton.Stats.InMissionTimer < time)
            return TargetValue;

        return 0;
    }

    protected override void ResetProgress()
    {
        Singleton.Stats.ResetInMissionTimer();
    }

    //-------------------------------------------------
    protected override void SetSpecificData(string data)
    {
        // Invariant culture makes the decimal point parse the same on every device locale.
        time = Convert.ToSingle(data, System.Globalization.CultureInfo.InvariantCulture);       
    }
}
