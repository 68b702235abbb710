/*
 * Runs the in-game heads-up display (HUD): it binds the level number, gold, energy bar with its
 * recovery countdown, guide text, and the menu, reset, path, undo and money buttons to game and
 * user state. OnCreate looks up the children and hooks the click handlers. It then fills initial
 * values by calling changeUserSource and resetGame with null, and subscribes to user and game
 * messages, which OnDestroy must unsubscribe one for one. Reset and extra-track actions are gated
 * behind ads. A guide arrow component is shared by the level-start, guide and user-source
 * handlers.
 */
using System;
using Nuts.ELNEVAN.Game;
using ELNEVAN.MagicalBallSort.Com;
using ELNEVAN.MagicalBallSort.Com.Guide;
using ELNEVAN.MagicalBallSort.Utils;
using DG.Tweening;
using FairyGUI;
using Mirage;
using Mirage.Msg;
using Mirage.Sys;
using Mirage.Unity.Core;
using Nuts.PPA.Com.AppLovin;
using UnityEngine;

namespace ELNEVAN.MagicalBallSort.UI
{
    public class MainPage : IDialog, IOnFrame
    {
        /// <summary>
        /// Message that triggers flyEffect; it is listened for on the user entity, so senders must
        /// dispatch it there.
        /// </summary>
        public const string MSG_MoneyFlyEffect = "MoneyFlyEffect@MainPage";
        GComponent view;
        GTextField lvTxt;
        GLabel coinLabel;
        GProgressBar energyBar;
        GTextField timeTxt;

        GButton menuBtn;

        GButton resetBtn;
        GLoader resetVideo;

        GButton moneyBtn;

        GButton pathBtn;
        GLoader pathVideo;

        GButton undoBtn;
        GLoader undoCoin;
        GTextField guideTxt;

        /// <summary>
        /// Guide arrow created on demand above the money or path button; resetGame and a successful
        /// path purchase dispose it.
        /// </summary>
        GComponent guideCom;

        public void OnCreate(GComponent root)
        {
            view = root;

            lvTxt = root.GetChild("txt_lv").asTextField;
            coinLabel = root.GetChild("label_coin").asLabel;
            energyBar = root.GetChild("label_energy").asProgress;
            timeTxt = energyBar.GetChild("txt_time").asTextField;
            timeTxt.text = PubUtils.FormatTime(ScriptConst.User.RemainRecoverTime);
            guideTxt = root.GetChild("txt_guide").asTextField;

            menuBtn = root.GetChild("btn_menu").asButton;
            menuBtn.onClick.Add(onClickMenu);

            resetBtn = root.GetChild("btn_reset").asButton;
            resetBtn.onClick.Add(onClickReset);
            resetVideo = root.GetChild("reset_video").asLoader;
            resetVideo.onClick.Add(onClickReset);

            pathBtn = root.GetChild("btn_path").asButton;
            pathBtn.onClick.Add(onClickPath);
            pathVideo = root.GetChild("path_video").asLoader;
            pathVideo.onClick.Add(onClickPath);

            undoBtn = root.GetChild("btn_undo").asButton;
            undoBtn.onClick.Add(onClickUndo);
            undoCoin = root.GetChild("undo_coin").asLoader;
            undoCoin.onClick.Add(onClickUndo);
            moneyBtn = root.GetChild("btn_money").asButton;
            moneyBtn.onClick.Add(onClickMoney);

            // Lays out the buttons for the current user source before values are filled; the
            // handler ignores its argument, so null is fine.
            changeUserSource(null);

            coinLabel.title = ScriptConst.User.UserData.Gold.ToString();
            energyBar.max = ScriptConst.InitData.EnergyLimit;
            // The bar shows stored energy plus one; changeProps applies the same offset, so both
            // places must change together.
            energyBar.value = ScriptConst.User.UserData.Energy + 1;

            // With null, resetGame only refreshes the level text and un-grays the path button,
            // leaving guide visibility alone.
            resetGame(null);

            // Each listener has a matching RemoveListener in OnDestroy with the same method;
            // adding one without the other leaves the handler attached after the page is gone.
            ScriptConst.User.Entity.AddListener(UserCom.MSG_UserPropChange, changeProps);
            ScriptConst.Game.Entity.AddListener(GameMainCom.MSG_OnLevelStart, resetGame);
            ScriptConst.Game.Entity.AddListener(GuideCom.MSG_OnGuideExecute, changeGuideText);
            ScriptConst.User.Entity.AddListener(UserCom.MSG_UserSourceChange, changeUserSource);
            ScriptConst.User.Entity.AddListener(MSG_MoneyFlyEffect, flyEffect);

            ObjectBus.Add(this);

            GTextField debug = root.GetChild("txt_debug").asTextField;
            GLoader ico = root.GetChild("ico_debug").asLoader;
            // Non-release builds show the version string and make the debug icon open the ad SDK
            // debugger; release builds hide both.
            if (GameConst.Ver.IsRelease == false)
            {
                debug.visible = true;
                ico.visible = true;
                debug.text = $"{GameConst.Ver.Name} {GameConst.Ver.Version}({GameConst.Ver.BuildVersion})";
                ico.onClick.Add(() =>
                {
                    var ad = ScriptConst.ADEntity.GetOrNewCom<MaxSDKCom>();
                    ad.ShowDebugger();
                });
            }
            else
            {
                debug.visible = false;
                ico.visible = false;
            }
        }

        public void OnDestroy()
        {
            ObjectBus.Remove(this);
            ScriptConst.User.Entity.RemoveListener(UserCom.MSG_UserPropChange, changeProps);
            ScriptConst.Game.Entity.RemoveListener(GameMainCom.MSG_OnLevelStart, resetGame);
            ScriptConst.Game.Entity.RemoveListener(GuideCom.MSG_OnGuideExecute, changeGuideText);
            ScriptConst.User.Entity.RemoveListener(UserCom.MSG_UserSourceChange, changeUserSource);
            ScriptConst.User.Entity.RemoveListener(MSG_MoneyFlyEffect, flyEffect);
        }

        /// <summary>
        /// With source "AD" the money button appears and the others shift to x 140, 340, 740 and
        /// 940, leaving a gap for it. Otherwise it is hidden and they sit evenly at 210, 430, 650
        /// and 870. The money icon is localized for jp and kr and falls back to en.
        /// </summary>
        private void changeUserSource(MsgData msg)
        {
            if ("AD".Equals(ScriptConst.UserSource))
            {

                moneyBtn.visible = true;

                menuBtn.x = 140;
                resetBtn.x = 340;
                pathBtn.x = 740;
                undoBtn.x = 940;

                if (ScriptConst.Lang.Equals("jp") || ScriptConst.Lang.Equals("kr"))
                {
                    moneyBtn.icon = "ui://" + ScriptConst.UIPackageName + "/com_" + ScriptConst.Lang;
                }
                else
                {
                    moneyBtn.icon = "ui://" + ScriptConst.UIPackageName + "/com_en";
                }

                // On level 2 with a level loaded, an arrow is placed 180 above the money button;
                // any earlier arrow is disposed first so repeated source changes do not stack
                // them.
                if (ScriptConst.Game.levelCom != null && ScriptConst.Game.currentLevel == 2)
                {
                    if (guideCom != null) { guideCom.Dispose(); }
                    guideCom = ScriptConst.UIM.CreateObject("com_guide").asCom;
                    guideCom.rotation = -180;
                    guideCom.SetXY(moneyBtn.x, moneyBtn.y - 180);
                    view.AddChild(guideCom);
                }
            }
            else
            {
                moneyBtn.visible = false;

                menuBtn.x = 210;
                resetBtn.x = 430;
                pathBtn.x = 650;
                undoBtn.x = 870;
            }

            GameServerUtils.SendLog("ui.show_money", $"btn_visible={moneyBtn.visible}");
        }

        /// <summary>
        /// Only Energy and Gold update the HUD; other names are just logged. For example Gold with
        /// value 250 sets the label to 250, and Energy 4 sets the bar to 5.
        /// </summary>
        private void changeProps(MsgData msg)
        {
            if (msg == null) { return; }
            string name = msg.GetString("name");
            int value = msg.GetInt("value");
            int change = msg.GetInt("change");

            Log.Debug($"change prop: {name}, value: {value}, change: {change}");
            if (name.Equals("Energy")) { energyBar.value = value + 1; }
            else if (name.Equals("Gold")) { coinLabel.title = value.ToString(); }
        }

        /// <summary>
        /// Runs on each level start with the level number in the message. Guide text shows only on
        /// levels 1, 2 and 5, and any leftover arrow is disposed. The path button is un-grayed
        /// here; onClickPath re-grays it at the limit.
        /// </summary>
        private void resetGame(MsgData msg)
        {
            if (msg != null)
            {
                int lv = msg.GetInt("level");
                guideTxt.visible = lv == 1 || lv == 2 || lv == 5;

                if (guideCom != null) { guideCom.Dispose(); }
            }
            lvTxt.text = ScriptConst.Game.currentLevel.ToString();
            pathBtn.grayed = false;
            pathVideo.grayed = false;
        }

        /// <summary>
        /// Shows the localized text for the guide key. Level 5 gets an arrow 160 above the path
        /// button, and level 2 one above the money button, but only for AD-source users, since that
        /// button is hidden otherwise.
        /// </summary>
        private void changeGuideText(MsgData obj)
        {
            string key = obj.GetString("guide");
            guideTxt.text = ScriptConst.I18nM.GetString(key);

            int lv = obj.GetInt("level");
            if (lv == 5)
            {
                guideCom = ScriptConst.UIM.CreateObject("com_guide").asCom;
                guideCom.rotation = -180;
                guideCom.SetXY(pathBtn.x, pathBtn.y - 160);
                view.AddChild(guideCom);
            }
            else if (lv == 2 && "AD".Equals(ScriptConst.UserSource))
            {
                guideCom = ScriptConst.UIM.CreateObject("com_guide").asCom;
                guideCom.rotation = -180;
                guideCom.SetXY(moneyBtn.x, moneyBtn.y - 180);
                view.AddChild(guideCom);
            }
        }

        private void onClickMenu() { ScriptConst.UIM.Open(new MenuPage(), true); }

        /// <summary>
        /// Reloads the current level only when the interstitial reports success; a failure is
        /// logged with code 2.
        /// </summary>
        private void onClickReset()
        {
            var ad = ScriptConst.ADEntity.GetOrNewCom<InterADCom>();
            ad.Play((r) =>
            {
                Log.Debug($"【MainPage-Reset】Play inter AD : {r}");
                if (r)
                {
                    ScriptConst.Game.OpenLevel(ScriptConst.Game.currentLevel, true);
                    PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("reset_lv_success"));
                }
                else
                {
                    PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("ad_fail"));
                    var log = ScriptConst.ADEntity.GetCom<ADLogCom>();
                    log.SendLog_Play_Fail(this, 2);
                }
            });
        }

        /// <summary>
        /// While RoadCount is below TrackLimit, a successful rewarded ad adds one road. For
        /// example, with limit 2 and one road, the new road reaches the limit and grays both the
        /// button and the video icon. At the limit no ad plays and a message shows instead.
        /// Failures log code 1.
        /// </summary>
        private void onClickPath()
        {
            if (ScriptConst.Game.levelCom != null)
            {
                if (ScriptConst.Game.levelCom.RoadCount < ScriptConst.InitData.TrackLimit)
                {
                    var ad = ScriptConst.ADEntity.GetOrNewCom<RewardADCom>();
                    ad.Play((r) =>
                    {
                        Log.Debug($"【MainPage-Path】Play reward AD : {r}");
                        if (r)
                        {
                            ScriptConst.Game.levelCom.AddRoad();
                            if (ScriptConst.Game.levelCom.RoadCount >= ScriptConst.InitData.TrackLimit)
                            {
                                pathBtn.grayed = true;
                                pathVideo.grayed = true;
                            }

                            if (guideCom != null) { guideCom.Dispose(); }
                        }
                        else
                        {
                            PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("ad_fail"));
                            var log = ScriptConst.ADEntity.GetCom<ADLogCom>();
                            log.SendLog_Play_Fail(this, 1);
                        }
                    });
                }
                else
                {
                    PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("limit_track"));
                }
            }
        }

        private void onClickUndo()
        {
            ScriptConst.Game.levelOperation.Undo();
        }

        /// <summary>
        /// GetMoneyInfo takes two callbacks: the first opens the got_it_tip2 message, the second
        /// opens PayPage.
        /// </summary>
        private void onClickMoney()
        {
            GameServerUtils.GetMoneyInfo(() => { PubUtils.OpenMsgPage("got_it_tip2", null); }, () =>
            {
                ScriptConst.UIM.Open(new PayPage(), true);
            });
        }

        /// <summary>
        /// Keeps the recovery countdown text current; 1f is returned to ObjectBus on every call.
        /// </summary>
        public float OnFrame()
        {
            timeTxt.text = PubUtils.FormatTime(ScriptConst.User.RemainRecoverTime);
            return 1f;
        }

        /// <summary>
        /// Flies six localized currency icons from 100 above screen center to the money button
        /// along random curves. Move time is 0.5 + (6 - i) / 10, so icon 0 takes 1.1 s and icon 5
        /// takes 0.6 s, and later icons land first. Each arrival disposes its icon and replays
        /// tt_money, so the transition plays six times.
        /// </summary>
        private void flyEffect(MsgData msg)
        {
            string icon = "en";
            if (ScriptConst.Lang.Equals("jp") || ScriptConst.Lang.Equals("kr"))
            {
                icon = ScriptConst.Lang;
            }

            Vector2 startPos = new Vector2(GRoot.inst.width / 2, GRoot.inst.height / 2 - 100);
            Vector2 endPos = moneyBtn.position;
            int count = 6;
            float time = 1f;
            for (int i = 0; i < count; i++)
            {
                GImage img = ScriptConst.UIM.AddObject("icon_" + icon, startPos).asImage;
                img.TweenScale(Vector2.one, time / 2).OnComplete(() => { img.TweenScale(Vector2.one * 0.7f, time / 2); });

                GPath path = createPath(startPos, endPos);
                img.TweenMove(endPos, time / 2 + (count - i) / 10f).SetPath(path).SetEase(EaseType.Linear).OnComplete(() =>
                {
                    img.Dispose();
                    view.GetTransition("tt_money").Play();
                });
            }
        }

        /// <summary>
        /// Builds a four-point curve: the start, one of three random points above it, a point near
        /// the midpoint jittered up to 100 sideways, and the end. The integer Range overload
        /// excludes its maximum, so Range(0, 3) picks index 0 to 2.
        /// </summary>
        private GPath createPath(Vector2 startPos, Vector2 endPos)
        {
            var path = new GPath();

            var middlePos = (startPos + endPos) / 2;
            path.Clear();
            var p0 = new GPathPoint(startPos);
            var pList = new GPathPoint[] {
                new GPathPoint(startPos + new Vector2(UnityEngine.Random.Range(0, 200), UnityEngine.Random.Range(-200, 0))),
                new GPathPoint(startPos + new Vector2(UnityEngine.Random.Range(-200, 200), UnityEngine.Random.Range(-300, 0))),
                new GPathPoint(startPos + new Vector2(UnityEngine.Random.Range(-100, 100), UnityEngine.Random.Range(-100, 0)))
            };
            var p3 = new GPathPoint(middlePos + new Vector2(UnityEngine.Random.Range(-100, 100), 0));
            var p4 = new GPathPoint(endPos);
            path.Create(p0, pList[UnityEngine.Random.Range(0, 3)], p3, p4);
            return path;
        }
    }
}
