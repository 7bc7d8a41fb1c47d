/*
 * Challenge progress summing kills over a list of numeric weapon ids, minus the baseline.
 */
using System.Collections.Generic;
using System;

public class GetXKillsUsingWeapon : Challenge
{
	public List<int> WeaponIds;

	public override int GetProgress()
	{
		int kills = 0;
		using (List<int>.Enumerator enumerator = WeaponIds.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int weaponId = enumerator.Current;
				kills += Singleton.Stats.GetWeaponKills(weaponId);
			}
		}
		return kills - InitialValue;
	}

	protected override void SetSpecificData(string data)
	{
		WeaponIds = new List<int>();
		// Ids are split on spaces and commas with empty pieces dropped, so "12,,15" gives [12,
		// 15].
		string[] array = data.Split(new[] {' ', ','}, StringSplitOptions.RemoveEmptyEntries);
		foreach (string str in array)
		{
			WeaponIds.Add(Convert.ToInt32(str));
		}
	}
}
