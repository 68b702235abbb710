/*
 * Shows a one-button localized message dialog whose text key and optional callback come from the
 * constructor. The OK button and a background or close tap both close the dialog and then run the
 * callback.
 */
using System;
using FairyGUI;
using Nuts.PPA.Com.AppLovin;
using UnityEngine;

namespace ELNEVAN.MagicalBallSort.UI
{
    public class MsgPage : IDialog
    {
        GComponent view;

        private string langKey;
        private System.Action fun;

        public MsgPage(string key, System.Action fun)
        {
            langKey = key;
            this.fun = fun;
        }

        public void OnCreate(GComponent root)
        {
            view = root;
            root.onClick.Add(onClickClose);
            root.GetChild("bg").asLabel.title = ScriptConst.I18nM.GetString("tips");
            root.GetChild("txt").asTextField.text = ScriptConst.I18nM.GetString(langKey);


            GButton btn = root.GetChild("btn").asButton;
            btn.title = ScriptConst.I18nM.GetString("okey");
            btn.onClick.Add(onClick);
        }

        public void OnDestroy()
        {
        }

        private void onClickClose()
        {
            string name = GRoot.inst.touchTarget.name;
            if (name.Equals("close") || name.Contains(GetType().Name))
            {
                onClick();
            }
        }

        /// <summary>
        /// Closes before calling fun, so the callback can open another dialog; a null callback is
        /// skipped.
        /// </summary>
        private void onClick()
        {
            ScriptConst.UIM.Close(view);

            if (fun != null) { fun(); }
        }
    }
}
