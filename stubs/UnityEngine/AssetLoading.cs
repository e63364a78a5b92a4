// Stand-in for Unity's asset loading (prefab files through PrefabLoader, atlases as name lists): UnityEngine.Resources, UnityEngine.AddressableAssets
// (Addressables, AssetReference) and UnityEngine.ResourceManagement.AsyncOperations
// (AsyncOperationHandle<T>, AsyncOperationStatus). Both read through AssetSource, which reads
// prefab files, atlases, text files and audio clips from the Assets folder. Written from the
// game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    /// <summary>Where assets come from: files under AssetFolder.</summary>
    public static class AssetSource
    {
        static string _folder = Environment.GetEnvironmentVariable("GAME_ASSETS") is string e && e != "" ? e : "Assets";
        static readonly Dictionary<(string, Type), object> Cache = new Dictionary<(string, Type), object>();
        static readonly string[] AudioExtensions = { ".mp3", ".wav", ".ogg", ".m4a", ".aif", ".aiff" };
        static readonly string[] TextExtensions = { "", ".json", ".txt" };

        /// <summary>The Assets folder (env GAME_ASSETS, else "Assets").</summary>
        public static string AssetFolder { get => _folder; set { _folder = value; Cache.Clear(); } }

        /// <summary>Finds the file for a key under AssetFolder: the key as is, without a leading
        /// "Assets/", or under "Resources/", each tried with the given extensions; null if none.</summary>
        public static string FindFile(string key, params string[] extensions)
        {
            if (string.IsNullOrEmpty(key)) return null;
            key = key.Replace('\\', '/');
            var bases = new List<string> { key, "Resources/" + key };
            if (key.StartsWith("Assets/", StringComparison.OrdinalIgnoreCase)) bases.Insert(1, key.Substring(7));
            foreach (var b in bases)
                foreach (var ext in extensions.Length == 0 ? new[] { "" } : extensions)
                {
                    string p = Path.Combine(_folder, b + ext);
                    if (File.Exists(p)) return p;
                }
            return null;
        }

        static bool IsAudio(string path) => Array.IndexOf(AudioExtensions, Path.GetExtension(path).ToLowerInvariant()) >= 0;

        /// <summary>
        /// Key is a Resources path or an Addressables key; type is the asset type asked for (never
        /// a Component type). Prefab files as GameObjects, atlases, text files as TextAsset, audio
        /// files (or keys ending in an audio extension) as blank AudioClips; null if none.
        /// </summary>
        static object LoadFile(string key, Type type)
        {
            if (type == typeof(GameObject) && FindFile(key, "", ".prefab") is string prefab && prefab.EndsWith(".prefab"))
                return PrefabLoader.LoadFile(prefab);
            if (type == typeof(U2D.SpriteAtlas) && FindFile(key, "", ".spriteatlas") is string atlas)
                return U2D.SpriteAtlas.FromNames(Path.GetFileNameWithoutExtension(atlas),
                    LitJson.JsonMapper.ToObject<string[]>(File.ReadAllText(atlas)));
            if (type == typeof(AudioClip) || type == typeof(Object))
            {
                if (IsAudio(key)) return AudioClip.Blank(Path.GetFileNameWithoutExtension(key));
                string audio = FindFile(key, AudioExtensions);
                if (audio != null) return AudioClip.Blank(Path.GetFileNameWithoutExtension(audio));
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string path = FindFile(key, TextExtensions);
                if (path != null) return new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(path) };
            }
            return null;
        }

        /// <summary>Loads a file (cached per key and type until the folder changes); a Component type is taken from the loaded GameObject.</summary>
        public static object Load(string key, Type type)
        {
            if (key == null) return null;
            bool component = typeof(Component).IsAssignableFrom(type);
            var asked = component ? typeof(GameObject) : type;
            if (!Cache.TryGetValue((key, asked), out var asset) || asset is Object o && !o)
            {
                asset = LoadFile(key, asked);
                if (asset == null || asset is Object o2 && !o2) return null;
                Cache[(key, asked)] = asset;
            }
            if (component) return (asset as GameObject)?.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => AssetSource.Load(path, typeof(T)) as T;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>The shared state behind the handles of one load.</summary>
    internal sealed class AssetOperation<T>
    {
        public AsyncOperationStatus Status;
        public T Result;
        public Action<AsyncOperationHandle<T>> Completed;

        public void Finish(object asset, Exception error)
        {
            if (asset is T t && !(asset is Object o && !o)) { Result = t; Status = AsyncOperationStatus.Succeeded; }
            else
            {
                Status = AsyncOperationStatus.Failed;
                Debug.LogError(error?.Message ?? "Asset could not be loaded");
            }
            var handlers = Completed;
            Completed = null;
            handlers?.Invoke(new AsyncOperationHandle<T>(this));
        }
    }

    /// <summary>A pending asset load; Completed fires on the main thread in a later frame
    /// (at once for a subscriber added after completion).</summary>
    public struct AsyncOperationHandle<TObject>
    {
        readonly AssetOperation<TObject> _op;
        internal AsyncOperationHandle(AssetOperation<TObject> op) { _op = op; }

        public AsyncOperationStatus Status => _op?.Status ?? AsyncOperationStatus.None;
        public TObject Result => _op != null ? _op.Result : default;
        public bool IsDone => _op != null && _op.Status != AsyncOperationStatus.None;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (_op == null || value == null) return;
                if (IsDone) value(this);
                else _op.Completed += value;
            }
            remove { if (_op != null) _op.Completed -= value; }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>Starts a load of key (its ToString()) through AssetSource.Load; it completes next frame.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var op = new AssetOperation<TObject>();
            string k = key?.ToString();
            Engine.Post(() =>
            {
                object asset = null; Exception error = null;
                try { asset = AssetSource.Load(k, typeof(TObject)); }
                catch (Exception e) { error = e; }
                op.Finish(asset, error ?? (asset == null ? new Exception($"Addressables: no asset of type {typeof(TObject).Name} for key '{k}'") : null));
            });
            return new AsyncOperationHandle<TObject>(op);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }
    }

    /// <summary>A serialized reference to an addressable asset; here its key is the address itself.</summary>
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";

        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.LoadAssetAsync<TObject>(m_AssetGUID);
    }
}
