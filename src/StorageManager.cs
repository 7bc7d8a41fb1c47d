/*
 * Reads and writes XmlSerializer files. WriteXmlToLocation serializes into path plus .tmp first,
 * copies the old file to backupPath when that differs from path, then swaps the temp file in, so a
 * throwing serialize leaves the old file untouched.
 */
using System;
using System.IO;
using System.Xml.Serialization;

public static class StorageManager
{
    public static object ReadXmlFromLocation(string path, Type type)
    {
        using (FileStream stream = File.OpenRead(path))
        {
            return new XmlSerializer(type).Deserialize(stream);
        }
    }

    public static void WriteXmlToLocation(string path, string backupPath, object data)
    {
        string directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
        string tempPath = path + ".tmp";
        using (FileStream stream = File.Create(tempPath))
        {
            new XmlSerializer(data.GetType()).Serialize(stream, data);
        }
        if (backupPath != path && File.Exists(path))
        {
            File.Copy(path, backupPath, true);
        }
        if (File.Exists(path))
        {
            // Replace needs an existing destination, so a first write moves the temp file instead.
            File.Replace(tempPath, path, null);
        }
        else
        {
            File.Move(tempPath, path);
        }
    }

    public static byte[] ReadFromLocation(string path)
    {
        return File.ReadAllBytes(path);
    }
}
