/*
 * Holds one character's visual and movement settings, read from one XML element by Init. The
 * constructor only presets ScaleFactor to 1, and Init then sets every property again. Name, type
 * and model are required attributes. The others fall back to an empty string or a default number,
 * and some of those defaults are speeds already read in the same call.
 */
using System;
using System.Globalization;
using System.Xml;

public class VisualCharacter
{
    public enum VCType
    {
        HUMAN,
        HELI
    }

    public string Name { get; private set; }
    public VCType Type { get; private set; }
    public string Model { get; private set; }
    public string Anim { get; private set; }
    public string HeadSet { get; private set; }
    public float ScaleFactor { get; private set; }

    public float WalkSpeed { get; private set; }
    public float RunSpeed { get; private set; }
    public float FastRunSpeed { get; private set; }
    public float SquatWalkSpeed { get; private set; }
    public float MoveBackSpeed { get; private set; }

    public float SideStepSitL { get; private set; }
    public float SideStepSitR { get; private set; }
    public float SideStepStandL { get; private set; }
    public float SideStepStandR { get; private set; }

    public float HideDistanceWalk { get; private set; }
    public float HideDistanceRun { get; private set; }
    public float HideDistanceSitL { get; private set; }
    public float HideDistanceSitR { get; private set; }
    public float HideDistanceStandL { get; private set; }
    public float HideDistanceStandR { get; private set; }

    public VisualCharacter()
    {
        ScaleFactor = 1.0f;
    }

    public void Init(XmlNode node)
    {
        // Name, type and model are read without checks, so a missing attribute throws a
        // NullReferenceException. Enum.Parse is case-sensitive here, so the type must read exactly
        // HUMAN or HELI; any other text throws.
        Name = node.Attributes["name"].Value;
        Type = (VCType)Enum.Parse(typeof(VCType), node.Attributes["type"].Value);
        Model = node.Attributes["model"].Value;
        Anim = ReadString(node, "anim");
        HeadSet = ReadString(node, "headSet");
        ScaleFactor = ReadFloat(node, "scaleFactor", 1.0f);

        WalkSpeed = ReadFloat(node, "walkSpeed", 0.0f);
        RunSpeed = ReadFloat(node, "runSpeed", 0.0f);
        // These defaults depend on order: FastRunSpeed falls back to the RunSpeed just read, and
        // SquatWalkSpeed and MoveBackSpeed fall back to WalkSpeed. So walkSpeed="1.5" with no
        // squatWalkSpeed gives a squat speed of 1.5. Reading these before the two base speeds
        // would make them default to whatever an earlier Init left, or zero.
        FastRunSpeed = ReadFloat(node, "fastRunSpeed", RunSpeed);
        SquatWalkSpeed = ReadFloat(node, "squatWalkSpeed", WalkSpeed);
        MoveBackSpeed = ReadFloat(node, "moveBackSpeed", WalkSpeed);

        SideStepSitL = ReadFloat(node, "sideStepSitL", 0.0f);
        SideStepSitR = ReadFloat(node, "sideStepSitR", 0.0f);
        SideStepStandL = ReadFloat(node, "sideStepStandL", 0.0f);
        SideStepStandR = ReadFloat(node, "sideStepStandR", 0.0f);

        HideDistanceWalk = ReadFloat(node, "hideDistanceWalk", 0.0f);
        HideDistanceRun = ReadFloat(node, "hideDistanceRun", 0.0f);
        HideDistanceSitL = ReadFloat(node, "hideDistanceSitL", 0.0f);
        HideDistanceSitR = ReadFloat(node, "hideDistanceSitR", 0.0f);
        HideDistanceStandL = ReadFloat(node, "hideDistanceStandL", 0.0f);
        HideDistanceStandR = ReadFloat(node, "hideDistanceStandR", 0.0f);
    }

    /// <summary>
    /// An absent attribute gives an empty string rather than null, so Anim and HeadSet are never
    /// null after Init.
    /// </summary>
    private static string ReadString(XmlNode node, string name)
    {
        XmlAttribute attr = node.Attributes[name];
        return attr != null ? attr.Value : string.Empty;
    }

    /// <summary>
    /// A missing or empty attribute yields the default. Other text is parsed with the invariant
    /// culture, so the decimal point is always '.' whatever the device locale, and text that is not
    /// a number throws FormatException.
    /// </summary>
    private static float ReadFloat(XmlNode node, string name, float defaultValue)
    {
        XmlAttribute attr = node.Attributes[name];
        if (attr == null || attr.Value.Length == 0)
            return defaultValue;
        return float.Parse(attr.Value, CultureInfo.InvariantCulture);
    }
}
