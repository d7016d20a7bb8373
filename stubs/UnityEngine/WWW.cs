// Stand-in for the Unity engine, which can't be had here: WWW (real HTTP GET, form POST and file://
// reads), WWWForm, the bundle Caching, and AssetBundle, which reads the model format of DESIGN.md
// (JSON, one node a GameObject).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    /// <summary>
    /// Not IDisposable in this stub, unlike Unity's WWW, so there is no Dispose to call.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<(byte[] bytes, string error, Dictionary<string, string> headers)> task;
        AssetBundle bundle;

        public WWW(string url) : this(Fetch(url, null))
        {
        }

        public WWW(string url, WWWForm form) : this(Fetch(url, new FormUrlEncodedContent(form.fields)))
        {
        }

        WWW(Task<(byte[], string, Dictionary<string, string>)> task)
        {
            this.task = task;
        }

        static async Task<(byte[], string, Dictionary<string, string>)> Fetch(string url, HttpContent post)
        {
            var headers = new Dictionary<string, string>();
            try
            {
                if (url.StartsWith("file://"))
                    return (await File.ReadAllBytesAsync(new Uri(url).LocalPath), null, headers);
                using var response = post == null ? await client.GetAsync(url) : await client.PostAsync(url, post);
                headers["STATUS"] = $"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}";
                foreach (var header in response.Headers.Concat(response.Content.Headers))
                    headers[header.Key] = string.Join(", ", header.Value);
                var bytes = await response.Content.ReadAsByteArrayAsync();
                return (bytes, (int)response.StatusCode >= 400 ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : null, headers);
            }
            catch (Exception e)
            {
                return (new byte[0], e.Message, headers);
            }
        }

        /// <summary>The bytes kept for this URL and version, else a download that is kept when it succeeds.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            var key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))) + "_" + version;
            var file = Path.Combine(Caching.folder, key);
            if (File.Exists(file))
                return new WWW("file://" + file);
            return new WWW(Fetch(url, null).ContinueWith(t =>
            {
                if (t.Result.Item2 == null)
                    File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Caching.folder).FullName, key), t.Result.Item1);
                return t.Result;
            }));
        }

        /// <summary>Form-URL encoding with lower-case hex.</summary>
        public static string EscapeURL(string s, Encoding e) => HttpUtility.UrlEncode(s, e);

        public bool isDone => task.IsCompleted;
        public byte[] bytes => task.Result.bytes;
        public string text => Encoding.UTF8.GetString(bytes);
        public string error => task.Result.error;
        public Dictionary<string, string> responseHeaders => task.Result.headers;

        /// <summary>The model in these bytes, else null.</summary>
        public AssetBundle assetBundle => bundle ??= AssetBundle.Read(text);
    }

    public static class Caching
    {
        internal static string folder => Path.Combine(Application.persistentDataPath, "Caching");

        /// <summary>Deletes every kept bundle.</summary>
        public static bool CleanCache()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            // This always returns true, while Unity's CleanCache returns false when cached bundles
            // are in use.
            return true;
        }
    }

    public class AssetBundle : Object
    {
        [Serializable]
        public class Node
        {
            public string name;
            public Vector3 position;
            public string[] materials;
            public string[] clips;
            public Node[] children;
        }

        public Object mainAsset { get; private set; }

        internal static AssetBundle Read(string json)
        {
            try
            {
                var root = Build(JsonUtility.FromJson<Node>(json), null);
                return new AssetBundle { mainAsset = root, name = root.name };
            }
            catch (Exception)
            {
                return null;
            }
        }

        // The model lives outside the scene, as a prefab, until it is instantiated.
        static GameObject Build(Node node, Transform parent)
        {
            var go = new GameObject(node.name);
            if (parent == null)
                Player.MakePrefab(go);
            else
                go.transform.parent = parent;
            go.transform.localPosition = node.position;
            if (node.materials != null)
                go.AddComponent<Renderer>().materials = node.materials.Select(m => new Material(m)).ToArray();
            if (node.clips != null)
                go.AddComponent<Animation>().states.AddRange(node.clips.Select(c => new AnimationState { name = c }));
            foreach (var child in node.children ?? new Node[0])
                Build(child, go.transform);
            return go;
        }

        /// <summary>Frees the bundle; with true the loaded model goes too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                DestroyImmediate(mainAsset);
            destroyed = true;
        }
    }
}
