/*
 * Dialog that grants energy for a reward ad, limited by the user's remaining reward count. It
 * hides the header's close child, shows the remaining count, and after a successful ad changes
 * energy by InitData.WatchAdvEnergyReward, calls ChangeFreePower and closes. While the user's
 * energy is at or below -1 and LastEnergy is -1, no tap closes it.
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

    /// <summary>
    /// 免费体力
    /// </summary>
    public class EnergyBuyPage : IDialog
    {
        private GComponent? view;

        private GTextField? leftTxt;



        public void OnCreate(GComponent root)
        {

            //UI预处理
            this.view = root;

            //关闭事件
            root.onClick.Add(onClickClose);


            var bgN = root.GetChild("bg").asLabel;
            bgN.title = ScriptConst.I18nM.GetString("free_energy");
            var close = bgN.GetChild("close");
            // Hidden, so this header child cannot be tapped to close the dialog.
            close.visible = false;

            var txtEnergy = root.GetChild("txt_energy").asTextField;
            txtEnergy.text = "+2";

            var btn = root.GetChild("btn").asButton;
            btn.title = ScriptConst.I18nM.GetString("receive");
            btn.onClick.Add(onClick);

            leftTxt = root.GetChild("txt").asTextField;
            // The remaining count is formatted into the localised text once, when the dialog is
            // created, and is not refreshed afterwards.
            leftTxt.text = ScriptConst.I18nM.GetString("free_energy_left_count", ScriptConst.User.RemainRewardEnergyCount);
        }


        public void OnDestroy()
        {

        }

        private void onClickClose()
        {

            //体力不足首次免费弹出 不可关闭
            if (ScriptConst.User.UserData.Energy <= -1 && ScriptConst.User.LastEnergy == -1)
            {
                return;
            }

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
            // The limit is checked before any ad is requested; at zero or below, only a message is
            // shown.
            if (ScriptConst.User.RemainRewardEnergyCount <= 0)
            {
                PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("ad_limit"));
                return;
            }

            var re = (RewardADCom)ScriptConst.ADEntity.GetOrNewCom(typeof(RewardADCom));
            re.Play((res) =>
            {
                Mirage.Sys.Log.Debug("【EnergyBuyPage】Play reward AD : " + res);
                if (res is true)
                {
                    // OnLevelFinish is handed to ChangeEnergy as a callback, so it runs whenever
                    // ChangeEnergy invokes it, not at this point.
                    ScriptConst.User.ChangeEnergy(ScriptConst.InitData.WatchAdvEnergyReward
                        , false, () =>
                        {
                            ScriptConst.Game.levelOperation.OnLevelFinish();
                        });

                    ScriptConst.User.ChangeFreePower();

                    ScriptConst.UIM.Close(this.view);
                    return;
                }
                PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("ad_fail"));
                ((ADLogCom)ScriptConst.ADEntity.GetCom(typeof(ADLogCom))).SendLog_Play_Fail(this, 1);
            });
        }

    }


}
