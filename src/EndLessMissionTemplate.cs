/*
 * Holds one endless-mode stage read from an XML node; every field is read-only and set once in the
 * constructor.
 */
using System.Xml;
using System;
using System.Globalization;

public class EndLessMissionTemplate
{
    public readonly string sceneID;
    public readonly int zoneID;
    public readonly string waveSet;
    public readonly EndLessMissionType type;
    public readonly string storeItemId;
    public readonly float missionTime;
    public readonly string playHavenName;

    public EndLessMissionTemplate(XmlNode node)
    {
        sceneID = (node.Attributes["sceneID"].Value);
        zoneID = int.Parse(node.Attributes["zoneID"].Value);
        waveSet = (node.Attributes["waveSet"].Value).ToString();
        // Enum.Parse needs the attribute to match an EndLessMissionType name exactly, including
        // case, or it throws. Every attribute read here must exist, since a missing one fails on
        // .Value.
        type = ((EndLessMissionType)Enum.Parse(typeof(EndLessMissionType), (node.Attributes["type"].Value)));
        storeItemId = (node.Attributes["StoreItemId"].Value);
        missionTime = float.Parse(node.Attributes["missionTime"].Value, CultureInfo.InvariantCulture);
        playHavenName = node.Attributes["PlayHavenName"].Value;
    }
}
