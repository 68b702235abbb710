// The host start: what Unity and the framework's boot do for the game scripts (scene hooks, the scene content,
// the clock), then commands from standard input, one a line. Tests boot and drive the game through this code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ELNEVAN.MagicalBallSort;
using FairyGUI;
using Mirage.Unity.Core;
using Nuts.ELNEVAN.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MagicalBallSort.HostStart
{
    /// <summary>
    /// Defaults give an Editor run on a 1080x1920 portrait screen in English, saving under a data
    /// folder relative to the working directory, with an empty ResURL and IsRelease false.
    /// </summary>
    public class HostOptions
    {
        public Platform Platform = Platform.Editor;
        public int Width = 1080, Height = 1920;
        public SystemLanguage Language = SystemLanguage.English;
        public string DataFolder = "data";
        public string ResURL = "";
        public bool Release;

        /// <summary>
        /// Options are read left to right, and a repeated one overrides the earlier value. Each
        /// valued option takes the next argument through ++i, so one given last with no value
        /// throws IndexOutOfRangeException. Platform and language names match case-insensitively; a
        /// bad name, a bad number or an unknown option throws.
        /// </summary>
        public static HostOptions Parse(string[] args)
        {
            var o = new HostOptions();
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--platform": o.Platform = Enum.Parse<Platform>(args[++i], true); break;
                    case "--screen":
                        // For 720x1280 this gives Width 720 and Height 1280; a third part is
                        // ignored, and a value without x throws when wh[1] is read.
                        var wh = args[++i].Split('x');
                        (o.Width, o.Height) = (int.Parse(wh[0]), int.Parse(wh[1]));
                        break;
                    case "--lang": o.Language = Enum.Parse<SystemLanguage>(args[++i], true); break;
                    case "--data": o.DataFolder = args[++i]; break;
                    case "--res-url": o.ResURL = args[++i]; break;
                    case "--release": o.Release = true; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return o;
        }
    }

    public static class Host
    {
        public const float FrameSeconds = 0.02f;

        /// <summary>
        /// AppName is lowered for the bundle file names but kept as it is in the file list name.
        /// </summary>
        public const string AppName = "MagicalBallSort", Resource = "res";

        public static void Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--build-bundles")
            {
                BuildBundles(args[1]);
                return;
            }
            Boot(HostOptions.Parse(args));
            // Commands run until standard input ends or a line trims to exactly quit; a line such
            // as "quit now" is still executed, as an unknown command.
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit") Execute(line);
        }

        /// <summary>A fresh start, as a new process would have: every static of the game and the stand-ins is cleared first.</summary>
        public static void Boot(HostOptions o)
        {
            // Clearing comes before every setting below, so nothing this boot sets is wiped by it.
            ResetStatics();
            Screen.width = o.Width;
            Screen.height = o.Height;
            Application.systemLanguage = o.Language;
            Application.persistentDataPath = Path.GetFullPath(o.DataFolder);
            Directory.CreateDirectory(Application.persistentDataPath);
            MirageEngine.Platform = o.Platform;
            GameConst.ResURL = o.ResURL;
            // Only non-Editor platforms get a streamingAssetsPath: a fixed folder under the system
            // temp path, whose bundles are rebuilt on every boot.
            if (o.Platform != Platform.Editor)
            {
                Application.streamingAssetsPath = Path.Combine(Path.GetTempPath(), AppName + ".StreamingAssets");
                BuildBundles(Application.streamingAssetsPath);
            }
            GameConst.Ver = new VersionInfo
            {
                Name = AppName, Resource = Resource, GameID = "elnevan.magicalballsort",
                Version = "1.0.0", BuildVersion = "1", IsRelease = o.Release
            };

            // started lives for this Boot only. OnStartupGame runs on the first InitScene load,
            // while OnInitGame runs on that load and on every later one.
            var started = false;
            SceneManager.SetSceneHooks("InitScene", () =>
            {
                if (!started) ScriptMain.OnStartupGame();
                started = true;
                ScriptMain.OnInitGame();
            });
            SceneManager.SetSceneHooks("LoadingScene", () => ScriptMain.OnLoadingSceneStart(new GameScene()));
            SceneManager.SetSceneHooks("GameScene", () =>
            {
                // The Canvas, sized to the screen, and the main camera are made before
                // OnGameSceneStart runs, so both exist by then.
                var canvas = new GameObject("Canvas");
                canvas.AddComponent(typeof(Canvas));
                ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
                Camera.main = (Camera)new GameObject("Main Camera").AddComponent(typeof(Camera));
                ScriptMain.OnGameSceneStart(new GameScene());
            }, ScriptMain.OnGameSceneDestroy);
            SceneManager.activeSceneChanged += ScriptMain.OnSceneChanged;
            SceneManager.LoadScene("InitScene");
            UnityEngine.Time.RunGuarded(SceneManager.ApplyPending);
        }

        /// <summary>
        /// What a device build ships (Unity's build step): the UI, common and data bundles made from Assets/ as zip
        /// archives, and the file list naming them with their md5, the same bytes every time.
        /// </summary>
        public static void BuildBundles(string dir)
        {
            Directory.CreateDirectory(dir);
            var res = Path.Combine("Assets", "Data", Resource);
            var ui = Path.Combine(res, "ui");
            var list = new List<Dictionary<string, string>>();
            // Each zip takes every file under its folder. Files under res/ui go only into the ui
            // bundle: res/ui/x.xml starts with the ui path, so the filter drops it from the data
            // bundle, while the ui bundle keeps all of its own files.
            foreach (var (file, folder) in new[] { ("_ui.res", ui), ("_common_data.res", Path.Combine("Assets", "Data", "common")), ("_data.res", res) })
            {
                var path = Path.Combine(dir, AppName.ToLower() + file);
                // ZipArchiveMode.Create opens the path as a new file and fails if one exists, so
                // the old bundle is deleted first; File.Delete does nothing when the file is
                // absent.
                File.Delete(path);
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                    foreach (var f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => folder == ui || !f.StartsWith(ui)).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var entry = zip.CreateEntry(Path.GetRelativePath(folder, f).Replace('\\', '/'));
                        entry.LastWriteTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using var s = entry.Open();
                        s.Write(File.ReadAllBytes(f));
                    }
                // The md5 is taken of the finished, closed zip as lowercase hex, next to the bare
                // file name, e.g. magicalballsort_ui.res.
                list.Add(new Dictionary<string, string> { ["name"] = Path.GetFileName(path), ["md5"] = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path))).ToLower() });
            }
            File.WriteAllText(Path.Combine(dir, AppName + "_res.json"), JsonSerializer.Serialize(list));
        }

        /// <summary>
        /// Sets every writable static field of the game's assembly and of the FairyGUI assembly to
        /// its default: zero, false, a default struct, or null. Constants and readonly fields stay.
        /// Compiler-made types are skipped, as are open generic types, whose fields cannot be set.
        /// Lazily made values such as GRoot.inst and the UIPackage table come back empty on their
        /// next access, but field initialisers do not run again.
        /// </summary>
        private static void ResetStatics()
        {
            foreach (var asm in new[] { typeof(ScriptMain).Assembly, typeof(GRoot).Assembly })
            foreach (var t in asm.GetTypes().Where(t => !t.Name.StartsWith("<") && !t.IsDefined(typeof(CompilerGeneratedAttribute)) && !t.ContainsGenericParameters))
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        }

        public static void Execute(string line)
        {
            // At most three parts, so the text given to type keeps its spaces: "type form/input
            // hello world" targets form/input with the text "hello world". A blank line does
            // nothing, and command words are case-sensitive.
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            var arg = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "tap": Tap(arg); break;
                case "type":
                    if (Find(arg) is not GTextInput input) Console.WriteLine("no text input " + arg);
                    else if (!input.editable) Console.WriteLine(arg + " is not editable");
                    else input.text = parts.Length > 2 ? parts[2] : "";
                    break;
                // Parsed with the invariant culture, so 0.5 means half a second in any locale; a
                // bad number throws FormatException, which nothing here catches.
                case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                case "pause": UnityEngine.Time.RunGuarded(() => MirageEngine.ON_ACTIVE?.Invoke(false)); break;
                case "resume": UnityEngine.Time.RunGuarded(() => MirageEngine.ON_ACTIVE?.Invoke(true)); break;
                case "show": Console.Write(Show()); break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }

        /// <summary>Runs frames on the simulated clock: the only way time moves.</summary>
        public static void Wait(float seconds)
        {
            // The frame count is rounded, and Math.Round rounds halves to even: wait 0.01 gives
            // 0.5 frames, which rounds to 0, so no frame runs. Zero or negative seconds run no
            // frame either.
            for (var i = (int)Math.Round(seconds / FrameSeconds); i > 0; i--) UnityEngine.Time.Step(FrameSeconds);
        }

        /// <summary>Full-screen children of GRoot are pages; the others (messages, flying icons) lie over them.</summary>
        private static GComponent[] Pages()
        {
            var root = GRoot.inst;
            // Pages stay in GRoot child order, bottom first. The size must equal the root's
            // exactly, as UIManager.Open sets it.
            return Enumerable.Range(0, root.numChildren).Select(root.GetChildAt).OfType<GComponent>()
                .Where(c => c.width == root.width && c.height == root.height).ToArray();
        }

        /// <summary>An object of the top-most page by name, a/b for a child's child or a list item; the page's own name gives its root.</summary>
        public static GObject Find(string path)
        {
            // The top-most page is the last one; overlays that are not full size are never
            // searched.
            var page = Pages().LastOrDefault();
            if (page == null) return null;
            if (page.name == path) return page;
            GObject o = page;
            // A missing step makes the rest null through ?.. GetChild gives the first child with a
            // name, so of several same-named list items only the first is reached.
            foreach (var name in path.Split('/')) o = (o as GComponent)?.GetChild(name);
            return o;
        }

        public static void Tap(string name)
        {
            var target = Find(name);
            if (target != null)
            {
                var touched = true;
                // GRoot.Tap gives false when the target or any ancestor is hidden or untouchable,
                // or when the target does not hang under the root.
                UnityEngine.Time.RunGuarded(() => touched = GRoot.inst.Tap(target));
                if (!touched) Console.WriteLine("not touchable: " + name);
                return;
            }
            // The board lies under the pages; a page opened over MainPage takes every touch.
            var image = Pages().Length == 1 ? GameObject.Find(name)?.GetComponent(typeof(Image)) as Image : null;
            // Only an image that takes raycasts and has a click handler is tapped; otherwise, or
            // with a second page open, the name is reported.
            if (image != null && image.raycastTarget && image.onClick != null) UnityEngine.Time.RunGuarded(image.onClick);
            else Console.WriteLine("nothing to tap: " + name);
        }

        /// <summary>The screen as text: each open page bottom first with its objects, then the canvas images in draw order.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            var root = GRoot.inst;
            var pages = Pages();
            // Every root child is listed, overlays too, marked page or over by whether Pages holds
            // it.
            for (var i = 0; i < root.numChildren; i++)
            {
                var o = root.GetChildAt(i);
                sb.AppendLine($"== {(pages.Contains(o) ? "page" : "over")} {o.name} ==");
                if (o is GComponent c) Describe(sb, c, "  ");
            }
            var canvas = GameObject.Find("Canvas");
            if (canvas == null) return sb.ToString();
            sb.AppendLine("== canvas ==");
            for (var i = 0; i < canvas.transform.childCount; i++)
            {
                var t = (RectTransform)canvas.transform.GetChild(i);
                var img = t.gameObject.GetComponent(typeof(Image)) as Image;
                // Positions and sizes are rounded to whole units; a child without an Image shows
                // an empty sprite=.
                sb.AppendLine($"  {t.name} sprite={img?.sprite?.name} at ({t.localPosition.x:0}, {t.localPosition.y:0}) size ({t.sizeDelta.x:0}, {t.sizeDelta.y:0})");
            }
            return sb.ToString();
        }

        private static void Describe(StringBuilder sb, GComponent com, string indent)
        {
            // Played transitions come first with their counts. Each child then gets only the marks
            // that depart from a plain, visible, touchable state. An empty text is left out, while
            // an empty title still prints as title="". Buttons and labels are components, so their
            // children follow, indented two more spaces.
            foreach (var t in com.Transitions.Where(t => t.playCount > 0))
                sb.AppendLine($"{indent}[transition {t.name} played {t.playCount}]");
            for (var i = 0; i < com.numChildren; i++)
            {
                var o = com.GetChildAt(i);
                var line = new StringBuilder($"{indent}{o.name} ({o.GetType().Name})");
                if (o is GTextField tf && !string.IsNullOrEmpty(tf.text)) line.Append($" text=\"{tf.text}\"");
                if (o is GButton b && b.title != null) line.Append($" title=\"{b.title}\"");
                if (o is GLabel l && l.title != null) line.Append($" title=\"{l.title}\"");
                // Up to two decimals: a bar at 37.5 of 100 shows value=37.5/100.
                if (o is GProgressBar p) line.Append($" value={p.value:0.##}/{p.max:0.##}");
                if (o.icon != null) line.Append($" icon={o.icon}");
                if (!o.visible) line.Append(" hidden");
                if (o.grayed) line.Append(" grayed");
                if (!o.touchable) line.Append(" untouchable");
                if (o is GButton { selected: true }) line.Append(" selected");
                sb.AppendLine(line.ToString());
                if (o is GComponent c) Describe(sb, c, indent + "  ");
            }
        }
    }
}
