/*
 * Builds random unit full names from fixed pools of first and last names, keyed by set name. Init
 * fills five sets, each with eight first and eight last names. GetRandomFullName runs Init itself
 * if no sets exist yet, then picks a first name and a last name independently from the chosen set.
 */
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class UnitName
{
    private class NameSet
    {
        public readonly string[] FirstNames;
        public readonly string[] LastNames;

        public NameSet(string[] firstNames, string[] lastNames)
        {
            FirstNames = firstNames;
            LastNames = lastNames;
        }
    }

    private readonly Dictionary<string, NameSet> _sets = new Dictionary<string, NameSet>();

    public UnitName()
    {
    }

    public void Init()
    {
        // Clearing first lets Init run again without duplicating or mixing sets.
        _sets.Clear();

        _sets["Triad"] = new NameSet(
            new[] { "Wei", "Chen", "Jun", "Li", "Ming", "Hao", "Zhang", "Tao" },
            new[] { "Wong", "Lau", "Cheung", "Fung", "Leung", "Tang", "Ho", "Kwan" });
        _sets["Cartel"] = new NameSet(
            new[] { "Diego", "Carlos", "Rafael", "Miguel", "Hector", "Javier", "Luis", "Mateo" },
            new[] { "Ramirez", "Ortega", "Salazar", "Mendoza", "Vargas", "Castillo", "Reyes", "Herrera" });
        _sets["Mafia"] = new NameSet(
            new[] { "Vito", "Salvatore", "Carmine", "Enzo", "Paolo", "Luca", "Tony", "Franco" },
            new[] { "Moretti", "Russo", "Lombardi", "Gallo", "Costa", "Ricci", "Bruno", "Marino" });
        _sets["Bratva"] = new NameSet(
            new[] { "Dmitri", "Sergei", "Ivan", "Viktor", "Alexei", "Yuri", "Boris", "Oleg" },
            new[] { "Volkov", "Petrov", "Sokolov", "Morozov", "Orlov", "Kozlov", "Lebedev", "Popov" });
        _sets["Mercenaries"] = new NameSet(
            new[] { "Jack", "Frank", "Mike", "Rick", "Steve", "Dan", "Tom", "Bill" },
            new[] { "Miller", "Harris", "Walker", "Turner", "Parker", "Collins", "Hayes", "Stone" });
    }

    public UnitFullName GetRandomFullName(string setName)
    {
        if (_sets.Count == 0)
            Init();

        NameSet set;
        // A null or unknown set name falls back to a set chosen uniformly from all registered
        // ones.
        if (setName == null || !_sets.TryGetValue(setName, out set))
        {
            List<NameSet> all = new List<NameSet>(_sets.Values);
            // The integer Random.Range excludes its upper bound, so with five sets the index runs
            // from 0 to 4.
            set = all[Random.Range(0, all.Count)];
        }

        // Each pool has eight entries, which gives 64 possible combinations per set.
        string first = set.FirstNames[Random.Range(0, set.FirstNames.Length)];
        string last = set.LastNames[Random.Range(0, set.LastNames.Length)];
        return new UnitFullName(first, last);
    }
}
