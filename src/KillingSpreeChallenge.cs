/*
 * Challenge progress whose source depends on the challenge type. Empty data defaults to
 * KILL_BONUS_TARGET.
 */
using System;

public class KillingSpreeChallenge : Challenge
{
	public GameStats.EKillingSpreeChallenge type;

	public override int GetProgress()
	{
		// REACH_X_STAGE reports one more than the stored endless progress, and REACH_X_SCORE
		// reports the best score. The in-a-row and stay-alive types read their counter directly.
		// Every other type subtracts the InitialValue baseline.
		switch (type)
		{
		case GameStats.EKillingSpreeChallenge.REACH_X_STAGE:
			return 1 + Singleton.MissionManager.EndLessManager.GetMaxProgrees();
		case GameStats.EKillingSpreeChallenge.REACH_X_SCORE:
			return Singleton.Player.GetTheBestScore();
		case GameStats.EKillingSpreeChallenge.COMPLETE_X_STAGES_IN_A_ROW:
		case GameStats.EKillingSpreeChallenge.STAY_ALIVE_X_MIN_IN_LAST_STAGE:
			return Singleton.Stats.GetActionCount(type);
		default:
			return Singleton.Stats.GetActionCount(type) - InitialValue;
		}
	}

	protected override void SetSpecificData(string data)
	{
		if (data.Length == 0)
		{
			type = GameStats.EKillingSpreeChallenge.KILL_BONUS_TARGET;
		}
		else
		{
			type = (GameStats.EKillingSpreeChallenge)(int)Enum.Parse(typeof(GameStats.EKillingSpreeChallenge), data);
		}
	}
}
