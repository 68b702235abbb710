using ELNEVAN.MagicalBallSort.Com;
using FairyGUI;
using Mirage.Msg;

namespace ELNEVAN.MagicalBallSort.UI
{
    /// <summary>
    /// The win page. The money the server report returns comes with OnPassLevel; it is shown and flown to the money
    /// button. The button opens the next level.
    /// </summary>
    public class ResultPage : IDialog
    {
        GComponent view;
        GTextField moneyTxt;

        public void OnCreate(GComponent root)
        {
            view = root;
            root.GetChild("bg").asLabel.title = ScriptConst.I18nM.GetString("level_pass");
            moneyTxt = root.GetChild("txt_money").asTextField;

            GButton btn = root.GetChild("btn").asButton;
            btn.title = ScriptConst.I18nM.GetString("next_level");
            btn.onClick.Add(onClick);

            ScriptConst.Game.Entity.AddListener(LevelOperationCom.OnPassLevel, onPassLevel);
        }

        public void OnDestroy()
        {
            ScriptConst.Game.Entity.RemoveListener(LevelOperationCom.OnPassLevel, onPassLevel);
        }

        private void onPassLevel(MsgData msg)
        {
            moneyTxt.text = "+" + msg.GetString("money");
            ScriptConst.User.Entity.SendMsg(new MsgData(MainPage.MSG_MoneyFlyEffect));
        }

        private void onClick()
        {
            ScriptConst.UIM.Close(view);
            ScriptConst.Game.OpenNextLevel();
        }
    }
}
