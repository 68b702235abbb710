/*
 * Dialog that lists the four supported languages and switches to the one tapped. Each list button
 * is named with its language code and starts selected if it matches ScriptConst.Lang. Choosing one
 * closes all UI, clears the level, stores the code under the game's props key and reloads
 * LoadingScene, where a new I18nManager is built for it; startup reads the same key, so the choice
 * persists.
 */
using FairyGUI;
using ELNEVAN.MagicalBallSort.Utils;
using Mirage.Unity.I18n;
using Nuts.ELNEVAN.Game;
using UnityEngine.SceneManagement;

namespace ELNEVAN.MagicalBallSort.UI
{

    public class LangPage : IDialog
    {
        private GComponent? view;


        private GList? list;

        /// <summary>
        /// This order is the list order; each code also forms the i18n key for its label, so "kr"
        /// looks up "lang_kr".
        /// </summary>
        private string[] langs = new string[] { "jp", "kr", "en", "cn" };

        public LangPage()
        {

        }


        public void OnCreate(GComponent root)
        {

            //UI预处理
            this.view = root;

            //关闭事件
            root.onClick.Add(onClickClose);

            var bgN = root.GetChild("bg").asLabel;
            bgN.title = ScriptConst.I18nM.GetString("lang");

            this.list = root.GetChild("list").asList;
            list.itemRenderer = RenderListItem;
            list.onClickItem.Add(this.onClickItem);
            this.list.numItems = langs.Length;
        }


        public void OnDestroy()
        {

        }


        private void onClickClose()
        {
            var ele = GRoot.inst.touchTarget;
            var name = ele.name;

            //name由开发者自行设计，如果是“close”或包含组件名称，就关闭UI
            //为防止点击页面空白处而关闭UI，两个条件必须满足其中一个
            if ("close".Equals(name) || name.Contains(this.GetType().Name))
            {
                ScriptConst.UIM.Close(this.view);
            }
        }

        private void RenderListItem(int index, GObject obj)
        {
            var btn = obj.asButton;
            btn.name = langs[index];
            btn.title = ScriptConst.I18nM.GetString("lang_" + langs[index]);

            // Only the matching button is set selected; the others keep whatever state the list
            // gives them.
            if (btn.name.Equals(ScriptConst.Lang))
            {
                btn.selected = true;
            }
        }

        private void onClickItem(EventContext context)
        {
            //切换语言，重新加载LoadingScene
            var obj = context.data as GButton;
            if (obj != null)
            {
                ScriptConst.UIM.CloseAll();

                // The level's items are cleared before the scene reload, while Game still refers
                // to the current game component.
                ScriptConst.Game.ClearLevelAllItem();

                ScriptConst.Lang = obj.name;
                Mirage.Sys.Log.Debug("Choose Lang is " + ScriptConst.Lang);

                //切换游戏内语言
                var key = GameConst.Ver.GameID + ".props";
                // Written to the same key OnStartupGame reads, so the chosen language is used
                // again on the next launch.
                Mirage.Unity.Utils.ClientUtils.SetString(key, "lang", ScriptConst.Lang);
                //切换场景，辅助UI中的图片更换
                SceneManager.LoadScene("LoadingScene");
            }
        }

    }


}
