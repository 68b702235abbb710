// Plain stand-in for the game server (not rebuilt): one record per install, kept as editable JSON in
// server.json in the data folder; log lines go to server_log.txt there. Answers come on the next frame, as
// network answers would. Record fields: uuid, maxLevel ("0" for a new user), power, freePower, money,
// levelMoney (what a new highest level earns), source, account1..3 (the bound account, empty when none).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Mirage.Unity.Utils;
using UnityEngine;

namespace Nuts.ELNEVAN.Game
{
    public static class GameServer
    {
        private static string RecordPath => ClientUtils.CientDataPath("server.json");

        /// <summary>
        /// Requests: login; power (value: a change, power never below 0); maxLevel (level: a new highest level adds
        /// levelMoney to money and returns it as currentLevelMoney, else "0"); freePower (value: a change); log (name,
        /// content); moneyInfo (bound "true"/"false"); bind (account1..3). The answer is the record as JSON, accounts left out.
        /// </summary>
        public static void Call(string request, Dictionary<string, string> args, Action<string> reply)
        {
            var r = Load();
            var answer = new Dictionary<string, string>();
            switch (request)
            {
                case "power":
                    r["power"] = Math.Max(0, Int(r, "power") + int.Parse(args["value"])).ToString();
                    break;
                case "freePower":
                    r["freePower"] = (Int(r, "freePower") + int.Parse(args["value"])).ToString();
                    break;
                case "maxLevel":
                    var level = int.Parse(args["level"]);
                    var isNew = level > Int(r, "maxLevel");
                    var earned = isNew ? Int(r, "levelMoney") : 0;
                    if (isNew) r["maxLevel"] = level.ToString();
                    r["money"] = (Int(r, "money") + earned).ToString();
                    answer["currentLevelMoney"] = earned.ToString();
                    break;
                case "log":
                    File.AppendAllText(ClientUtils.CientDataPath("server_log.txt"), $"{DateTime.UtcNow:O} {args["name"]} {args["content"]}\n");
                    Console.WriteLine($"[server log] {args["name"]} {args["content"]}");
                    break;
                case "moneyInfo":
                    answer["bound"] = (!string.IsNullOrEmpty(r.GetValueOrDefault("account1"))).ToString().ToLower();
                    break;
                case "bind":
                    foreach (var k in new[] { "account1", "account2", "account3" }) r[k] = args[k];
                    break;
            }
            Save(r);
            foreach (var p in r.Where(p => !p.Key.StartsWith("account"))) answer.TryAdd(p.Key, p.Value);
            var text = JsonSerializer.Serialize(answer);
            UnityEngine.Time.NextFrame(() => reply(text));
        }

        private static int Int(Dictionary<string, string> r, string key) => int.TryParse(r.GetValueOrDefault(key), out var v) ? v : 0;

        private static Dictionary<string, string> Load()
        {
            if (File.Exists(RecordPath)) return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(RecordPath));
            return new Dictionary<string, string>
            {
                ["uuid"] = Guid.NewGuid().ToString(), ["maxLevel"] = "0", ["power"] = "10", ["freePower"] = "3",
                ["money"] = "0", ["levelMoney"] = "10", ["source"] = "",
                ["account1"] = "", ["account2"] = "", ["account3"] = ""
            };
        }

        private static void Save(Dictionary<string, string> r)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(RecordPath, JsonSerializer.Serialize(r, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
