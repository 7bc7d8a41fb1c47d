/*
 * Holds pre-built, inactive units for scripted waves and hands them out on request.
 * CacheEnemiesFromScriptableWaves makes one inactive unit per wave group under a holder object, so
 * Init must run first. GetUnit takes the first cached unit whose prop and sequence match by
 * reference, reactivates it and drops its record. If none matches, it builds a new unit, then
 * places it on the spawn node. Units are never put back, so each cached unit serves one spawn.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemiesPull
{
	private Transform	                            _holder = null;
	private readonly List<UnitPullRecord>           _pull = new List<UnitPullRecord>();

	private class UnitPullRecord
	{
		private readonly UnitProp _unitProp;
		private readonly ScriptSequence _sequence;
		
		public UnitPullRecord(UnitProp unitProp, ScriptSequence sequence, Unit unit)
		{
			_unitProp = unitProp;
			_sequence = sequence;
			this.unit = unit;
		}

        public Unit unit { get; private set; }

	    /// <summary>
	    /// Both values are compared by reference, and a null sequence matches only null; this
	    /// overload does not replace object.Equals.
	    /// </summary>
	    public bool Equals(UnitProp unitProp, ScriptSequence sequence)
		{
			return ((_unitProp == unitProp) && (_sequence == sequence));
		}
	}

    public Unit GetUnit(UnitProp unitProp, ScriptSequence sequence, NavigationNode spawnNode, bool isStealthWave)
    {
        Unit unit = CreateUnit(unitProp, sequence);
        unit.Place(spawnNode, isStealthWave);
        return unit;
    }
	
	public void Init()
	{
		_holder = new GameObject("EnemiesPull").transform;
	}

	public void CacheEnemiesFromScriptableWaves(EnemiesWaves enemiesWaves)
	{
		foreach (EnemiesWaves.Wave wave in enemiesWaves.Waves)
		{
			foreach (EnemiesWaves.WaveGroup waveGroup in wave.WaveGroups)
			{
				CacheEnemy(waveGroup.EnemyUnitProp, waveGroup.Sequence);
			}
		}
	}

	private void CacheEnemy(UnitProp unitProp, ScriptSequence sequence)
	{
		Unit unit = new GameObject(unitProp.Name).AddComponent<Unit>();
		unit.Init(unitProp, sequence);
		unit.CacheTextures();
		unit.transform.parent = _holder;
		unit.gameObject.SetActiveRecursively(false);
		_pull.Add(new UnitPullRecord(unitProp, sequence, unit));
	}
	
	private Unit CreateUnit(UnitProp unitProp, ScriptSequence sequence)
	{
		Unit unit = null;
		
		foreach (UnitPullRecord record in _pull)
		{
			if (record.Equals(unitProp, sequence))
			{
				unit = record.unit;
				unit.gameObject.SetActiveRecursively(true);				
				// Removing inside the foreach is safe only because the loop breaks right after.
				_pull.Remove(record);
				break;
			}
		}
		
		if (unit == null)
		{
			unit = new GameObject(unitProp.Name).AddComponent<Unit>();
			unit.Init(unitProp, sequence);
		}
		
		return unit;
	}
}
