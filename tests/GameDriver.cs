/*
 * Test harness that boots the game in its own temporary data folder and drives it with text
 * commands. The constructor redirects the console into two buffers, so everything the game prints
 * can be read back. Returning can seed a saved player and server record before Boot. Accessors
 * read the captured output, the server files, the UI tree and the live game components. Dispose
 * restores the console, deletes the folder and fails the test if the error text names an
 * exception. Tests run one at a time because the console, the working directory and the Host and
 * ScriptConst state are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using ELNEVAN.MagicalBallSort;
using ELNEVAN.MagicalBallSort.Com;
using FairyGUI;
using MagicalBallSort.HostStart;
using Mirage.Unity.Core;
using Mirage.Unity.UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MagicalBallSort.Tests
{
    /// <summary>
    /// Boots the game through the host start in a fresh data folder and drives it with the host's commands. What the
    /// game printed is kept; an exception anywhere fails the test.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor redirects the console, so these hold the
        /// writers in use beforehand, and Dispose can put them back.
        /// </summary>
        private readonly TextWriter oldOut = Console.Out, oldErr = Console.Error;
        private readonly StringWriter output = new StringWriter(), errors = new StringWriter();
        /// <summary>
        /// A new GUID per driver in "N" format (32 hex digits, no hyphens) keeps every driver's
        /// files apart. A later Boot on the same driver reuses the folder, which is how tests check
        /// what survives a restart.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "mbs-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once, before the first driver is made. It walks up from the test binary folder to
        /// the first ancestor that holds "Assets" and makes it the working directory. If no
        /// ancestor has one, GetDirectoryName returns null at the root and Path.Combine throws.
        /// </summary>
        static GameDriver()
        {
            var dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "Assets"))) dir = Path.GetDirectoryName(dir);
            Directory.SetCurrentDirectory(dir);
        }

        /// <summary>
        /// From here until Dispose, anything written to Console goes into the buffers rather than
        /// the terminal.
        /// </summary>
        public GameDriver()
        {
            Directory.CreateDirectory(Data);
            Console.SetOut(output);
            Console.SetError(errors);
        }

        /// <summary>A player who has passed level - 1: the saved level and energy, more saved values as key/field/value, and the server record (editable fields).</summary>
        public GameDriver Returning(int level, string source = "", string power = "10", string freePower = "3", string money = "0", int energy = 10, params string[] saved)
        {
            // maxLevel is stored as level - 1 and every value is a JSON string, so Returning(3)
            // writes "maxLevel":"2". The arguments are pasted in unescaped, so they must not
            // contain quotes or backslashes.
            File.WriteAllText(Path.Combine(Data, "server.json"),
                $"{{\"uuid\":\"u-1\",\"maxLevel\":\"{level - 1}\",\"power\":\"{power}\",\"freePower\":\"{freePower}\",\"money\":\"{money}\",\"levelMoney\":\"10\",\"source\":\"{source}\",\"account1\":\"\"}}");
            // The outer key names a saved-values section and the inner map holds field to value.
            // The UserData section always receives level and energy.
            var prefs = new Dictionary<string, Dictionary<string, string>> { ["ELNEVAN_MagicalBallSort_UserData"] = new() { ["level"] = level.ToString(), ["energy"] = energy.ToString() } };
            // The extra values are read in triples. The test i + 2 < Length drops a short tail, so
            // five values give one triple and the last two are ignored.
            for (var i = 0; i + 2 < saved.Length; i += 3)
            {
                // A section is created on first use so several triples can share it. A triple
                // naming the UserData section can overwrite level or energy, and a repeated field
                // keeps the last value.
                if (!prefs.ContainsKey(saved[i])) prefs[saved[i]] = new Dictionary<string, string>();
                prefs[saved[i]][saved[i + 1]] = saved[i + 2];
            }
            File.WriteAllText(Path.Combine(Data, "prefs.json"), JsonSerializer.Serialize(prefs));
            return this;
        }

        /// <summary>Starts the game and runs a second of frames, which takes it to GameScene.</summary>
        public GameDriver Boot(Platform platform = Platform.Editor, SystemLanguage language = SystemLanguage.English, bool release = false, string resUrl = "")
        {
            // Every boot points the game at this driver's folder, so calling Boot again replays
            // startup against the same saved files.
            Host.Boot(new HostOptions { Platform = platform, Language = language, Release = release, ResURL = resUrl, DataFolder = Data });
            return Do("wait 1");
        }

        public GameDriver Do(params string[] commands)
        {
            // Commands run in order, each finishing before the next. The tests use "tap name",
            // "wait seconds" and "type name text".
            foreach (var c in commands) Host.Execute(c);
            return this;
        }

        /// <summary>
        /// Each read returns the whole buffer so far, not just what was written since the last
        /// read.
        /// </summary>
        public string Output => output.ToString();
        public string Errors => errors.ToString();
        /// <summary>
        /// Reads the file fresh on each access. It throws if the game has not written the file yet.
        /// </summary>
        public string ServerLog => File.ReadAllText(Path.Combine(Data, "server_log.txt"));
        public string ServerRecord => File.ReadAllText(Path.Combine(Data, "server.json"));
        public GObject Ui(string path) => Host.Find(path);
        /// <summary>
        /// Returns null when GRoot has no child of that name.
        /// </summary>
        public GComponent Page(string name) => GRoot.inst.GetChild(name)?.asCom;
        /// <summary>
        /// The topmost layer is the last root child as wide as the screen, which skips narrower
        /// overlays. Last throws if no child matches.
        /// </summary>
        public string Top => Enumerable.Range(0, GRoot.inst.numChildren).Select(GRoot.inst.GetChildAt).Last(o => o.width == GRoot.inst.width).name;
        /// <summary>
        /// Takes the newest line beginning "[msg] " and cuts the six-character prefix. Trim also
        /// drops a trailing '\r' left by splitting on '\n'. This throws if no message was printed.
        /// </summary>
        public string LastMessage => Output.Split('\n').Last(l => l.StartsWith("[msg] ")).Substring(6).Trim();

        public RoadCom Road(int index) => (RoadCom)ScriptConst.Game.levelCom.roadArray[index];
        /// <summary>
        /// Colours are listed in carArray order.
        /// </summary>
        public string[] Colours(int index) => Road(index).carArray.Cast<CarCom>().Select(c => c.color).ToArray();

        /// <summary>Taps bottle from, then bottle to, letting the ball fly.</summary>
        public GameDriver Move(int from, int to) => Do($"tap {Road(from).Entity.Name}", "wait 0.3", $"tap {Road(to).Entity.Name}", "wait 1");

        /// <summary>
        /// A single tap followed by a 0.3 second wait. Tests use it to lift or put back a ball
        /// without finishing a move.
        /// </summary>
        public GameDriver Tap(int road) => Do($"tap {Road(road).Entity.Name}", "wait 0.3");

        public Vector2 BallPos(CarCom car) => car.entity.GetCom<UGUIImageCom>().Pos;

        /// <summary>
        /// The console is restored first so a failing assertion reports normally. Only IOException
        /// is swallowed during cleanup. The check comes last, so the folder is removed even when
        /// the check throws.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(oldOut);
            Console.SetError(oldErr);
            try { Directory.Delete(Data, true); } catch (IOException) { }
            Assert.DoesNotContain("Exception", errors.ToString());
        }
    }
}
