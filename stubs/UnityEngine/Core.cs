// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, assets, screen and a simulated
// clock with a frame loop that the host steps. Unity itself is not rebuilt; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        public static void DontDestroyOnLoad(Object target)
        {
            if (target is GameObject go) go.keep = true;
        }
        public static void Destroy(Object target)
        {
            if (target is GameObject go) go.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Vector3 position => parentTransform == null ? localPosition : parentTransform.position + localPosition;

        public void SetParent(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMax, anchorMin;
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = value; }
    }

    public class GameObject : Object
    {
        private static List<GameObject> live;
        internal static List<GameObject> Live => live ??= new List<GameObject>();

        internal bool keep;
        private bool destroyed;
        private readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this, name = name };
            if (inScene) Live.Add(this);
        }

        public static GameObject Find(string name) => Live.FirstOrDefault(g => g.name == name);

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        internal void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            transform.SetParent(null);
            Live.Remove(this);
        }

        /// <summary>What a scene load does: every object not kept by DontDestroyOnLoad (nor under one) goes.</summary>
        internal static void DestroySceneObjects()
        {
            foreach (var go in Live.ToArray())
                if (go.transform.parent == null && !go.keep) go.DestroyNow();
        }
    }

    public class Canvas : Component { }

    public class AudioListener : Component { }

    public class Camera : Component
    {
        public static Camera main { get; set; }
        public float orthographicSize = 5;
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    /// <summary>An asset bundle is a zip archive; its assets are its entries, named without folder or extension.</summary>
    public class AssetBundle : Object
    {
        internal Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileNameWithoutExtension(path) };
            using (var zip = ZipFile.OpenRead(path))
                foreach (var e in zip.Entries.Where(e => e.Name != ""))
                {
                    using var ms = new MemoryStream();
                    using (var s = e.Open()) s.CopyTo(ms);
                    bundle.entries[Path.GetFileNameWithoutExtension(e.Name)] = ms.ToArray();
                }
            return bundle;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects) { }

        internal byte[] LoadBytes(string asset) => entries.TryGetValue(asset, out var b) ? b : null;
    }

    /// <summary>Reads Assets/Resources below the working folder. A GameObject comes as an object holding an Image of that sprite.</summary>
    public static class Resources
    {
        public static Object Load(string path, Type type)
        {
            var dir = Path.Combine("Assets", "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Path.GetFileName(path);
            if (!Directory.Exists(dir) || !Directory.EnumerateFiles(dir, file + ".*").Any()) return null;
            if (type == typeof(Sprite)) return new Sprite(file);
            if (type == typeof(AudioClip)) return new AudioClip(file);
            var go = new GameObject(file, false);
            ((UI.Image)go.AddComponent(typeof(UI.Image))).sprite = new Sprite(file);
            return go;
        }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public enum SystemLanguage { English, Japanese, Korean, Chinese }

    public static class Application
    {
        public static SystemLanguage systemLanguage { get; set; }
        /// <summary>Where saved values and downloads live; the host sets it.</summary>
        public static string persistentDataPath { get; set; }
        /// <summary>The read-only files the installed app ships with; the host sets it.</summary>
        public static string streamingAssetsPath { get; set; }
    }

    /// <summary>
    /// The simulated clock. Time moves only through Step, which the host calls; each step is one frame: it
    /// advances the clock, runs every frame handler, then applies a scene load asked for during the frame.
    /// </summary>
    public static class Time
    {
        private static double now;
        private static List<System.Action> handlers;
        private static List<System.Action> Handlers => handlers ??= new List<System.Action>();

        public static double timeAsDouble => now;
        public static float deltaTime { get; private set; }

        private static List<System.Action> nextFrame;

        public static void AddFrameHandler(System.Action handler) => Handlers.Add(handler);

        /// <summary>Runs the action at the start of the next frame, as an answer from the network would come.</summary>
        public static void NextFrame(System.Action action) => (nextFrame ??= new List<System.Action>()).Add(action);

        public static void Step(float dt)
        {
            deltaTime = dt;
            now += dt;
            var due = nextFrame?.ToArray() ?? Array.Empty<System.Action>();
            nextFrame?.Clear();
            foreach (var a in due) RunGuarded(a);
            foreach (var h in Handlers.ToArray()) RunGuarded(h);
            RunGuarded(SceneManagement.SceneManager.ApplyPending);
        }

        /// <summary>As in Unity, an exception in a frame is logged and the loop goes on.</summary>
        public static void RunGuarded(System.Action action)
        {
            try { action(); }
            catch (Exception e) { Console.Error.WriteLine("Exception: " + e); }
        }
    }
}
