// Stand-in for Zenmetor.Localization.Strings: looks texts up in Assets/Localization/<Locale>.xml, falling back to the key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Zenmetor.Localization
{
    public static class Strings
    {
        private static readonly object _lock = new object();
        private static string _locale = "en";
        private static Dictionary<string, string> _table;

        public static string Locale
        {
            get { return _locale; }
            set
            {
                lock (_lock)
                {
                    _locale = string.IsNullOrEmpty(value) ? "en" : value;
                    _table = null;
                }
            }
        }

        public static string TablePath
        {
            get { return Path.Combine(Application.dataPath, "Localization", _locale + ".xml"); }
        }

        public static string GetString(string id)
        {
            return Lookup(null, id);
        }

        public static string GetStringFormat(string id, params object[] args)
        {
            return string.Format(Lookup(null, id) ?? string.Empty, args);
        }

        public static string GetParticularString(string context, string id)
        {
            return Lookup(context, id);
        }

        public static string GetParticularStringFormat(string context, string id, params object[] args)
        {
            return string.Format(Lookup(context, id) ?? string.Empty, args);
        }

        private static string Lookup(string context, string id)
        {
            if (id == null)
            {
                return null;
            }
            Dictionary<string, string> table = GetTable();
            string text;
            if (table.TryGetValue(MakeKey(context, id), out text))
            {
                return text;
            }
            return id;
        }

        private static string MakeKey(string context, string id)
        {
            return string.IsNullOrEmpty(context) ? id : context + "\u0004" + id;
        }

        private static Dictionary<string, string> GetTable()
        {
            lock (_lock)
            {
                if (_table == null)
                {
                    _table = Load(TablePath);
                }
                return _table;
            }
        }

        private static Dictionary<string, string> Load(string path)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            if (!File.Exists(path))
            {
                Debug.Log("Strings: no strings table at " + path);
                return table;
            }
            XmlDocument document = new XmlDocument();
            document.Load(path);
            XmlNodeList nodes = document.SelectNodes("/strings/string");
            foreach (XmlNode node in nodes)
            {
                XmlAttribute idAttribute = node.Attributes["id"];
                if (idAttribute == null)
                {
                    continue;
                }
                XmlAttribute contextAttribute = node.Attributes["context"];
                string context = contextAttribute != null ? contextAttribute.Value : null;
                table[MakeKey(context, idAttribute.Value)] = node.InnerText;
            }
            return table;
        }
    }
}
