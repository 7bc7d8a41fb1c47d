/*
 * Reads one location's settings from an XML node: names, scene, icons, loading screen, sound and
 * zone lists. It also tracks the largest zone number seen in any zone list.
 */
using Zenmetor.Localization;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class LocationInfo
{
    public LocationInfo(XmlNode node)
    {
        DescriptionLocName = XmlHelper.GetStringAttribute(node, "descLocName");
        LocationName = XmlHelper.GetStringAttribute(node, "locName");
        Scene = XmlHelper.GetStringAttribute(node, "scene");
        Id = XmlHelper.GetStringAttribute(node, "id");
        SniperIcon = XmlHelper.GetStringAttribute(node, "sniperTexture");
        AssaultIcon = XmlHelper.GetStringAttribute(node, "assaultTexture");
        FactionName = XmlHelper.GetStringAttribute(node, "factionName");
        LoadingScreenPath = XmlHelper.GetStringAttribute(node, "loadingScreen");
        GunshotTailSoundPath = XmlHelper.GetStringAttribute(node, "gunshotTailSound");
        UnitNameSet = XmlHelper.GetStringAttribute(node, "unitNameSet");

        // Reset before the four zone lists are read, since GetZoneIDs raises it while parsing each
        // one.
        MaxZoneNum = 0;
        GroundZones = GetZoneIDs(node, "groundZones");
        SniperZones = GetZoneIDs(node, "sniperZones");
        BomberZones = GetZoneIDs(node, "bomberZones");
        FinalZones = GetZoneIDs(node, "finalZones");
    }

    #region  props
    public string Id { get; private set; }

    public string DescriptionLocName { get; private set; }

    public string LocationName { get; private set; }

    public string Scene { get; private set; }

    public string UnitNameSet { get; private set; }

    public string SniperIcon { get; private set; }

    public string AssaultIcon { get; private set; }

    public string FactionName { get; private set; }

    public string LoadingScreenPath { get; private set; }

    public string GunshotTailSoundPath { get; private set; }

    public List<int> GroundZones { get; private set; }

    public List<int> SniperZones { get; private set; }

    public List<int> BomberZones { get; private set; }

    public List<int> FinalZones { get; private set; }
    
    public int MaxZoneNum { get; private set; }
    #endregion

    private List<int> GetZoneIDs(XmlNode node, string nodeName)
    {
        List<int> list = new List<int>();
        string zonesString = Utils.LoadStringAttributeFromNode(node, nodeName);
        // An absent or empty attribute yields null rather than an empty list, so the zone list
        // properties can be null.
        if (System.String.Empty == zonesString)
        {
            return null;
        }

        // "1,4,2" gives [1, 4, 2] and lifts MaxZoneNum to 4. An entry that does not parse as an
        // integer is added as 0, and TryParse accepts surrounding spaces.
        string[] zones = zonesString.Split(',');
        foreach (string zone in zones)
        {
            int value = 0;
            bool isParsed = System.Int32.TryParse(zone, out value);
            list.Add(value);
            if (value > MaxZoneNum)
            {
                MaxZoneNum = value;
            }
        }

        return list;
    }

    public string GetLocalizatedDescription()
    {
        // Looks up the string by Id under a fixed context, not by the DescriptionLocName
        // attribute.
        return Strings.GetParticularString("DescriptionLocName", Id);
    }

    public string GetLocalizatedLocationName()
    {
        return Strings.GetParticularString("LocationName", Id);
    }

    public UnitFullName GetRandomTarget()
    {
        if (UnitNameSet != null && UnitNameSet.Length > 0 && Singleton.MissionManager != null)
        {
            return Singleton.MissionManager.UnitNames.GetRandomFullName(UnitNameSet);
        }

        // Fallback name used when the location has no name set or no mission manager exists.
        return new UnitFullName("John", "Doe");
    }
}
