/*
 * Challenge progress counting special kills of one kind since the InitialValue baseline. Empty
 * data selects JUST_KILL; otherwise the string is parsed by Enum.Parse, which throws on an unknown
 * value.
 */
using System;

public class GetXKillsBySpecialWay : Challenge
{
	public GameStats.ESpecialKill wayOfKill;

	public override int GetProgress()
	{
		return Singleton.Stats.GetActionCount(wayOfKill) - InitialValue;
	}

	protected override void SetSpecificData(string data)
	{
		if (data.Length == 0)
		{
			wayOfKill = GameStats.ESpecialKill.JUST_KILL;
		}
		else
		{
			wayOfKill = (GameStats.ESpecialKill)(int)Enum.Parse(typeof(GameStats.ESpecialKill), data);
		}
	}
}
