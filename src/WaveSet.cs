/*
 * Reads a named wave set from an XML node: its name, a repeat flag and up to twenty wave paths
 * from attributes wave1 onward. Reading stops at the first missing or empty attribute, so wave1,
 * wave2 and wave4 yield two waves.
 */
using System.Collections.Generic;
using System.Xml;

public class WaveSet
{
    private const int MAX_WAVE_COUNT = 20;

    private bool _repeat;
    private readonly List<string> _waves = new List<string>();
    private string _name = string.Empty;

    public WaveSet(XmlNode node)
    {
        _name = XmlHelper.GetStringAttribute(node, "nameID");
        _repeat = XmlHelper.GetBoolAttribute(node, "repeatable");

        for (int i = 1; i <= MAX_WAVE_COUNT; ++i)
        {
            string onepath = XmlHelper.GetStringAttribute(node, "wave" + i);
            if(string.IsNullOrEmpty(onepath))
            {
                break;
            }
            _waves.Add(onepath);
        }
    }

    public string[] Waves
    {
        // Returns a new array copy on each call.
        get { return _waves.ToArray(); }
    }

    public bool Repeat
    {
        get { return _repeat; }
    }

    public string Name
    {
        get { return _name; }
    }
}
