/*
 * Level selection dialog showing a virtual list with one item per level up to TotalLvs, scrolled
 * to the user's current level. Items before the current level show as selected and tappable, the
 * current one is tappable, and later ones are locked and untouchable. Tapping an item opens that
 * level without a reset and closes the dialog; otherwise only the header's close button closes it.
 */
using FairyGUI;
using ELNEVAN.MagicalBallSort.Utils;
using Mirage.Unity.Entity;
using ELNEVAN.MagicalBallSort.Com;
using Mirage.Unity.I18n;

namespace ELNEVAN.MagicalBallSort.UI
{

    public class LevelsPage : IDialog
    {
        private GComponent? view;


        private GList? list;

        public void OnCreate(GComponent root)
        {

            //UI预处理
            this.view = root;

            var bg = root.GetChild("bg").asLabel;
            bg.title = ScriptConst.I18nM.GetString("choose_lv");
            var close = bg.GetChild("close");

            //关闭事件
            close.onClick.Add(onClickClose);

            this.list = root.GetChild("list").asList;
            // Virtual mode reuses a few item objects, so RenderListItem sets every state
            // (selected, touchable, lock) on each call rather than only the ones that differ.
            list.SetVirtual();
            list.itemRenderer = RenderListItem;
            list.onClickItem.Add(this.onClickItem);
            this.list.numItems = ScriptConst.TotalLvs;
            // Item i shows level i+1, so Level 3 scrolls to the button labelled 3.
            this.list.ScrollToView(index:ScriptConst.User.UserData.Level - 1, ani:true);
        }


        public void OnDestroy()
        {

        }


        private void onClickClose()
        {
            ScriptConst.UIM.Close(this.view);
        }


        private void RenderListItem(int index, GObject obj)
        {
            // List indexes start at 0 and levels at 1, so index 0 renders level 1.
            var id = index + 1;
            var name = id.ToString();

            var btn = obj.asButton;
            btn.name = name;
            btn.title = name;

            var lockObj = btn.GetChild("n3");

            //已通过的关卡
            if (id < ScriptConst.User.UserData.Level)
            {
                btn.selected = true;
                btn.touchable = true;
                lockObj.visible = false;
            }
            else if (id == ScriptConst.User.UserData.Level)
            {
                btn.selected = false;
                btn.touchable = true;
                lockObj.visible = false;
            }
            else
            {

                btn.selected = false;
                btn.touchable = false;
                lockObj.visible = true;
            }
        }


        private void onClickItem(EventContext context)
        {
            var obj = context.data as GButton;
            if(obj != null){
                // The button name is the level number set in RenderListItem, so it parses back to
                // the level id.
                ScriptConst.Game.OpenLevel(int.Parse(obj.name), isReset:false);
                ScriptConst.UIM.Close(this.view);
            }
        }
    }


}
