/*
 * Loads every sequence from a named XML config, replacing any previously loaded ones, and answers
 * lookups by name or by wave. WavesCount is the number of consecutive waves, starting at 1, that
 * have at least one sequence.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

public class ScriptSequenceManager : MonoBehaviour
{
    private int _wavesCount;

    private readonly List<ScriptSequence> _sequences = new List<ScriptSequence>();
    
    public void LoadFromConfig(string configFilename)
    {
        Reset();
        
        XmlDocument xmldoc = Utils.LoadXMLConfigFromAssetBundleAsXML(configFilename);
        XmlNode rootNode = xmldoc["sequences"];
        
        XmlNodeList sequences = rootNode.SelectNodes("sequence");
        foreach (XmlNode sequence in sequences)
        {
            _sequences.Add(ScriptSequence.FromXmlNode(sequence));            
        }
        
        CheckWaves();
    }

    public ScriptSequence SequenceByName(string sequenceName)
    {
        // The first match wins; sequences without a name never match.
        ScriptSequence sequence = _sequences.Find(s => s.Name != null && s.Name.Equals(sequenceName));
        return sequence;
    }

    public int WavesCount
    {
        get { return _wavesCount; }
    }

    public List<ScriptSequence> SequencesByWave(int wave)
    {
        return _sequences.FindAll(s => s.Wave == wave);
    }
    
    // private

    private void Reset()
    {
        _sequences.Clear();
        _wavesCount = 0;
    }

    private void CheckWaves()
    {
        _wavesCount = 0;
        // Counting stops at the first empty wave, so waves 1, 2 and 4 give a count of 2.
        while (SequencesByWave(_wavesCount+1).Count > 0)
        {
            _wavesCount++;
        }
    }
}
