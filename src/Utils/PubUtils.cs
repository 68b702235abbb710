using ELNEVAN.MagicalBallSort.UI;
using FairyGUI;
using Mirage.Sys;
using Mirage.Unity.Core;
using Nuts.ELNEVAN.Game;
using UnityEngine;
using UnityEngine.UI;

namespace ELNEVAN.MagicalBallSort.Utils
{
    public static class PubUtils
    {
        /// <summary>
        /// A short-lived message over the pages: the package's ScrollMsg component for two seconds.
        /// </summary>
        public static void ShowScrollMsg(string msg)
        {
            Log.Debug("[msg] " + msg);
            GComponent com = ScriptConst.UIM.AddObject("ScrollMsg", new Vector2(0, GRoot.inst.height / 2)).asCom;
            com.GetChild("txt").asTextField.text = msg;
            MirageEngine.DelayInvoke(2f, com.Dispose);
        }

        public static void OpenMsgPage(string key, System.Action fun = null)
        {
            ScriptConst.UIM.Open(new MsgPage(key, fun), true);
        }

        /// <summary>
        /// mm:ss, e.g. 299 gives "04:59".
        /// </summary>
        public static string FormatTime(int seconds)
        {
            return $"{seconds / 60:00}:{seconds % 60:00}";
        }

        /// <summary>
        /// The named effect as an image on the game canvas at pos, removed after time seconds.
        /// </summary>
        public static void PlayParticle(string name, Vector3 pos, float time)
        {
            var go = new GameObject(name);
            go.transform.SetParent(ScriptConst.Game.canvas.transform);
            go.transform.localPosition = pos;
            ((Image)go.AddComponent(typeof(Image))).sprite = (Sprite)GameConst.Res.Load(name, typeof(Sprite));
            MirageEngine.DelayInvoke(time, () => UnityEngine.Object.Destroy(go));
        }

        public static void PlayWinParticle(Vector3 pos)
        {
            PlayParticle("effect_win", pos, 1);
        }
    }
}
