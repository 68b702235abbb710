// Small working replacement for the FairyGUI UI library: the object kinds, events, lists, tweens and packages the
// game calls, without drawing. A package is one plain XML file of components and images (see UIPackage).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DG.Tweening;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();
    public delegate void EventCallback1(EventContext context);
    public delegate void ListItemRenderer(int index, GObject item);
    public delegate void GTweenCallback();

    public enum EaseType { Linear }

    public class EventContext
    {
        public object data { get; internal set; }
    }

    public class EventListener
    {
        private readonly List<Delegate> callbacks = new List<Delegate>();
        public void Add(EventCallback0 callback) => callbacks.Add(callback);
        public void Add(EventCallback1 callback) => callbacks.Add(callback);

        internal void Call(EventContext context)
        {
            foreach (var c in callbacks.ToArray())
                if (c is EventCallback0 c0) c0(); else ((EventCallback1)c)(context);
        }
    }

    public class GObject
    {
        public string name = "";
        public bool visible = true;
        public bool touchable = true;
        public bool grayed;
        public float x, y, width, height, rotation;
        public Vector2 scale = Vector2.one;
        public GComponent parent { get; internal set; }
        public EventListener onClick { get; } = new EventListener();
        public Vector3 position => new Vector3(x, y, 0);
        public virtual string icon { get; set; }

        public void SetXY(float xv, float yv) { x = xv; y = yv; }
        public void SetSize(float w, float h) { width = w; height = h; }
        /// <summary>
        /// Dispose here only detaches the object from its parent and leaves it usable, unlike
        /// FairyGUI, which also releases it.
        /// </summary>
        public void Dispose() => parent?.RemoveChild(this);

        public GTweener TweenScale(Vector2 endValue, float duration)
        {
            var start = scale;
            return new GTweener(DOTween.Custom(duration, () => start = scale, t => scale = Vector2.Lerp(start, endValue, t), Ease.OutQuad));
        }

        public GTweener TweenMove(Vector2 endValue, float duration)
        {
            Vector2 start = position;
            GTweener tw = null;
            tw = new GTweener(DOTween.Custom(duration, () => start = position, t =>
            {
                var p = tw.path != null ? tw.path.PointAt(t) : Vector2.Lerp(start, endValue, t);
                SetXY(p.x, p.y);
            }, Ease.OutQuad));
            return tw;
        }

        public GComponent asCom => this as GComponent;
        public GButton asButton => this as GButton;
        public GLabel asLabel => this as GLabel;
        public GTextField asTextField => this as GTextField;
        public GTextInput asTextInput => this as GTextInput;
        public GList asList => this as GList;
        public GLoader asLoader => this as GLoader;
        public GProgressBar asProgress => this as GProgressBar;
        public GImage asImage => this as GImage;
    }

    public class GComponent : GObject
    {
        private readonly List<GObject> children = new List<GObject>();
        internal readonly Dictionary<string, Transition> transitions = new Dictionary<string, Transition>();

        public int numChildren => children.Count;
        public GObject GetChildAt(int index) => children[index];
        public GObject GetChild(string childName) => children.FirstOrDefault(c => c.name == childName);
        public GObject AddChild(GObject child) => AddChildAt(child, children.Count);

        public GObject AddChildAt(GObject child, int index)
        {
            child.parent?.RemoveChild(child);
            children.Insert(Math.Clamp(index, 0, children.Count), child);
            child.parent = this;
            return child;
        }

        public GObject RemoveChild(GObject child)
        {
            if (children.Remove(child)) child.parent = null;
            return child;
        }

        public void RemoveChildren()
        {
            foreach (var c in children.ToArray()) RemoveChild(c);
        }

        public Transition[] Transitions => transitions.Values.ToArray();
        public Transition GetTransition(string transitionName) => transitions.TryGetValue(transitionName, out var t) ? t : null;
    }

    public class GRoot : GComponent
    {
        private static GRoot _inst;
        public static GRoot inst => _inst ??= new GRoot();

        public GObject touchTarget { get; private set; }
        public bool soundEnabled { get; private set; } = true;

        public void SetContentScaleFactor(int designResolutionX, int designResolutionY, UIContentScaler.ScreenMatchMode screenMatchMode)
        {
            var scaleFactor = Screen.width / (float)designResolutionX;
            SetSize(Screen.width / scaleFactor, Screen.height / scaleFactor);
        }

        public void EnableSound() => soundEnabled = true;
        public void DisableSound() => soundEnabled = false;

        /// <summary>
        /// A touch on target (the input device's part): none on an object that is hidden or not touchable, or under
        /// one. Sets touchTarget, then raises onClick on the target and each parent up to the page root; a tap inside a
        /// list item also raises the list's onClickItem with the item.
        /// </summary>
        public bool Tap(GObject target)
        {
            GObject o = target;
            for (; o != null && o != this; o = o.parent)
                if (!o.visible || !o.touchable) return false;
            if (o != this) return false;
            touchTarget = target;
            if (target is GButton && soundEnabled && UIConfig.buttonSound != null)
                Console.WriteLine("[ui sound] " + UIConfig.buttonSound.clip?.name);
            for (o = target; o != null && o != this;)
            {
                var up = o.parent;
                o.onClick.Call(new EventContext());
                if (up is GList list) list.onClickItem.Call(new EventContext { data = o });
                o = up;
            }
            return true;
        }
    }

    public class GButton : GComponent
    {
        public string title;
        public bool selected;
    }

    public class GLabel : GComponent
    {
        public string title;
    }

    public class GProgressBar : GComponent
    {
        public double max = 100, min, value;

        public void TweenValue(double endValue, float duration)
        {
            var start = value;
            DOTween.Custom(duration, () => start = value, t => value = start + (endValue - start) * t, Ease.Linear);
        }
    }

    public class GList : GComponent
    {
        private int count;
        internal string defaultItem;
        public ListItemRenderer itemRenderer;
        public EventListener onClickItem { get; } = new EventListener();

        /// <summary>Makes as many items of the list's item component and renders each through itemRenderer.</summary>
        public int numItems
        {
            get => count;
            // Every set here drops all items and builds new ones, so earlier item references go
            // stale; FairyGUI keeps the existing items and only adds or removes the difference.
            set
            {
                count = value;
                RemoveChildren();
                for (var i = 0; i < value; i++)
                {
                    var item = AddChild(UIPackage.CreateObjectFromURL(defaultItem));
                    itemRenderer?.Invoke(i, item);
                }
            }
        }

        /// <summary>
        /// SetVirtual and ScrollToView do nothing here; in FairyGUI they make the list virtual and
        /// scroll it to the item.
        /// </summary>
        public void SetVirtual() { }

        public void ScrollToView(int index, bool ani = false, bool setFirst = false) { }
    }

    public class GTextField : GObject
    {
        public string text;
    }

    public class GTextInput : GTextField
    {
        public string promptText;
        public bool editable = true;
    }

    public class GImage : GObject { }

    public class GLoader : GObject
    {
        public string url;
        public NTexture texture;
        public override string icon { get => url; set => url = value; }
    }

    public class GTweener
    {
        private readonly Tweener tweener;
        internal GPath path;

        internal GTweener(Tweener tweener) { this.tweener = tweener; }

        public GTweener OnComplete(GTweenCallback callback)
        {
            tweener.onComplete = () => callback();
            return this;
        }

        public GTweener SetPath(GPath value)
        {
            path = value;
            return this;
        }

        /// <summary>
        /// The argument is ignored and the ease is always Linear; FairyGUI applies the ease it is
        /// given.
        /// </summary>
        public GTweener SetEase(EaseType value)
        {
            tweener.ease = Ease.Linear;
            return this;
        }
    }

    public struct GPathPoint
    {
        public Vector3 pos;
        public GPathPoint(Vector3 pos) { this.pos = pos; }
    }

    /// <summary>A path through its points, followed at even speed along the straight segments.</summary>
    public class GPath
    {
        private readonly List<Vector2> points = new List<Vector2>();

        public void Clear() => points.Clear();

        public void Create(params GPathPoint[] pathPoints)
        {
            points.Clear();
            points.AddRange(pathPoints.Select(p => (Vector2)p.pos));
        }

        /// <summary>
        /// The path runs along straight segments here, whereas FairyGUI's default path points bend
        /// through a spline.
        /// </summary>
        internal Vector2 PointAt(float t)
        {
            if (points.Count == 0) return Vector2.zero;
            var lengths = points.Zip(points.Skip(1), (a, b) => Len(b - a)).ToList();
            var d = lengths.Sum() * Math.Clamp(t, 0, 1);
            for (var i = 0; i < lengths.Count; i++)
            {
                if (d <= lengths[i] && lengths[i] > 0) return Vector2.Lerp(points[i], points[i + 1], d / lengths[i]);
                d -= lengths[i];
            }
            return points[points.Count - 1];
        }

        private static float Len(Vector2 v) => (float)Math.Sqrt(v.x * v.x + v.y * v.y);
    }

    public class Transition
    {
        public string name { get; internal set; }
        public int playCount { get; private set; }
        /// <summary>
        /// Play only counts here: nothing animates and no completion follows, unlike FairyGUI,
        /// which runs the transition.
        /// </summary>
        public void Play() => playCount++;
    }

    public class NTexture
    {
        /// <summary>
        /// The sprite is ignored here, so the texture holds no image.
        /// </summary>
        public NTexture(Sprite sprite) { }
    }

    public class NAudioClip
    {
        public AudioClip clip { get; }
        public NAudioClip(AudioClip clip) { this.clip = clip; }
    }

    public static class UIConfig
    {
        public static NAudioClip buttonSound;
    }

    public class UIContentScaler
    {
        public enum ScreenMatchMode { MatchWidth }
    }

    /// <summary>
    /// A package is one XML file: &lt;package name="..."&gt; holding &lt;component name="..." type="button|label|..."&gt; items
    /// whose child elements are the objects (tag = kind: component, button, label, progress, list, text, input, image,
    /// loader, graph; attributes name, text, title, icon, url, visible, x, y, width, height, and item for a list's item
    /// component) and &lt;transition name="..."/&gt;, plus &lt;image name="..."/&gt; items.
    /// </summary>
    public class UIPackage
    {
        private static Dictionary<string, UIPackage> packages;
        private static Dictionary<string, UIPackage> Packages => packages ??= new Dictionary<string, UIPackage>();
        private readonly Dictionary<string, XElement> items = new Dictionary<string, XElement>();
        public string name { get; private set; }

        public static UIPackage AddPackage(string assetPath) =>
            Add(XDocument.Load(Path.HasExtension(assetPath) ? assetPath : assetPath + ".xml"));

        public static UIPackage AddPackage(AssetBundle bundle) =>
            Add(bundle.entries.Values.Select(b => Encoding.UTF8.GetString(b).TrimStart('\uFEFF'))
                .Where(s => s.StartsWith("<")).Select(XDocument.Parse).First(d => d.Root.Name == "package"));

        private static UIPackage Add(XDocument doc)
        {
            var pkg = new UIPackage { name = (string)doc.Root.Attribute("name") };
            foreach (var e in doc.Root.Elements()) pkg.items[(string)e.Attribute("name")] = e;
            Packages[pkg.name] = pkg;
            return pkg;
        }

        public static GObject CreateObject(string pkgName, string resName) =>
            Packages.TryGetValue(pkgName, out var pkg) && pkg.items.TryGetValue(resName, out var e) ? Build(e, pkgName) : null;

        /// <summary>ui://package/item</summary>
        public static GObject CreateObjectFromURL(string url)
        {
            var parts = (url ?? "").Replace("ui://", "").Split('/');
            return parts.Length == 2 ? CreateObject(parts[0], parts[1]) : null;
        }

        private static GObject Build(XElement e, string pkgName)
        {
            var kind = e.Name.LocalName == "component" ? (string)e.Attribute("type") ?? "component" : e.Name.LocalName;
            GObject o = kind switch
            {
                "button" => new GButton(),
                "label" => new GLabel(),
                "progress" => new GProgressBar(),
                "list" => new GList { defaultItem = $"ui://{pkgName}/{(string)e.Attribute("item")}" },
                "text" => new GTextField(),
                "input" => new GTextInput(),
                "image" => new GImage(),
                "loader" => new GLoader(),
                "graph" => new GObject(),
                _ => new GComponent()
            };
            o.name = (string)e.Attribute("name") ?? "";
            o.visible = (string)e.Attribute("visible") != "false";
            o.SetXY(Num(e, "x"), Num(e, "y"));
            o.SetSize(Num(e, "width"), Num(e, "height"));
            if (e.Attribute("icon") != null) o.icon = (string)e.Attribute("icon");
            if (o is GTextField tf) tf.text = (string)e.Attribute("text") ?? "";
            if (o is GButton b) b.title = (string)e.Attribute("title");
            if (o is GLabel l) l.title = (string)e.Attribute("title");
            if (o is GComponent com)
                foreach (var c in e.Elements())
                    if (c.Name.LocalName == "transition") com.transitions[(string)c.Attribute("name")] = new Transition { name = (string)c.Attribute("name") };
                    else com.AddChild(Build(c, pkgName));
            return o;
        }

        private static float Num(XElement e, string attr) =>
            e.Attribute(attr) == null ? 0 : float.Parse((string)e.Attribute(attr), CultureInfo.InvariantCulture);
    }
}
