// Stand-in for UnityEngine.PlayerPrefs: typed key/value pairs kept in a file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values go to a text file under the persistent data path, not the Windows registry or
        /// macOS plist files that Unity uses on those platforms.
        /// </summary>
        private const string FileName = "PlayerPrefs.txt";

        private static Dictionary<string, object> _values;

        private static string FilePath { get { return Path.Combine(EngineLoop.PersistentDataPath, FileName); } }

        internal static void Unload()
        {
            _values = null;
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = Read();
                }
                return _values;
            }
        }

        private static Dictionary<string, object> Read()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path))
            {
                return values;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Decode(parts[1]);
                switch (parts[0])
                {
                    case "i":
                        values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                        break;
                    case "f":
                        values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                        break;
                    case "s":
                        values[key] = Decode(parts[2]);
                        break;
                }
            }
            return values;
        }

        public static void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type;
                string value;
                if (pair.Value is int i)
                {
                    type = "i";
                    value = i.ToString(CultureInfo.InvariantCulture);
                }
                else if (pair.Value is float f)
                {
                    type = "f";
                    value = f.ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    type = "s";
                    value = Encode((string)pair.Value);
                }
                text.Append(type).Append('\t').Append(Encode(pair.Key)).Append('\t').Append(value).Append('\n');
            }
            Directory.CreateDirectory(EngineLoop.PersistentDataPath);
            File.WriteAllText(FilePath, text.ToString());
        }

        private static string Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? ""));
        }

        private static string Decode(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            // Every set rewrites the whole file at once, whereas Unity keeps changes in memory
            // until Save is called or the application quits.
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is int i ? i : defaultValue;
        }
    }
}
