// Stand-in for Unity's UnityEngine.UI Image and UnityEngine.SceneManagement: nothing is drawn; a scene is a name
// with a start hook and a leave hook that the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public bool raycastTarget = true;
        /// <summary>Raised by a tap on this image when raycastTarget is on (the event system's part).</summary>
        public System.Action onClick;
        public RectTransform rectTransform => (RectTransform)transform;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static string pending;
        private static Scene active;
        private static Dictionary<string, (System.Action start, System.Action leave)> hooks;
        private static Dictionary<string, (System.Action start, System.Action leave)> Hooks => hooks ??= new();

        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>As in Unity, the load takes effect at the end of the current frame.</summary>
        public static void LoadScene(string sceneName) => pending = sceneName;

        /// <summary>What a scene's content does when it starts and when it is left.</summary>
        public static void SetSceneHooks(string sceneName, System.Action start, System.Action leave = null) => Hooks[sceneName] = (start, leave);

        public static void ApplyPending()
        {
            if (pending == null) return;
            var old = active;
            active = new Scene { name = pending };
            pending = null;
            if (old.name != null && Hooks.TryGetValue(old.name, out var o)) o.leave?.Invoke();
            GameObject.DestroySceneObjects();
            activeSceneChanged?.Invoke(old, active);
            if (Hooks.TryGetValue(active.name, out var h)) h.start?.Invoke();
        }
    }
}
