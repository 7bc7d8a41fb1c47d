/*
 * Challenge progress summing melee kills over a list of string weapon ids, minus the baseline.
 */
using System.Collections.Generic;

public class GetXMeleeKillsUsingWeapon : Challenge
{
	public List<string> WeaponIds;

	public override int GetProgress()
	{
		int kills = 0;
		using (List<string>.Enumerator enumerator = WeaponIds.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				string weaponId = enumerator.Current;
				kills += Singleton.Stats.GetMeleeKills(weaponId);
			}
		}
		return kills - InitialValue;
	}

	protected override void SetSpecificData(string data)
	{
		WeaponIds = new List<string>();
		// Empty pieces are kept here, so "a, b" yields "a", "" and "b", and the empty id is
		// queried too.
		string[] array = data.Split(' ', ',');
		foreach (string item in array)
		{
			WeaponIds.Add(item);
		}
	}
}
