/*
 * Three challenge types each measure progress as a stat read from Singleton.Stats minus
 * InitialValue, and each parses its own settings from a string in SetSpecificData. The timed
 * variant also resets its stat counter during ResetProgress.
 */
using UnityEngine;
using System;

public class CompleteXContractsInLocation : Challenge
{
    public string LocationId;

    public CompleteXContractsInLocation()
    {
    }

    public override int GetProgress()
    {
        // This counts only missions finished after InitialValue was captured: 7 completed now with
        // InitialValue 4 gives 3.
        return Singleton.Stats.GetCompletedMissionsOnLocation(LocationId) - InitialValue;
    }

    protected override void SetSpecificData(string data)
    {
        LocationId = data;
    }
}

public class DoSomethingXTimes : Challenge
{
    public GameStats.ESpecialAction action;

    public DoSomethingXTimes()
    {
        
    }

    public override int GetProgress()
    {
        return Singleton.Stats.GetActionCount(action) - InitialValue;
    }

    protected override void SetSpecificData(string data)
    {
        // Enum.Parse throws on any name not in ESpecialAction and matches case-sensitively.
        action = (GameStats.ESpecialAction)Enum.Parse(typeof(GameStats.ESpecialAction), data);
    }
}

public class DoSomethingXTimesForYSeconds : Challenge
{
    public float timeForAction;
    public GameStats.ETimedAction action;

    public DoSomethingXTimesForYSeconds()
    {

    }

    public override int GetProgress()
    {
        return Singleton.Stats.GetActionCount(action, timeForAction) - InitialValue;
    }

    protected override void ResetProgress()
    {
        InitialValue = 0;
        // InitialValue stays zero here because this line resets the stored count.
        Singleton.Stats.ResetActionCount(action);
    }

    protected override void SetSpecificData(string data)
    {
        // This accepts forms like "Jump, 2.5" or "Jump 2.5", and empty pieces from repeated
        // separators are dropped.
        string[] splitter = data.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        
        if(splitter.Length < 2)
        {
            // With fewer than two tokens, both fields keep their previous values.
            return;
        }

        action = (GameStats.ETimedAction)Enum.Parse(typeof(GameStats.ETimedAction), splitter[0]);
        // Invariant culture makes "2.5" parse identically whatever the system's decimal separator.
        timeForAction = Convert.ToSingle(splitter[1], System.Globalization.CultureInfo.InvariantCulture);
    }
}
