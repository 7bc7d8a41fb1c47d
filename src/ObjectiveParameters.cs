/*
 * Holds one objective template: its type, reward and bonus coefficients, difficulty timers and
 * per-type extras such as bomb, defuse and escape point names and which waves carry assassination
 * targets. One constructor builds a bare instance for a given type with defaults, and the other
 * parses an objectives/objective XML node. Numbers are parsed with the invariant culture so
 * decimal points read the same under every locale. Required attributes throw if absent, while the
 * special timers may be missing or empty and then stay null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class ObjectiveParameters
{
    public string TemplateName;
    public ObjectiveType Type;
    
    public float coefRewardWinSC = 1f;
    public float coefRewardWinXP = 1f;
    public float coefRewardLoseSC = 1f;
    public float coefTimeBonus = 1f;
    public float coefStealthBonus = 1f;
    public float timeBonusSmall;
    public float timeBonusMedium;
    public float timeBonusLarge;
    
    //for assassinate mission
    public List<bool> TargetWaves;
    /// <summary>
    /// Number of waves that can hold an assassination target; TargetWaves is indexed from 1 to this
    /// value.
    /// </summary>
    public static int AssassinateMaxTargets = 3;
    
    //for bomber
    public string  BombPoint;
    public string  DetonatePoint;
    
    public float   TimerEasy;
    public float   TimerVeteran;
    public float   TimerExpert;
    
    /// <summary>
    /// Null means the template gave no special timer for that difficulty.
    /// </summary>
    public Nullable<float> TimerSpecialEasy;
    public Nullable<float> TimerSpecialVeteran;
    public Nullable<float> TimerSpecialExpert;
    
    public string EscapePoint; //for survival and ghost

    public int WavesNum;
    
    public bool IsSniperOnly;
    public bool IsGroundOnly;

    public ObjectiveParameters(ObjectiveType type)
    {
        InitValues();
        Type = type;
    }
    
    public ObjectiveParameters(XmlNode node)
    {
        // Defaults come first, so fields that the node's type does not load keep empty strings,
        // zero timers, null special timers and an empty TargetWaves list.
        InitValues();
        
        TemplateName = Utils.LoadStringAttributeFromNode(node, "name");
        // Enum.Parse here is case-sensitive and throws if the type name matches no ObjectiveType
        // member.
        Type = (ObjectiveType)(Enum.Parse(typeof(ObjectiveType),node.Attributes["type"].Value));
       
        coefRewardWinSC = float.Parse(node.Attributes["coefRewardWinSC"].Value, CultureInfo.InvariantCulture);
        coefRewardWinXP = float.Parse(node.Attributes["coefRewardWinXP"].Value, CultureInfo.InvariantCulture);
        coefRewardLoseSC = float.Parse(node.Attributes["coefRewardLoseSC"].Value, CultureInfo.InvariantCulture);
        coefTimeBonus = float.Parse(node.Attributes["coefTimeBonus"].Value, CultureInfo.InvariantCulture);
        coefStealthBonus = float.Parse(node.Attributes["coefStealthBonus"].Value, CultureInfo.InvariantCulture);
        timeBonusSmall = float.Parse(node.Attributes["timeBonusSmall"].Value, CultureInfo.InvariantCulture);
        timeBonusMedium = float.Parse(node.Attributes["timeBonusMedium"].Value, CultureInfo.InvariantCulture);
        timeBonusLarge = float.Parse(node.Attributes["timeBonusLarge"].Value, CultureInfo.InvariantCulture);
        
        if (Type == ObjectiveType.Assassinate)
        {
            LoadTargetWaves(node);
        }
        if (Type == ObjectiveType.Bomber)
        {
            BombPoint       = Utils.LoadStringAttributeFromNode(node, "bombPoint");
            DetonatePoint   = Utils.LoadStringAttributeFromNode(node, "detonatePoint");
        }
        if (Type == ObjectiveType.Defuse)
        {
            // Defuse reuses BombPoint to hold its defuse point name.
            BombPoint       = Utils.LoadStringAttributeFromNode(node, "defusePoint");
        }
        
        TimerEasy       = float.Parse(node.Attributes["timerEasy"].Value, CultureInfo.InvariantCulture);
        TimerVeteran    = float.Parse(node.Attributes["timerVeteran"].Value, CultureInfo.InvariantCulture);
        TimerExpert     = float.Parse(node.Attributes["timerExpert"].Value, CultureInfo.InvariantCulture);
        // Optional: a missing or empty attribute gives null instead of throwing.
        TimerSpecialEasy = LoadNullableFloat(node, "timerSpecialEasy");
        TimerSpecialVeteran = LoadNullableFloat(node, "timerSpecialVeteran");
        TimerSpecialExpert = LoadNullableFloat(node, "timerSpecialExpert");
        
        if ((Type == ObjectiveType.Survival) || (Type == ObjectiveType.Ghost))
        {
            EscapePoint     = Utils.LoadStringAttributeFromNode(node, "finalPoint");
        }

        WavesNum        = int.Parse(node.Attributes["wavesNum"].Value);
        IsSniperOnly    = bool.Parse(node.Attributes["IsSniperOnly"].Value);
        IsGroundOnly    = bool.Parse(node.Attributes["IsGroundOnly"].Value);
    }
    
    /// <summary>
    /// Coefficients and bonus times are not reset here; they keep their field initializers.
    /// </summary>
    private void InitValues()
    {
        TemplateName    = string.Empty;
        TargetWaves     = new List<bool>();
        BombPoint       = string.Empty;
        DetonatePoint   = string.Empty;
        TimerEasy       = 0;
        TimerVeteran    = 0;
        TimerExpert     = 0;
        TimerSpecialEasy = null;
        TimerSpecialVeteran = null;
        TimerSpecialExpert = null;
        WavesNum        = 0;
        
        EscapePoint     = string.Empty;
    }

    /// <summary>
    /// Follows the same rules as LoadNullableFloat, for an integer attribute: absent or empty gives
    /// null.
    /// </summary>
    private Nullable<int> LoadNullableInt(XmlNode node, string attribute)
    {
        if (node.Attributes[attribute] != null)
        {
            string value = node.Attributes[attribute].Value;
            if (value != string.Empty)
            {
                return Int32.Parse(value);
            }
        }
        return null;
    }
    
    private Nullable<float> LoadNullableFloat(XmlNode node, string attribute)
    {
        if (node.Attributes[attribute] != null)
        {
            string value = node.Attributes[attribute].Value;
            if (value != string.Empty)
            {
                return float.Parse(value, CultureInfo.InvariantCulture);
            }
        }
        return null;
    }
    
    /// <summary>
    /// Builds TargetWaves with slot 0 unused and slots 1 to AssassinateMaxTargets telling whether
    /// that wave holds a target.
    /// </summary>
    private void LoadTargetWaves(XmlNode node)
    {
        TargetWaves = new List<bool>(AssassinateMaxTargets + 1);
        TargetWaves.Add(false);

        // With the default maximum, numTargets is clamped to 0..3, so 5 becomes 3 and a negative
        // value becomes 0.
        int targetNumber = 0;
        if (node.Attributes["numTargets"] != null)
        {
            targetNumber = int.Parse(node.Attributes["numTargets"].Value);
            targetNumber = Mathf.Clamp(targetNumber, 0, AssassinateMaxTargets);
        }
        
        // When numTargets is zero or absent, each wave independently gets a random target flag, so
        // anywhere from none to all waves may hold one.
        if (0 == targetNumber)
        {
            for (int i = 0; i < AssassinateMaxTargets; ++i)
            {
                TargetWaves.Add(ZenmetorMathUtils.GetRandomBool());
            }
        }
        else
        {
            for (int i = 0; i < AssassinateMaxTargets; ++i)
            {
                TargetWaves.Add(false);
            }

            // Counts the targets still to place after the explicit targetNWave attributes; each
            // attribute that is present marks its wave directly.
            int remainingForRandom = targetNumber;
            for (int i = 0; i < targetNumber; ++i)
            {
                string attributeName = "target" + (i + 1).ToString() + "Wave";
                if (node.Attributes[attributeName] != null)
                {
                    int waveValue = int.Parse(node.Attributes[attributeName].Value);
                    TargetWaves[waveValue] = true;
                    remainingForRandom -= 1;
                }
            }

            // Example: numTargets 2 with only target1Wave=3 gives slots [F,F,F,T] with one target
            // left, so waves 1 and 2 become candidates and one of them is picked at random.
            if (remainingForRandom > 0)
            {
                List<int> randomIndexes = new List<int>();
                for (int i = 1; i <= AssassinateMaxTargets; ++i)
                {
                    if (!TargetWaves[i])
                    {
                        randomIndexes.Add(i);
                    }
                }

                for (int i = 0; i < remainingForRandom; ++i)
                {
                    // Removing the drawn index keeps each random pick on a different wave.
                    int randomIndex = UnityEngine.Random.Range(0, randomIndexes.Count);
                    int waveNumber = randomIndexes[randomIndex];
                    TargetWaves[waveNumber] = true;
                    randomIndexes.RemoveAt(randomIndex);
                }
            }
        }
    }
}
