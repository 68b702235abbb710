// Replacement for the Mirage framework's resources (Mirage.Unity.Res, .Source) and client utilities
// (Mirage.Unity.Utils): assets by name from folders or zip bundles, values saved in the data folder, web text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Mirage.Unity.Res;
using UnityEngine;

namespace Mirage.Unity.Res
{
    public abstract class AssetSource
    {
        /// <summary>The asset's bytes, or null when no asset has that name.</summary>
        public abstract byte[] LoadBytes(string name);
    }

    public class ResManager
    {
        private readonly AssetSource source;

        public ResManager(AssetSource source) { this.source = source; }

        /// <summary>A Sprite or AudioClip of that name, or null when there is no such asset.</summary>
        public UnityEngine.Object Load(string name, Type type)
        {
            if (source.LoadBytes(name) == null) return null;
            if (type == typeof(AudioClip)) return new AudioClip(name);
            return new Sprite(name);
        }

        public string LoadText(string name)
        {
            var bytes = source.LoadBytes(name);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        }
    }
}

namespace Mirage.Unity.Res.Source
{
    /// <summary>Assets are the files below the folders, named without extension; the first folder wins.</summary>
    public class DevelopAssetSource : AssetSource
    {
        private readonly Dictionary<string, string> files = new Dictionary<string, string>();

        public DevelopAssetSource(string[] folders)
        {
            foreach (var f in folders.Where(Directory.Exists).SelectMany(d => Directory.EnumerateFiles(d, "*", SearchOption.AllDirectories)))
                files.TryAdd(Path.GetFileNameWithoutExtension(f), f);
        }

        public override byte[] LoadBytes(string name) => files.TryGetValue(name, out var f) ? File.ReadAllBytes(f) : null;
    }

    public class AssetBundleSource : AssetSource
    {
        private readonly List<AssetBundle> bundles = new List<AssetBundle>();

        public void AddAssetBundle(string name, AssetBundle bundle)
        {
            if (bundle != null) bundles.Add(bundle);
        }

        public override byte[] LoadBytes(string name) => bundles.Select(b => b.LoadBytes(name)).FirstOrDefault(b => b != null);
    }
}

namespace Mirage.Unity.Utils
{
    /// <summary>Values saved by key and field in prefs.json in the data folder (Application.persistentDataPath).</summary>
    public static class ClientUtils
    {
        private static Dictionary<string, Dictionary<string, string>> store;
        private static string StorePath => CientDataPath("prefs.json");

        private static Dictionary<string, Dictionary<string, string>> Store =>
            store ??= File.Exists(StorePath)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(StorePath))
                : new Dictionary<string, Dictionary<string, string>>();

        /// <summary>null when nothing is saved there.</summary>
        public static string GetString(string key, string field) =>
            Store.TryGetValue(key, out var fields) && fields.TryGetValue(field, out var v) ? v : null;

        public static void SetString(string key, string field, string value)
        {
            if (!Store.TryGetValue(key, out var fields)) Store[key] = fields = new Dictionary<string, string>();
            fields[field] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(StorePath, JsonSerializer.Serialize(Store));
        }

        /// <summary>A file in the data folder; one not there yet but shipped with the app is read from the app's files.</summary>
        public static string CientDataPath(string fileName)
        {
            var path = Path.Combine(Application.persistentDataPath ?? ".", fileName);
            var shipped = Path.Combine(Application.streamingAssetsPath ?? ".", fileName);
            return !File.Exists(path) && Application.streamingAssetsPath != null && File.Exists(shipped) ? shipped : path;
        }
    }

    /// <summary>Fetches an http(s) or file URL (or a plain path); the answer comes on a later frame, null on failure.</summary>
    public static class WebUtils
    {
        public static void GetText(string url, Action<string> callback) =>
            Fetch(url, bytes => callback(bytes == null ? null : Encoding.UTF8.GetString(bytes)));

        internal static void Fetch(string url, Action<byte[]> callback)
        {
            byte[] result = null;
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                    result = http.GetByteArrayAsync(url).GetAwaiter().GetResult();
                }
                else
                {
                    var path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
                    if (File.Exists(path)) result = File.ReadAllBytes(path);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException || e is IOException)
            {
                result = null;
            }
            UnityEngine.Time.NextFrame(() => callback(result));
        }
    }
}
