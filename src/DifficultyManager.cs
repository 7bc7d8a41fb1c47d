/*
 * Loads per-difficulty tuning values from the Difficulties XML config when the component awakes
 * and serves them by difficulty. Each difficulty node becomes one record in document order. Every
 * getter finds its record by the integer value of a Difficulty.Type, so the node order must follow
 * the enum order.
 */
using System.Xml;
using System;
using System.Collections.Generic;
using System.Globalization;

public class DifficultyManager : UnityEngine.MonoBehaviour
{
    public void Awake()
    {   
        XmlDocument xmlConfig = Utils.LoadXMLConfigFromAssetBundleAsXML("Difficulties");
        XmlNodeList difficultyConfigs = xmlConfig.SelectNodes("difficulties/difficulty");
        foreach (XmlNode config in difficultyConfigs)
        {
            CreateDifficulty(config);
        }        
    }

    /// <summary>
    /// Indexed by enum value: the first node parsed is entry 0, the second is entry 1, and so on. A
    /// type whose value is beyond the node count makes the list index throw.
    /// </summary>
    private List<DiffData> _difficulty = new List<DiffData>();

    private class DiffData
    {
        public float survivalWaveCoef;
        public int assasinateWaveCount;
        public int killAllWaveCount;
        public float baseVisualConeRange;
        public int unlockLevel;
    }

    private void CreateDifficulty(XmlNode node)
    {
        DiffData data = new DiffData();
        // A missing attribute makes the indexer return null, so .Value throws. The invariant
        // culture makes "1.5" parse as one and a half whatever the device locale.
        data.survivalWaveCoef = float.Parse(node.Attributes["survivalWaveCoef"].Value, CultureInfo.InvariantCulture);
        data.assasinateWaveCount = int.Parse(node.Attributes["assasinateWaveCount"].Value, CultureInfo.InvariantCulture);
        data.killAllWaveCount = int.Parse(node.Attributes["killAllWaveCount"].Value, CultureInfo.InvariantCulture);
        data.baseVisualConeRange = float.Parse(node.Attributes["baseVisualConeRange"].Value, CultureInfo.InvariantCulture);
        data.unlockLevel = int.Parse(node.Attributes["unlockLevel"].Value, CultureInfo.InvariantCulture);
        _difficulty.Add(data);
    }

    private DiffData GetData(Difficulty.Type type)
    {
        int t = (int)type;
        return _difficulty[t];
    }

    public float GetWaveCoef(Difficulty.Type type)
    {
        return GetData(type).survivalWaveCoef;
    }

    public int GetAssasinateWaveCount(Difficulty.Type type)
    {
        return GetData(type).assasinateWaveCount;
    }

    public int GetKillAllWaveCount(Difficulty.Type type)
    {
        return GetData(type).killAllWaveCount;
    }

    public float GetBaseVisualConeRange(Difficulty.Type type)
    {
        return GetData(type).baseVisualConeRange;
    }

    public int GetUnlockLevel(Difficulty.Type type)
    {
        return GetData(type).unlockLevel;
    }

}
