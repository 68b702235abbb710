/*
 * Shows the cash-out dialog: a localized picture and tips, and a balance that counts up from a
 * random start to the server's money value in 20 ObjectBus ticks. The got-it button refreshes
 * money info and then either reports how much is still missing against MaxMoney or opens the
 * binding page. A background or close tap closes the dialog and then plays an interstitial ad.
 */
using Mirage.Unity.Core;
using Nuts.PPA.Com.AppLovin;
using FairyGUI;
using UnityEngine;
using ELNEVAN.MagicalBallSort.Com;
using ELNEVAN.MagicalBallSort.Utils;
using Mirage.Sys;
using System.Globalization;

namespace ELNEVAN.MagicalBallSort.UI
{
    public class PayPage : IDialog, IOnFrame
    {
        GComponent view;
        GTextField moneyTxt;
        /// <summary>
        /// Number of OnFrame ticks the count-up takes.
        /// </summary>
        int times = 20;
        float max;
        float current;
        float step;

        public void OnCreate(GComponent root)
        {
            view = root;
            root.onClick.Add(onClickClose);
            root.GetChild("bg").asLabel.title = ScriptConst.I18nM.GetString("pay_cash");

            var pic = root.GetChild("loader_money").asLoader;
            moneyTxt = root.GetChild("txt_money").asTextField;

            var text = root.GetChild("txt_lang").asTextField;

            if (ScriptConst.Lang.Equals("kr") || ScriptConst.Lang.Equals("jp"))
            {
                pic.url = "ui://" + ScriptConst.UIPackageName + "/money_" + ScriptConst.Lang;
            }
            else
            {
                pic.url = "ui://" + ScriptConst.UIPackageName + "/money_en";
            }
            text.text = ScriptConst.I18nM.GetString("cash_unit");

            root.GetChild("txt_tip1").asTextField.text = ScriptConst.I18nM.GetString("pay_cash_tip1");
            root.GetChild("txt_tip2").asTextField.text = ScriptConst.I18nM.GetString("pay_cash_tip2", (int)ScriptConst.MaxMoney);

            GButton btn = root.GetChild("btn").asButton;
            btn.onClick.Add(onClick);
            btn.title = ScriptConst.I18nM.GetString("got_it");

            // max stays 0 without a server money string; parsing with the invariant culture
            // accepts a dot decimal whatever the device locale.
            if (!string.IsNullOrEmpty(GameServerUtils.ServerData.money))
            {
                max = float.Parse(GameServerUtils.ServerData.money, CultureInfo.InvariantCulture);
            }

            // The start falls below max minus one; with max 0 the range is 0 to -1, so the clamp
            // keeps it at 0.
            current = UnityEngine.Random.Range(0, max - 1);
            if (current < 0)
            {
                current = 0;
            }
            moneyTxt.text = current.ToString();
            step = 0;
            ObjectBus.Add(this);
        }

        public void OnDestroy()
        {
            ObjectBus.Remove(this);
        }

        private void onClickClose()
        {
            string name = GRoot.inst.touchTarget.name;
            if (name.Equals("close") || name.Contains(GetType().Name))
            {
                ScriptConst.UIM.Close(view);

                var ad = ScriptConst.ADEntity.GetOrNewCom<InterADCom>();
                ad.Play((r) =>
                {
                    Log.Debug($"【PayPage】Play inter AD : {r}");
                    if (r == false)
                    {
                        PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("ad_fail"));
                        var log = ScriptConst.ADEntity.GetCom<ADLogCom>();
                        log.SendLog_Play_Fail(this, 2);
                    }
                });
            }
        }

        private void onClick()
        {
            GameServerUtils.GetMoneyInfo(() => { PubUtils.OpenMsgPage("got_it_tip2", null); }, () =>
            {
                if (string.IsNullOrEmpty(GameServerUtils.ServerData.money))
                {
                    return;
                }
                // For example, with MaxMoney 100 and money "37.2", the missing 62.8 rounds up to
                // 63 for the tip; at or above MaxMoney, BindPage opens instead.
                if (float.Parse(GameServerUtils.ServerData.money, CultureInfo.InvariantCulture) < ScriptConst.MaxMoney)
                {
                    PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("pay_cash_tip3", Mathf.CeilToInt(ScriptConst.MaxMoney - float.Parse(GameServerUtils.ServerData.money, CultureInfo.InvariantCulture))));
                }
                else
                {
                    ScriptConst.UIM.Open(new BindPage(), true);
                }
            });
        }

        /// <summary>
        /// Each tick advances one twentieth of the gap from current to max; current never changes,
        /// so step 20 lands on max exactly. For example, current 4 and max 10 give about 4.3 on
        /// tick 1 and 7 on tick 10. The last tick snaps the text to max and removes the page from
        /// ObjectBus.
        /// </summary>
        public float OnFrame()
        {
            step += 1;
            float unit = (max - current) / times;
            moneyTxt.text = string.Format("{0:F}", current + unit * step);
            if (step >= times)
            {
                moneyTxt.text = max.ToString();
                ObjectBus.Remove(this);
            }

            return 0.02f;
        }
    }
}
