// Stand-in for Zenmetor.Storage.KeyValueFile: string key/value pairs kept in a small XML file, saved on every change.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Zenmetor.Storage
{
    public class KeyValueFile
    {
        private readonly string _path;
        private Dictionary<string, string> _values;

        public KeyValueFile(string path)
        {
            _path = path;
        }

        public string Path
        {
            get { return _path; }
        }

        public string Get(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : null;
        }

        public void Set(string key, string value)
        {
            if (value == null)
            {
                Values.Remove(key);
            }
            else
            {
                Values[key] = value;
            }
            Save();
        }

        private Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = Load();
                }
                return _values;
            }
        }

        private Dictionary<string, string> Load()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (!File.Exists(_path))
            {
                return values;
            }
            XmlDocument document = new XmlDocument();
            document.Load(_path);
            foreach (XmlNode node in document.SelectNodes("/variables/variable"))
            {
                XmlAttribute key = node.Attributes["key"];
                XmlAttribute value = node.Attributes["value"];
                if (key != null && value != null)
                {
                    values[key.Value] = value.Value;
                }
            }
            return values;
        }

        private void Save()
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("variables");
            document.AppendChild(root);
            foreach (KeyValuePair<string, string> pair in _values)
            {
                XmlElement node = document.CreateElement("variable");
                node.SetAttribute("key", pair.Key);
                node.SetAttribute("value", pair.Value);
                root.AppendChild(node);
            }
            string directory = System.IO.Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            document.Save(_path);
        }
    }
}
