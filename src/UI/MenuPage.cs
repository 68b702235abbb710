/*
 * Shows the settings menu: a three-row list for level select, sound and language, plus a privacy
 * link and a read-only uuid field. Rows are identified by the name the renderer gives them, which
 * onClickItem compares against the same menus array. Closing through the background or the close
 * button closes the dialog first and then plays an interstitial ad.
 */
using Mirage.Sys;
using Nuts.PPA.Com.AppLovin;
using FairyGUI;
using ELNEVAN.MagicalBallSort.Com;
using ELNEVAN.MagicalBallSort.Utils;

namespace ELNEVAN.MagicalBallSort.UI
{
    public class MenuPage : IDialog
    {
        GComponent view;
        /// <summary>
        /// Order matters: RenderListItem treats index 1 as the sound row.
        /// </summary>
        private string[] menus = new string[] { "level", "sound", "lang" };
        /// <summary>
        /// Mirrors the negation of AudioM.Mute; it is set in OnCreate and flipped on each click of
        /// the sound row.
        /// </summary>
        private bool soundSelected = true;

        public void OnCreate(GComponent root)
        {
            view = root;
            root.onClick.Add(onClickClose);
            root.GetChild("bg").asLabel.title = ScriptConst.I18nM.GetString("menu");

            GList menuList = root.GetChild("list").asList;
            menuList.itemRenderer = RenderListItem;
            menuList.onClickItem.Add(onClickItem);
            menuList.numItems = menus.Length;

            GLabel privacy = root.GetChild("privacy").asLabel;
            privacy.onClick.Add(onClickPrivacy);
            privacy.title = ScriptConst.I18nM.GetString("privacy_policy");

            GTextInput uuidTxt = root.GetChild("uuid").asTextInput;
            uuidTxt.editable = false;
            uuidTxt.text = GameServerUtils.ServerData.uuid;

            soundSelected = !ScriptConst.AudioM.Mute;
        }

        public void OnDestroy()
        {
        }

        /// <summary>
        /// The root receives every click inside the dialog, so it closes only when the touched
        /// object is named close or its name contains the class name; taps on rows fall through.
        /// </summary>
        private void onClickClose()
        {
            string name = GRoot.inst.touchTarget.name;
            if (name.Equals("close") || name.Contains(GetType().Name))
            {
                ScriptConst.UIM.Close(view);

                var ad = ScriptConst.ADEntity.GetOrNewCom<InterADCom>();
                ad.Play((r) =>
                {
                    Log.Debug($"【MenuPage】Play inter AD : {r}");
                    if (r == false)
                    {
                        PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("ad_fail"));
                        var log = ScriptConst.ADEntity.GetCom<ADLogCom>();
                        log.SendLog_Play_Fail(this, 2);
                    }
                });
            }
        }

        private void RenderListItem(int index, GObject obj)
        {
            GComponent item = obj.asCom;
            item.name = menus[index];

            GButton btn = item.GetChild("btn").asButton;
            GTextField txt = item.GetChild("txt").asTextField;
            GImage arrow = item.GetChild("arrow").asImage;

            // While muted, the sound row's icon gets a 0 suffix, giving icon_sound0; the other
            // rows use icon_level and icon_lang.
            btn.icon = "ui://" + ScriptConst.UIPackageName + "/icon_" + menus[index] + (index == 1 && ScriptConst.AudioM.Mute ? "0" : "");
            txt.text = ScriptConst.I18nM.GetString(menus[index]);
            arrow.visible = index != 1;
        }

        void onClickItem(EventContext context)
        {
            GButton item = context.data as GButton;
            if (item != null)
            {
                if (item.name.Equals(menus[0]))
                {
                    ScriptConst.UIM.Close(view);
                    ScriptConst.UIM.Open(new LevelsPage(), true);
                }
                else if (item.name.Equals(menus[1]))
                {
                    // FairyGUI sound and AudioM.Mute are switched together, and the icon is
                    // swapped in place without re-rendering the list.
                    soundSelected = !soundSelected;
                    GButton btn = item.GetChild("btn").asButton;
                    if (soundSelected == true)
                    {
                        btn.icon = "ui://" + ScriptConst.UIPackageName + "/icon_" + menus[1];
                        GRoot.inst.EnableSound();
                        ScriptConst.AudioM.Mute = false;
                    }
                    else
                    {
                        btn.icon = "ui://" + ScriptConst.UIPackageName + "/icon_" + menus[1] + "0";
                        GRoot.inst.DisableSound();
                        ScriptConst.AudioM.Mute = true;
                    }
                }
                else
                {
                    // Any row other than level and sound opens the language page on top without
                    // closing this menu.
                    ScriptConst.UIM.Open(new LangPage(), true);
                }
            }
        }

        private void onClickPrivacy() { ScriptConst.UIM.Open(new PrivacyPage(2), true); }
    }
}
