// Stand-in for UnityEngine's AssetBundle, AssetBundleManifest, Camera and WWW (engine library; not rebuilt). No bundle holds
// real art here: a bundle file is a placeholder, so an asset asked of a loaded bundle is a blank placeholder of the asked
// type, and its scenes load by name through SceneManager (the host's registry). The manifest lists no dependencies.
// Camera only keeps its values (nothing is drawn). WWW fetches a URL on a worker thread.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        readonly byte[] m_Data;

        AssetBundle(byte[] data)
        {
            name = "bundle";
            m_Data = data;
        }

        /// <summary>A bundle read from a (placeholder) bundle file's bytes.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return binary == null ? null : new AssetBundle(binary);
        }

        /// <summary>A blank placeholder of the asked type named after the asset (a prefab for GameObject); done at once.</summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest r = new AssetBundleRequest();
            if (type == typeof(GameObject) || type == typeof(Object)) r.asset = EngineHost.CreatePrefab(name);
            else if (type == typeof(AssetBundleManifest)) r.asset = new AssetBundleManifest { name = name };
            else if (type == typeof(TextAsset)) r.asset = new TextAsset(m_Data, name);
            else r.asset = EngineHost.CreatePlaceholderAsset(type, name);
            r.Complete();
            return r;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_Destroyed = true;
        }
    }

    /// <summary>The bundle manifest of a placeholder build: no bundle depends on another, none has variants.</summary>
    public class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundlesWithVariant() { return new string[0]; }
        public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
    }

    /// <summary>A URL fetched on a worker thread; a coroutine yields it until done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly Task<byte[]> m_Task;

        public WWW(string url)
        {
            m_Task = s_Client.GetByteArrayAsync(url);
        }

        public bool isDone { get { return m_Task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }

        public string text { get { return isDone && m_Task.Status == TaskStatus.RanToCompletion ? new TextAsset(m_Task.Result, "").text : ""; } }

        /// <summary>The downloaded picture as a texture (images are not decoded here: a blank texture).</summary>
        public Texture2D texture { get { return new Texture2D(2, 2); } }

        public void Dispose() { }
    }
}
