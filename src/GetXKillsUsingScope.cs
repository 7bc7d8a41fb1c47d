using System.Collections.Generic;
using System;

public class GetXKillsUsingScope : Challenge
{
	public List<int> ScopeIds;

	public override int GetProgress()
	{
		int num = 0;
		using (List<int>.Enumerator enumerator = ScopeIds.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int current = enumerator.Current;
				num += Singleton.Stats.GetKillsWithScope(current);
			}
		}
		return num - InitialValue;
	}

	protected override void SetSpecificData(string data)
	{
		ScopeIds = new List<int>();
		string[] array = data.Split(new[] {' ', ','}, StringSplitOptions.RemoveEmptyEntries);
		foreach (string str in array)
		{
			ScopeIds.Add(Convert.ToInt32(str));
		}
	}
}
