// Replacement for the Mirage framework's entities (Mirage.Unity.Entity): named and unnamed entities holding
// components, with message listeners called in the order they were added.
using System;
using System.Collections.Generic;
using System.Linq;
using Mirage.Msg;

namespace Mirage.Unity.Entity
{
    public interface IGameCom
    {
        void OnInit(GameEntity entity);
        void OnDestroy();
    }

    public class GameEntity
    {
        private static Dictionary<string, GameEntity> named;
        private static Dictionary<string, GameEntity> Named => named ??= new Dictionary<string, GameEntity>();

        private readonly List<IGameCom> coms = new List<IGameCom>();
        private readonly List<(string name, Action<MsgData> handler)> listeners = new List<(string, Action<MsgData>)>();
        private bool destroyed;

        public string Name { get; }

        public GameEntity() { }

        public GameEntity(string name)
        {
            Name = name;
            Named[name] = this;
        }

        /// <summary>The live entity of that name, or null.</summary>
        public static GameEntity Get(string name) => Named.TryGetValue(name, out var e) ? e : null;

        public static void DestroyWithPrefix(string prefix)
        {
            foreach (var e in Named.Where(p => p.Key.StartsWith(prefix, StringComparison.Ordinal)).Select(p => p.Value).ToArray())
                e.Destroy();
        }

        public IGameCom NewCom(Type type)
        {
            var com = (IGameCom)Activator.CreateInstance(type, true);
            coms.Add(com);
            com.OnInit(this);
            return com;
        }

        public IGameCom GetCom(Type type) => coms.FirstOrDefault(type.IsInstanceOfType);

        public IGameCom GetOrNewCom(Type type) => GetCom(type) ?? NewCom(type);

        public T GetCom<T>() where T : class, IGameCom => (T)GetCom(typeof(T));

        public T GetOrNewCom<T>() where T : class, IGameCom => (T)GetOrNewCom(typeof(T));

        /// <summary>The last argument changes nothing: listeners always run in the order added.</summary>
        public void AddListener(string name, Action<MsgData> handler, bool flag = false) => listeners.Add((name, handler));

        public void RemoveListener(string name, Action<MsgData> handler)
        {
            var i = listeners.FindIndex(l => l.name == name && l.handler == handler);
            if (i >= 0) listeners.RemoveAt(i);
        }

        public void SendMsg(MsgData msg)
        {
            foreach (var l in listeners.Where(l => l.name == msg.Name).ToArray())
                if (listeners.Contains(l)) l.handler(msg);
        }

        public void SendMsg(string name) => SendMsg(new MsgData(name));

        /// <summary>Ends every component once; calling it again, also from a component's OnDestroy, does nothing.</summary>
        public void Destroy()
        {
            if (destroyed) return;
            destroyed = true;
            if (Name != null && Get(Name) == this) Named.Remove(Name);
            foreach (var com in coms.ToArray()) com.OnDestroy();
            coms.Clear();
            listeners.Clear();
        }

        public void Dispose() => Destroy();
    }
}
