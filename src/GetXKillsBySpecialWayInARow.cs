/*
 * Challenge progress reading an in-a-row counter directly, with no baseline subtracted.
 * ResetProgress zeroes the baseline and clears the stored count. Data must name an enum value,
 * because Enum.Parse throws on empty text.
 */
using System;

public class GetXKillsBySpecialWayInARow : Challenge
{
	public GameStats.ESpecialKillInARow wayOfKill;

	public override int GetProgress()
	{
		return Singleton.Stats.GetActionCount(wayOfKill);
	}

	protected override void SetSpecificData(string data)
	{
		wayOfKill = (GameStats.ESpecialKillInARow)(int)Enum.Parse(typeof(GameStats.ESpecialKillInARow), data);
	}

	protected override void ResetProgress()
	{
		InitialValue = 0;
		Singleton.Stats.ResetActionCount(wayOfKill);
	}
}
