// Stand-in for Zenmetor.ABTesting.StorageVariable: persistent string variables kept in a file under Application.persistentDataPath.
using System.IO;
using UnityEngine;
using Zenmetor.Storage;

namespace Zenmetor.ABTesting
{
    public static class StorageVariable
    {
        private const string FileName = "storage_variables.xml";

        private static KeyValueFile _file;

        private static KeyValueFile Variables
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, FileName);
                if (_file == null || _file.Path != path)
                {
                    _file = new KeyValueFile(path);
                }
                return _file;
            }
        }

        public static string Get(string key)
        {
            return Variables.Get(key);
        }

        public static void Set(string key, string value)
        {
            Variables.Set(key, value);
        }
    }
}
