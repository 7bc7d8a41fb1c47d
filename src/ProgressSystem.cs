/*
 * Loads a table of player levels from the "Levels" XML config when the component wakes and answers
 * lookups by level number. Levels are stored in document order, with level n at index n - 1. The
 * per-level getters throw from the list indexer for a level outside 1 to GetLevelCount.
 */
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

public class ProgressSystem : MonoBehaviour
{
    private List<Level> _levels = new List<Level>();

    public void Awake()
    {
        XmlDocument document = Utils.LoadXMLConfigFromAssetBundleAsXML("Levels");
        XmlNodeList nodes = document.SelectNodes("levels/level");
        foreach (XmlNode node in nodes)
        {
            CreateLevel(node);
        }
    }

    public int GetLevelCount()
    {
        return _levels.Count;
    }

    /// <summary>
    /// Counts how many levels from the start of the table have a leapXP at or below xp, and adds 1.
    /// Example: with leapXP values 100, 300 and 600, xp 350 gives 3, xp 50 gives 1, and xp 600 or
    /// more gives 4, one past the table.
    /// </summary>
    public int GetLevelForXP(int xp)
    {
        int level = 1;
        foreach (Level l in _levels)
        {
            if (xp < l.leapXP)
            {
                break;
            }
            ++level;
        }

        return level;
    }
    
    /// <summary>
    /// Returns 0 for a level below 1 or at or above the table's count, and otherwise that level's
    /// leapXP.
    /// </summary>
    public int GetLeapXP(int level)
    {
        if (level < 1 || level >= _levels.Count)
        {
            return 0;
        }
        return _levels[level - 1].leapXP;
    }

    public float GetLevelCoef(int level)
    {
        return _levels[level - 1].rewardCoef;
    }

    public float GetChallengeCoef(int level)
    {
        return _levels[level - 1].challengeCoef;
    }

    public float GetVisualConeCoef(int level)
    {
        return _levels[level - 1].visualConeMultiplier;
    }

    public int GetAvailableMissionCount(int level)
    {
        return _levels[level - 1].availableMissionCount;
    }

    public int GetRewardSC(int level)
    {
        return _levels[level - 1].scReward;
    }

    public int GetRewardHC(int level)
    {
        return _levels[level - 1].hcReward;
    }

    public string GetUnlockedLocation(int level)
    {
        return _levels[level - 1].unlockLocation;
    }

    public string GetUnlockedObjectiveString(int level)
    {
        return _levels[level - 1].unlockObjective;
    }

    /// <summary>
    /// Appends the parsed level, so its position in the list follows document order.
    /// </summary>
    private void CreateLevel(XmlNode node)
    {
        Level l = ParseLevel(node);
        int num = int.Parse(node.Attributes["num"].Value);
        _levels.Add(l);
    }

    public class Level{
        public int     leapXP        = -1;                                       // mandatory
        public int     hcReward;
        public int     scReward;
        public string  unlockLocation    = string.Empty;
        public string  unlockObjective   = string.Empty;
        public float   rewardCoef         = 1;
        public int     availableMissionCount = 1;
        public float   challengeCoef = 1;
        public float   visualConeMultiplier = 1;
    };

    /// <summary>
    /// A null node gives null. Each attribute read here must be present, since a missing one comes
    /// back as null and throws. rewardCoef is parsed with the invariant culture, so a decimal point
    /// reads the same under any locale.
    /// </summary>
    public static Level ParseLevel(XmlNode node)
    {
        if (node == null)
        {
            return null;
        }

        return new Level()
        {
            leapXP                   = int.Parse(node.Attributes["leapXP"].Value),
            hcReward                 = int.Parse(node.Attributes["hcReward"].Value),
            scReward                 = int.Parse(node.Attributes["scReward"].Value),
            unlockLocation           = node.Attributes["unlockLocation"].Value,
            unlockObjective          = node.Attributes["unlockObjective"].Value,
            rewardCoef               = float.Parse(node.Attributes["rewardCoef"].Value, System.Globalization.CultureInfo.InvariantCulture),
            availableMissionCount    = int.Parse(node.Attributes["availableMissionCount"].Value),
            challengeCoef            = XmlHelper.GetFloatAttribute(node, "challengeCoef"),
            visualConeMultiplier     = XmlHelper.GetFloatAttribute(node, "visualConeMultiplier")
        };
    }
}
