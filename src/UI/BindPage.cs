/*
 * Dialog for entering payout account details. It localises its labels, three inputs and confirm
 * button, and closes on a tap of an element named "close" or one whose name contains "BindPage".
 * On confirm it asks the server for money info. One callback only shows a notice; the other sends
 * the three input texts through FillAccountInfo and, once the user dismisses the result message,
 * closes both this dialog and PayPage.
 */
using FairyGUI;
using ELNEVAN.MagicalBallSort.Utils;
using System;

namespace ELNEVAN.MagicalBallSort.UI
{


    public class BindPage :  IDialog
    {
        private GComponent? view;

        /// <summary>
        /// The three inputs share the same prompt and are sent together, in order, to
        /// FillAccountInfo.
        /// </summary>
        private GTextInput? input0, input1, input2;


        public void OnCreate(GComponent root)
        {

            //UI预处理
            this.view = root;

            //关闭事件
            root.onClick.Add(onClickClose);

            var bgN = root.GetChild("bg").asLabel;
            bgN.title = ScriptConst.I18nM.GetString("bind_pay");



            var txt0 = root.GetChild("txt0").asTextField;
            txt0.text = ScriptConst.I18nM.GetString("bind_tip0");

            var txt1 = root.GetChild("txt1").asTextField;
            txt1.text = ScriptConst.I18nM.GetString("bind_tip1");

            var txt2 = root.GetChild("txt2").asTextField;
            txt2.text = ScriptConst.I18nM.GetString("bind_tip2");


            input0 = root.GetChild("input0").asTextInput;
            input0.promptText = ScriptConst.I18nM.GetString("bind_tip3");

            input1 = root.GetChild("input1").asTextInput;
            input1.promptText = ScriptConst.I18nM.GetString("bind_tip3");

            input2 = root.GetChild("input2").asTextInput;
            input2.promptText = ScriptConst.I18nM.GetString("bind_tip3");

            var tip = root.GetChild("txt_tips").asTextField;
            tip.text = ScriptConst.I18nM.GetString("bind_tip4");


            var btn = root.GetChild("btn").asButton;
            btn.onClick.Add(onClick);
            btn.title = ScriptConst.I18nM.GetString("okey");
        }


        public void OnDestroy()
        {

        }

        private void onClickClose()
        {
            // Reads the element that was actually touched, since this handler sits on the root and
            // fires for clicks anywhere in the dialog.
            var ele = GRoot.inst.touchTarget;
            var name = ele.name;

            //name由开发者自行设计，如果是“close”或包含组件名称，就关闭UI
            //为防止点击页面空白处而关闭UI，两个条件必须满足其中一个
            if ("close".Equals(name) || name.Contains(this.GetType().Name))
            {
                ScriptConst.UIM.Close(this.view);
            }
        }


        private void onClick()
        {
            //获取金额信息，判断是否绑定过相关支付账号
            GameServerUtils.GetMoneyInfo(() =>
            {
                PubUtils.OpenMsgPage("got_it_tip2");
            }, () =>
            {
                // The input texts are read when the server answers, not at the moment the button
                // was pressed.
                GameServerUtils.FillAccountInfo(input0.text, input1.text, input2.text, () =>
                {
                    PubUtils.OpenMsgPage("got_it_tip1", () =>
                    {
                        // Closing waits for the message page's callback; this dialog is closed by
                        // its view and PayPage by its type.
                        ScriptConst.UIM.Close(this.view);
                        ScriptConst.UIM.Close(typeof(PayPage));
                    });
                });
            });
        }

    }


}
