// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject (engine library; not rebuilt): Resources.Load reads the
// game's Resources folder (EngineHost.ResourcesPath): a file there (any extension) is a TextAsset with its text and bytes;
// art (sprites, textures, shaders, prefabs...) is not shipped, so a load of such a type gets a blank placeholder.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes, string name)
        {
            m_Bytes = bytes;
            this.name = name;
        }

        public byte[] bytes { get { return m_Bytes; } }

        /// <summary>The bytes as text (UTF-8 unless a byte order mark says otherwise).</summary>
        public string text
        {
            get
            {
                using (StreamReader r = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true)) return r.ReadToEnd();
            }
        }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>A file of the Resources folder as TextAsset, or a blank placeholder for an art type; null when nothing fits.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path);
            if (file != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                return new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
            }
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset)) return null;
            if (systemTypeInstance == typeof(GameObject))
            {
                GameObject prefab = EngineHost.CreatePrefab(Path.GetFileName(path));
                return prefab;
            }
            return EngineHost.CreatePlaceholderAsset(systemTypeInstance, Path.GetFileName(path));
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        static string FindFile(string path)
        {
            string full = Path.Combine(EngineHost.ResourcesPath, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            foreach (string f in Directory.GetFiles(dir))
            {
                if (f.EndsWith(".meta")) continue;
                if (Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name) return f;
            }
            return null;
        }
    }
}
