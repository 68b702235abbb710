/*
 * Dialog that offers coins for watching a reward ad and shows the amount passed to the
 * constructor. After a successful ad it adds those coins to the user, calls Undo on the level
 * operation and closes itself. A failed ad shows a localised message, logs the failure through
 * ADLogCom and leaves the dialog open.
 */
using FairyGUI;
using Mirage.Unity.Entity;
using Nuts.PPA.Com;
using Nuts.PPA.Com.AppLovin;
using System;
using ELNEVAN.MagicalBallSort.Com;
using ELNEVAN.MagicalBallSort.Utils;

namespace ELNEVAN.MagicalBallSort.UI
{

    public class CoinBuyPage : IDialog
    {
        private GComponent? view;


        /// <summary>
        /// Amount granted on success and shown with a plus sign, so a value of 20 displays as
        /// "+20".
        /// </summary>
        private int coin;
        public CoinBuyPage(int coin)
        {
            this.coin = coin;
        }


        public void OnCreate(GComponent root)
        {

            //UI预处理
            this.view = root;

            //关闭事件
            root.onClick.Add(onClickClose);


            var bgN = root.GetChild("bg").asLabel;
            bgN.title = ScriptConst.I18nM.GetString("free_coin");

            var txt = root.GetChild("txt").asTextField;
            txt.text = "+" + this.coin;

            var btn = root.GetChild("btn").asButton;
            btn.title = ScriptConst.I18nM.GetString("receive");
            btn.onClick.Add(onClick);
        }


        public void OnDestroy()
        {

        }



        private void onClickClose()
        {
            var ele = GRoot.inst.touchTarget;
            var name = ele.name;

            //name由开发者自行设计，如果是“close”就关闭UI
            if ("close".Equals(name))
            {
                ScriptConst.UIM.Close(this.view);
            }
        }


        private void onClick()
        {
            var re = (RewardADCom)ScriptConst.ADEntity.GetOrNewCom(typeof(RewardADCom));
            re.Play((res) =>
            {
                Mirage.Sys.Log.Debug("【CoinBuyPage】Play reward AD : " + res);
                // The result is tested with "is true", so any result other than the boolean true
                // takes the failure path below.
                if (res is true)
                {
                    ScriptConst.User.ChangeGold(this.coin);
                    ScriptConst.Game.levelOperation.Undo();
                    ScriptConst.UIM.Close(this.view);
                    return;
                }

                PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("ad_fail"));
                ((ADLogCom)ScriptConst.ADEntity.GetCom(typeof(ADLogCom))).SendLog_Play_Fail(this, 1);

            });
        }

    }


}
