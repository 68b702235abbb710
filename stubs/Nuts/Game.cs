// Replacement for the Nuts SDK's game services (Nuts.ELNEVAN.Game): the app's constants and a plain audio
// stand-in (sound is a device: what would play is logged).
using System;
using Mirage.Unity.InputEvent;
using Mirage.Unity.Res;
using UnityEngine;

namespace Nuts.ELNEVAN.Game
{
    /// <summary>The app's name, resource folder, game id, version and build; filled by the host.</summary>
    public class VersionInfo
    {
        public string Name;
        public string Resource;
        public string GameID;
        public string Version;
        public string BuildVersion;
        public bool IsRelease;
    }

    public static class GameConst
    {
        public static VersionInfo Ver;
        public static ResManager Res;
        public static InputEventManager IEM;
        /// <summary>Where the resource file list and the files are fetched from (a setting).</summary>
        public static string ResURL = "";
    }

    public class AudioManager
    {
        private bool mute;
        private string music;

        public AudioManager(GameObject host) { }

        public bool Mute
        {
            get => mute;
            set
            {
                mute = value;
                Console.WriteLine(mute ? "[audio] muted" : "[audio] unmuted, music " + music);
            }
        }

        public void PlayMusic(string name, float volume)
        {
            music = name;
            Play("music", name, $" volume {volume}");
        }

        public void PlaySound(string name) => Play("sound", name, "");

        private void Play(string kind, string name, string extra)
        {
            if (GameConst.Res?.Load(name, typeof(AudioClip)) == null) Console.Error.WriteLine($"[audio] no clip {name}");
            else if (!mute) Console.WriteLine($"[audio] {kind} {name}{extra}");
        }
    }
}
