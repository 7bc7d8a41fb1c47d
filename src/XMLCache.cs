/*
 * Loads XML text assets from Resources and keeps each parsed document by path for the rest of the
 * run. A missing asset is also cached, as null, so later calls for that path return null without
 * trying to load again.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public static class XMLCache
{
    private static readonly Dictionary<string, XmlDocument> _documents = new Dictionary<string, XmlDocument>();

    public static XmlDocument GetXMLDocument(string path)
    {
        XmlDocument document;
        if (!_documents.TryGetValue(path, out document))
        {
            TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
            if (asset != null)
            {
                document = new XmlDocument();
                document.LoadXml(asset.text);
            }
            _documents[path] = document;
        }
        return document;
    }
}
