/*
 * Shows privacy text in a one-item list, chosen by the type passed to the constructor; the agree
 * button and a background or close tap only close the dialog.
 */
using FairyGUI;
using Mirage.Sys;
using Nuts.ELNEVAN.Game;
using Nuts.PPA.Com.AppLovin;
using UnityEngine;

namespace ELNEVAN.MagicalBallSort.UI
{
    public class PrivacyPage : IDialog
    {
        GComponent view;
        int type;

        public PrivacyPage(int type)
        {
            this.type = type;
        }

        public void OnCreate(GComponent root)
        {
            view = root;
            root.onClick.Add(onClickClose);
            root.GetChild("bg").asLabel.title = ScriptConst.I18nM.GetString("privacy_title");

            GList contentList = root.GetChild("list").asList;
            contentList.itemRenderer = RenderListItem;
            // The list only ever holds one item, which RenderListItem fills with the whole text.
            contentList.numItems = 1;

            GButton btn = root.GetChild("btn").asButton;
            btn.onClick.Add(onClick);
            btn.title = ScriptConst.I18nM.GetString("agree");
        }

        public void OnDestroy()
        {

        }

        private void onClickClose()
        {
            string name = GRoot.inst.touchTarget.name;
            if (name.Equals("close") || name.Contains(GetType().Name))
            {
                ScriptConst.UIM.Close(view);
            }
        }

        private void onClick()
        {
            ScriptConst.UIM.Close(view);
        }

        /// <summary>
        /// Loads the resource named privacy_text followed by type, giving privacy_text2 when opened
        /// from the menu. If the text is missing or empty, the label keeps its designed content and
        /// an error is logged.
        /// </summary>
        private void RenderListItem(int index, GObject obj)
        {
            GLabel privacyTxt = obj.asLabel;

            string key = "privacy_text" + type.ToString();
            string text = GameConst.Res.LoadText(key);
            if (!string.IsNullOrEmpty(text))
            {
                privacyTxt.title = text;
            }
            else
            {
                Log.Error($"Cannot find  data: privacy_{type}");
            }
        }
    }
}
