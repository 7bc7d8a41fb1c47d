/*
 * Loads wave definitions and named wave sets from the "Waves" XML config and chooses the wave to
 * spawn next. Load must run before any lookup: it fills _waves from the waves/wave nodes and
 * _waveSets from the sets/set nodes. GetWave first tries the active mission's wave set, indexing
 * it with the enemies manager's next wave id. It falls back to a random wave filtered by chapter,
 * flags, objective, difficulty and boss presence. Each Wave holds WaveGroups, built from
 * per-unit-type counts or from script sequences, and each group counts its own births and deaths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemiesWaves
{
    /// <summary>
    /// One unit type within a wave together with how many of it to spawn.
    /// </summary>
    public class WaveGroup
    {
        public readonly UnitProp EnemyUnitProp;
        public readonly int Count;
        public readonly ScriptSequence Sequence;

        public int SpawnsLeft;

        private int _unitBorned;

        private int _unitKilled;

        public WaveGroup(UnitProp prop, int count)
        {
            EnemyUnitProp = prop;
            Count = count;
        }

        public WaveGroup(EnemiesConfig enemiesConfig, ScriptSequence sequence)
        {
            EnemyUnitProp = enemiesConfig.GetUnitPropByName(sequence.UnitTypeName);
            Count = 1;
            Sequence = sequence;
        }

        public void RegisterUnitBorn()
        {
            _unitBorned++;
        }

        public void RegisterUnitDeath()
        {
            _unitKilled++;
        }

        /// <summary>
        /// A group with no births yet is never reported as killed. For example, 3 born and 3 killed
        /// gives true, and 0 born and 0 killed gives false.
        /// </summary>
        public bool IsWaveGroupTotallyKilled()
        {
            return _unitBorned > 0 && _unitBorned == _unitKilled;
        }
    }


    public class Wave
    {
        public readonly string uniqueID;
        public readonly int ChapterID;
        public readonly int SCReward;

        public readonly bool Stealth;

        public readonly bool LastFront;
        public readonly bool Special;
        public readonly Difficulty.Type difficulty;
        public readonly List<ObjectiveType> Objectives = new List<ObjectiveType>();
        public readonly List<WaveGroup> WaveGroups = new List<WaveGroup>();

        /// <summary>
        /// A missing required attribute makes the XmlAttributeCollection indexer return null, so
        /// .Value throws and loading fails.
        /// </summary>
        public Wave(XmlNode node, EnemiesConfig enemiesConfig)
        {
            Stealth = bool.Parse(node.Attributes["isStealth"].Value);
            LastFront = bool.Parse(node.Attributes["isLastFront"].Value);
            Special = bool.Parse(node.Attributes["isSpecial"].Value);

            string objectives = XmlHelper.GetStringAttribute(node, "objectiveType");
            if (objectives.Length > 0)
            {
                // Objectives may be separated by spaces, commas or both, so "A, B" yields two
                // entries. Enum.Parse throws on any name that is not an ObjectiveType member.
                string[] objectiveTypes = objectives.Split(new[] {' ', ','}, StringSplitOptions.RemoveEmptyEntries);
                foreach (string objectiveType in objectiveTypes)
                {
                    Objectives.Add((ObjectiveType)Enum.Parse(typeof(ObjectiveType), objectiveType));
                }
            }

            ChapterID = int.Parse(node.Attributes["chapterID"].Value);
            uniqueID = node.Attributes["uniqueID"].Value;
            difficulty = (Difficulty.Type)Enum.Parse(typeof(Difficulty.Type), node.Attributes["difficulty"].Value, false);
            SCReward = int.Parse(node.Attributes["scReward"].Value);

            // Unit counts are stored as attributes named after each unit prop's Name. Absent
            // attributes and counts of zero or less add no group, and groups follow the order that
            // GetAllProps returns.
            ICollection props = enemiesConfig.GetAllProps();
            foreach (UnitProp prop in props)
            {
                string typeName = prop.Name;
                if (null == node.Attributes[typeName])
                {
                    continue;
                }

                int count = int.Parse(node.Attributes[typeName].Value);
                if (count > 0)
                {
                    var groupWave = new WaveGroup(prop, count);
                    WaveGroups.Add(groupWave);
                }
            }
        }

        /// <summary>
        /// Scripted waves keep ChapterID 0, the default difficulty and an empty Objectives list.
        /// Each sequence becomes its own group with a Count of 1.
        /// </summary>
        public Wave(EnemiesConfig enemiesConfig, List<ScriptSequence> sequences)
        {
            // all scripted waves are stealth
            // so we need only stealth spawnpoints for them
            Stealth = true;

            foreach (ScriptSequence sequence in sequences)
            {
                WaveGroup groupWave = new WaveGroup(enemiesConfig, sequence);
                WaveGroups.Add(groupWave);
            }
        }

        public bool ContainObjectiveType(ObjectiveType type)
        {
            foreach (ObjectiveType objType in Objectives)
            {
                if (objType == type)
                    return true;
            }

            // An empty Objectives list means the wave fits any objective.
            return Objectives.Count == 0;
        }

        public bool HasBoss()
        {
            foreach (WaveGroup wg in WaveGroups)
            {
                // What counts as a boss depends on the wave's difficulty: Boss on Easy,
                // SergeantSniper on Veteran and Special on Expert. For any other difficulty this
                // returns false.
                if ((Difficulty.Type.Easy == difficulty && wg.EnemyUnitProp.MindType == UnitMindType.Boss) ||
                    (Difficulty.Type.Veteran == difficulty && wg.EnemyUnitProp.MindType == UnitMindType.SergeantSniper) ||
                    (Difficulty.Type.Expert == difficulty && wg.EnemyUnitProp.MindType == UnitMindType.Special))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public Wave GetWave(bool stealth, bool isLastFront, bool isSpecial, bool hasBoss)
    {
        int nextWaveId = World.EnemiesManager.GetNextWaveId();

        if (Singleton.MissionManager.ActiveMission != null)
        {
            WaveSet waveSet = GetWaveSet(Singleton.MissionManager.ActiveMission.WaveSetName);
            // The wave set is used only while nextWaveId is still inside it. If the id is past the
            // end, or the uniqueID is not found, control falls through to the random pick.
            if (waveSet != null && nextWaveId < waveSet.Waves.Length)
            {
                string uniqueID = waveSet.Waves[nextWaveId];

                Wave wave = GetWaveWithUniqueId(uniqueID);
                if (wave != null)
                    return wave;
            }
        }

        return GetRandomWaveWithParams(stealth, isLastFront, isSpecial, hasBoss);
    }

    public Wave GetRandomWaveWithParams(bool stealth, bool isLastFront, bool isSpecial, bool hasBoss)
    {
        // With no active mission, only chapter 0 waves match.
        int chapterId = 0;
        if (Singleton.MissionManager.ActiveMission != null)
        {
            chapterId = Singleton.MissionManager.ActiveMission.ChapterID;
        }

        List<Wave> searchingWaves = new List<Wave>();
        foreach (Wave w in _waves)
        {
            if (chapterId != w.ChapterID)
                continue;
            if (isLastFront != w.LastFront)
                continue;
            if (stealth != w.Stealth)
                continue;
            if (isSpecial != w.Special)
                continue;
            if (!w.ContainObjectiveType(Singleton.Objective.Type))
                continue;
            // The difficulty filter applies only when a mission is active.
            if (Singleton.MissionManager.ActiveMission != null && Singleton.MissionManager.ActiveMission.DifficultyValue != w.difficulty)
                continue;
            if (hasBoss && !w.HasBoss())
                continue;

            searchingWaves.Add(w);
        }

        // At least one wave must match. With an empty list, Random.Range(0, 0) returns 0 and
        // indexing the list throws.
        return searchingWaves[Random.Range(0, searchingWaves.Count)];
    }

    public Wave GetWaveWithUniqueId(string uniqueID)
    {
        foreach (Wave w in _waves)
        {
            if (w.uniqueID == uniqueID)
            {
                return w;
            }
        }

        return null;
    }

    public void Load(EnemiesConfig enemiesConfig)
    {
        XmlDocument document = Utils.LoadXMLConfigFromAssetBundleAsXML("Waves");
        XmlNode node = document["waves"];

        // The path is relative to the root "waves" element, so the file nests waves/waves/wave and
        // waves/sets/set.
        XmlNodeList waveNodes = node.SelectNodes("waves/wave");
        foreach (XmlNode waveNode in waveNodes)
        {
            LoadWaveFromNode(waveNode, enemiesConfig);
        }

        XmlNodeList setNodes = node.SelectNodes("sets/set");
        foreach (XmlNode setNode in setNodes)
        {
            LoadSetFromNode(setNode);
        }
    }

    private void LoadWaveFromNode(XmlNode node, EnemiesConfig enemiesConfig)
    {
        Wave waveData = new Wave(node, enemiesConfig);
        _waves.Add(waveData);
    }

    private void LoadSetFromNode(XmlNode node)
    {
        WaveSet waveSetData = new WaveSet(node);
        _waveSets.Add(waveSetData);
    }

    public WaveSet GetWaveSet(string name)
    {
        // Returns null when no set has the name. If names are duplicated, the first one loaded
        // wins.
        return _waveSets.Find(waveSet => waveSet.Name == name);
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<Wave> Waves
    {
        get { return _waves; }
    }

    public List<WaveSet> WaveSets
    {
        get { return _waveSets; }
    }

    private readonly List<Wave> _waves = new List<Wave>();
    private readonly List<WaveSet> _waveSets = new List<WaveSet>();
}
