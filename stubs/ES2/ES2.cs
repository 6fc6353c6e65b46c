// Stand-in for Easy Save 2 (ES2; outside save library, not rebuilt): a string store where each key is a file in
// the "ES2" folder under Application.persistentDataPath (the engine stand-in's data folder). Only the calls the
// game makes: Save<string>, Load<string>, Exists, Delete, GetFiles.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class ES2
{
    static string Folder
    {
        get
        {
            string folder = Path.Combine(Application.persistentDataPath, "ES2");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    static string PathOf(string key)
    {
        return Path.Combine(Folder, key);
    }

    public static void Save<T>(T value, string key)
    {
        File.WriteAllText(PathOf(key), Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), Encoding.UTF8);
    }

    public static T Load<T>(string key)
    {
        if (!Exists(key))
        {
            throw new InvalidOperationException("ES2: no data saved for key " + key);
        }
        return (T)Convert.ChangeType(File.ReadAllText(PathOf(key), Encoding.UTF8), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
    }

    public static bool Exists(string key)
    {
        return File.Exists(PathOf(key));
    }

    public static void Delete(string key)
    {
        if (File.Exists(PathOf(key)))
        {
            File.Delete(PathOf(key));
        }
    }

    /// <summary>
    /// Keys saved in the given sub-folder (string.Empty for all of them).
    /// </summary>
    public static string[] GetFiles(string path)
    {
        string folder = Path.Combine(Folder, path ?? string.Empty);
        if (!Directory.Exists(folder))
        {
            return new string[0];
        }
        return Directory.GetFiles(folder).Select(f => Path.GetRelativePath(Folder, f)).ToArray();
    }
}

namespace ES2Types
{
    // Namespace of ES2's type serializers; the game imports it without using a type from it.
    internal static class NamespaceMarker
    {
    }
}
