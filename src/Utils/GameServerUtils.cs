using System.Collections.Generic;
using Nuts.ELNEVAN.Game;
using SimpleJSON;

namespace ELNEVAN.MagicalBallSort.Utils
{
    /// <summary>
    /// What the game server last said about this install.
    /// </summary>
    public class ServerInfo
    {
        public string uuid;
        public string maxLevel;
        public string power;
        public string freePower;
        public string money;
        public string currentLevelMoney;
        public string source;
    }

    /// <summary>
    /// The game's client of the game server. Each request fills ServerData from the reply, then calls back.
    /// </summary>
    public static class GameServerUtils
    {
        private static ServerInfo serverData;

        public static ServerInfo ServerData => serverData ??= new ServerInfo();

        public static void Init(System.Action onReady)
        {
            Request("login", new Dictionary<string, string>(), onReady);
        }

        public static void OnChangeEnergy(int value, System.Action done)
        {
            Request("power", new Dictionary<string, string> { ["value"] = value.ToString() }, done);
        }

        public static void OnChangeHighestLevel(int level, System.Action done)
        {
            Request("maxLevel", new Dictionary<string, string> { ["level"] = level.ToString() }, done);
        }

        public static void OnChangeFreePower(int value)
        {
            Request("freePower", new Dictionary<string, string> { ["value"] = value.ToString() }, null);
        }

        public static void SendLog(string name, string content)
        {
            Request("log", new Dictionary<string, string> { ["name"] = name, ["content"] = content }, null);
        }

        /// <summary>
        /// first runs when a payout account is already bound, second when none is.
        /// </summary>
        public static void GetMoneyInfo(System.Action first, System.Action second)
        {
            GameServer.Call("moneyInfo", new Dictionary<string, string>(), reply =>
            {
                if (Fill(reply)["bound"] == "true") first(); else second();
            });
        }

        public static void FillAccountInfo(string account1, string account2, string account3, System.Action done)
        {
            Request("bind", new Dictionary<string, string> { ["account1"] = account1, ["account2"] = account2, ["account3"] = account3 }, done);
        }

        private static void Request(string request, Dictionary<string, string> args, System.Action done)
        {
            GameServer.Call(request, args, reply =>
            {
                Fill(reply);
                done?.Invoke();
            });
        }

        /// <summary>
        /// Sets each ServerData field the reply holds, and returns the parsed reply.
        /// </summary>
        private static JSONNode Fill(string reply)
        {
            var node = JSON.Parse(reply);
            foreach (var field in typeof(ServerInfo).GetFields())
            {
                if (node[field.Name] != null) field.SetValue(ServerData, node[field.Name].Value);
            }
            return node;
        }
    }
}
