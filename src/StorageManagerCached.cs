/*
 * Keeps saved game values in two layers. WriteCached stores live objects in a cache, and Flush
 * serialises each to an XML string, clears the cache and writes the whole string dictionary to the
 * save file. Read looks in the cache first, then deserialises the stored string as T and caches
 * the result, returning null if the key is absent. The static constructor loads the save file the
 * first time the class is used.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public static class StorageManagerCached
{
    private class Logger : LoggerSingleton<Logger>
    {
        public Logger()
        {
            SetLoggerName("App.StorageManagerCached");
        }
    }

    public const string SAVE_FILENAME = "save";
    private const string SAVE_VERSION_PROPERTY = "save_file_version";
    private const string SAVE_VERSION_VALUE = "0.1.0";

    public static Object saveLock;

    private static XmlDictionary<string, string> _serializedData;
    private static XmlDictionary<string, object> _cachedData;

    static StorageManagerCached()
    {
        saveLock = new Object();
        _serializedData = new XmlDictionary<string, string>();
        _cachedData = new XmlDictionary<string, object>();

        LoadAll();        
    }

    public static void Write(string fileName, object data)
    {
        WriteCached(fileName, data);
        Flush();
    }

    public static void WriteCached(string fileName, object data)
    {
        // Nothing reaches disk until Flush; Write does both in one call.
        _cachedData[fileName] = data;
    }

    public static object Read<T>(string fileName)
    {
        object readData;

        // Try to get data from cache
        if (_cachedData.TryGetValue(fileName, out readData)) 
        {
            return readData;
        }
        
        // If nothing, get string representation and make an object
        // Cache it and return.
        string serializedData;
        if (_serializedData.TryGetValue(fileName, out serializedData))  
        {
            // T decides how the string is deserialised, so it must match the type written under
            // this key.
            readData = DeserializeObjectFromXmlString<T>(serializedData);
            _cachedData[fileName] = readData;

            return readData;
        }

        // Otherwise no data found, return null
        return null;
    }

    public static void Flush()
    {
        foreach (var pair in _cachedData)
        {
            // The serializer type comes from each value's runtime type, so every cached value must
            // be non-null.
            _serializedData[pair.Key] = SerializeObjectToXmlString (pair.Value);
        }
        _cachedData.Clear();
        SaveAll();
    }

    public static void Reload()
    {
        _serializedData.Clear();
        _cachedData.Clear();
        LoadAll();
    }
   
    private static void LoadAll()
    {
        try
        {
            // Any read or parse failure is swallowed, leaving the dictionary that was there
            // before, which is empty after the static constructor or Reload.
            _serializedData = StorageManager.ReadXmlFromLocation(Path.Combine(AJavaTools.GameInfo.GetFilesPath(), SAVE_FILENAME), typeof(XmlDictionary<string, string>)) as XmlDictionary<string, string>;
        }
        catch (Exception)
        {
        }
    }
   
    public static void SaveAll()
    {
        // Every save stamps the version key into the same dictionary as the game data.
        _serializedData[SAVE_VERSION_PROPERTY] = SAVE_VERSION_VALUE;
        try
        {
            StorageManager.WriteXmlToLocation(Path.Combine(AJavaTools.GameInfo.GetFilesPath(), SAVE_FILENAME), Path.Combine(AJavaTools.GameInfo.GetFilesPath(), SAVE_FILENAME), _serializedData);
        }
        catch
        {
            // A failed write shows an alert saying storage may be full; the in-memory data is
            // kept.
            AJavaTools.UI.ShowAlert("Save Error", "The device file system might be full.\nTry to free up space on your device and restart the game.\nFor questions or support: please visit http://support.example/support.", "OK");
        }
    }


    static string SerializeObjectToXmlString(object data)
    {
        MemoryStream stream = new MemoryStream();
        XmlSerializer serializer = new XmlSerializer(data.GetType());
        serializer.Serialize(XmlWriter.Create(stream), data);
        return Encoding.UTF8.GetString(stream.ToArray());    
    }

    static object DeserializeObjectFromXmlString<T>(string xmlString)
    {
        MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString));
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        return serializer.Deserialize(XmlReader.Create(stream));
    }
    /// <summary>
    /// Reads the raw save file bytes and logs the path and a hex dump of the content.
    /// </summary>
    public static Byte[] getByteArray()
    {
        
        String filepath = Path.Combine(AJavaTools.GameInfo.GetFilesPath(), SAVE_FILENAME);
        Byte[] returnByteArray;
        returnByteArray = StorageManager.ReadFromLocation(filepath);
        Debug.Log("Path for Save File::" + filepath);
        Debug.Log("<<Data>>::" + GetHexStringFrom(returnByteArray));
        return returnByteArray;
        
    }
    
    /// <summary>
    /// BitConverter gives hyphen-separated hex pairs: bytes 0x1F, 0xA0 become 1F-A0.
    /// </summary>
    public static String GetHexStringFrom(Byte[] ba)
    {
        
        return BitConverter.ToString(ba);
    }

}
