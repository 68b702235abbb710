// Replacement for the Mirage framework's engine services (Mirage.Unity.Core): platform, clock, delayed calls,
// objects called again after the seconds they ask for, and the foreground hook. All run on the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirage.Unity.Core
{
    public enum Platform { Editor, Android, iOS }

    public interface IOnFrame
    {
        /// <summary>Returns the seconds until the next call.</summary>
        float OnFrame();
    }

    public class GameScene : Component { }

    public static class MirageEngine
    {
        private static List<(double at, System.Action action)> delayed;

        /// <summary>Set by the host.</summary>
        public static Platform Platform { get; set; }

        public static double TotalTime => UnityEngine.Time.timeAsDouble;

        /// <summary>Called with false when the app leaves the foreground, true when it returns.</summary>
        public static Action<bool> ON_ACTIVE;

        public static void DelayInvoke(float seconds, System.Action action)
        {
            if (delayed == null)
            {
                delayed = new List<(double, System.Action)>();
                UnityEngine.Time.AddFrameHandler(RunDelayed);
            }
            delayed.Add((TotalTime + seconds, action));
        }

        private static void RunDelayed()
        {
            foreach (var d in delayed.ToArray())
                if (TotalTime >= d.at - 1e-6)
                {
                    delayed.Remove(d);
                    d.action();
                }
        }
    }

    public static class ObjectBus
    {
        private static List<Entry> entries;

        private class Entry
        {
            public IOnFrame obj;
            public double next;
        }

        private static List<Entry> Entries
        {
            get
            {
                if (entries != null) return entries;
                entries = new List<Entry>();
                UnityEngine.Time.AddFrameHandler(Update);
                return entries;
            }
        }

        /// <summary>Called from the next frame on; adding an object already there changes nothing.</summary>
        public static void Add(IOnFrame obj)
        {
            if (Entries.Exists(e => e.obj == obj)) return;
            Entries.Add(new Entry { obj = obj, next = MirageEngine.TotalTime });
        }

        public static void Remove(IOnFrame obj) => Entries.RemoveAll(e => e.obj == obj);

        private static void Update()
        {
            foreach (var e in entries.ToArray())
                if (entries.Contains(e) && MirageEngine.TotalTime >= e.next - 1e-6)
                    e.next = MirageEngine.TotalTime + e.obj.OnFrame();
        }
    }
}
