/*
 * Challenge progress summing kills over a list of scope ids, minus the InitialValue baseline.
 */
using System.Collections.Generic;
using System;

public class GetXKillsUsingScope : Challenge
{
	public List<int> ScopeIds;

	public override int GetProgress()
	{
		int kills = 0;
		using (List<int>.Enumerator enumerator = ScopeIds.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int scopeId = enumerator.Current;
				kills += Singleton.Stats.GetKillsWithScope(scopeId);
			}
		}
		return kills - InitialValue;
	}

	protected override void SetSpecificData(string data)
	{
		ScopeIds = new List<int>();
		// Spaces and commas both separate ids, and empty pieces are dropped, so "3, 7" gives [3,
		// 7]. Convert.ToInt32 throws on a non-numeric piece.
		string[] array = data.Split(new[] {' ', ','}, StringSplitOptions.RemoveEmptyEntries);
		foreach (string str in array)
		{
			ScopeIds.Add(Convert.ToInt32(str));
		}
	}
}
