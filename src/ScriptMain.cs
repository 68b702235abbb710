/*
 * Entry-point callbacks that start the game in a fixed order. OnStartupGame sets up input, UI
 * scaling, the ad entity, audio and the language. OnInitGame loads assets and data, recreates the
 * user entity and loads LoadingScene. OnLoadingSceneStart creates the UI and i18n managers and
 * waits for the game server before handing the loading page to LoadingAction. OnGameSceneStart
 * recreates the game entity, opens the main page and hooks app activation. Each step writes
 * ScriptConst fields that the later steps and every page depend on.
 */
using FairyGUI;
using Mirage.Unity.Entity;
using Mirage.Unity.InputEvent;
using Mirage.Unity.Utils;
using Mirage.Unity.Core;
using Mirage.Unity.I18n;
using Mirage.Sys;
using Mirage.Data;
using Nuts.ELNEVAN.Game;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using ELNEVAN.MagicalBallSort.UI;
using ELNEVAN.MagicalBallSort.Utils;
using ELNEVAN.MagicalBallSort.Com;
using ELNEVAN.MagicalBallSort.Action;
using Nuts.PPA.Com;
using Nuts.PPA.Com.AppLovin;

namespace ELNEVAN.MagicalBallSort
{

    public static class ScriptMain
    {
        public static void OnSceneChanged(Scene srcScene, Scene destScene)
        {
            Log.Debug(mes: $"Change scene To {destScene.name}");
        }




        public static void OnStartupGame()
        {
            GameConst.IEM = new InputEventManager();

            // This object is kept across scene loads, so the AudioListener and the AudioManager
            // bound to it survive every LoadScene call.
            var go = new GameObject("[InitOnceGo]");
            GameObject.DontDestroyOnLoad(go);
            go.AddComponent(typeof(AudioListener));


            // Scales the UI against a 1080x1920 design while matching width, so the UI width stays
            // 1080 and only the height varies with the screen's aspect ratio.
            GRoot.inst.SetContentScaleFactor(1080, 1920, UIContentScaler.ScreenMatchMode.MatchWidth);
            ScriptConst.ADEntity = new GameEntity("AD");
            ScriptConst.ADEntity.GetOrNewCom(typeof(ADLogCom));
            // The ad component gets different arguments per platform: on iOS only the first
            // argument is given and the other three are empty strings.
            var maxSDKCom = (MaxSDKCom)ScriptConst.ADEntity.GetOrNewCom(typeof(MaxSDKCom));


            if (MirageEngine.Platform == Platform.iOS)
            {
                maxSDKCom.Init("YOUR_APPLOVIN_SDK_KEY", "", "", "");
            }
            else
            {
                maxSDKCom.Init("YOUR_APPLOVIN_SDK_KEY", "YOUR_AD_UNIT_ID_1", "YOUR_AD_UNIT_ID_2", "YOUR_AD_UNIT_ID_3");
            }

            //按屏高计算UI像素
            // With MatchWidth, a 1080x2400 screen gives a UIHeight of 2400.
            ScriptConst.UIHeight = GRoot.inst.height;

            Log.Debug(string.Format("Screen.size: ({0},{1}),  UIHeight: {2}", GRoot.inst.width, GRoot.inst.height, ScriptConst.UIHeight));

            ScriptConst.AudioM = new AudioManager(go);


            //默认读取游戏根配置下的语言
            var key = GameConst.Ver.GameID + ".props";
            // A language that LangPage saved under this key takes precedence over the device
            // language.
            var lang = ClientUtils.GetString(key, "lang");

            // With no saved value, Japanese and Korean devices map to "jp" and "kr" and every
            // other system language maps to "en"; "cn" can only be reached by choosing it in
            // LangPage.
            if (string.IsNullOrEmpty(lang))
            {
                //需要默认配置
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Japanese:
                        ScriptConst.Lang = "jp";
                        break;

                    case SystemLanguage.Korean:
                        ScriptConst.Lang = "kr";
                        break;

                    default:
                        ScriptConst.Lang = "en";
                        break;
                }
            }
            else
            {
                ScriptConst.Lang = lang;
            }

            Log.Debug(mes: string.Format("System Lang is {0}, ScriptConst.Lang: {1}", Application.systemLanguage, ScriptConst.Lang));
        }


        public static void OnInitGame()
        {
            // Assets load before the data utilities are queried, and both happen before the User
            // entity is built.
            AssetAction.LoadAsset();

            //初始化数据
            ScriptConst.InitData = DataUtils.GetInitData();
            ScriptConst.TotalLvs = DataUtils.GetTotalLvs();


            //初始化玩家
            var en = GameEntity.Get("User");
            // Any earlier User entity is destroyed first, so a repeated call does not leave an old
            // one alongside the new UserCom.
            if (en != null)
            {
                en.Destroy();
            }

            en = new GameEntity("User");
            ScriptConst.User = (UserCom)en.NewCom(typeof(UserCom));
            ScriptConst.AudioM.PlayMusic("sound_bg", 0.4f);
            //切换到 loading界面
            SceneManager.LoadScene("LoadingScene");
        }


        public static void OnLoadingSceneStart(GameScene sceneCom)
        {
            // A new UIManager is created each time LoadingScene starts, including when LangPage
            // reloads the scene to change language.
            ScriptConst.UIM = new UIManager();

            var page = new LoadingPage();
            ScriptConst.UIM.Open(page, true);

            // This can return null when the lang text asset is missing; the I18nManager is still
            // built with that value.
            var csv = loadI18nData();

            // The i18n manager is built here, so pages may call GetString only after LoadingScene
            // has started.
            ScriptConst.I18nM = new I18nManager(ScriptConst.Lang, csv, GameConst.Res);
            //初始化 固件服务器
            GameServerUtils.Init(() =>
            {

                // The user data check and the offline energy recovery run only after the server
                // reports ready, because they sit inside this callback; only then does
                // LoadingAction take over the loading page.
                Log.Debug("GameServer Init OK！！！");
                ScriptConst.User.CheckData();
                ScriptConst.User.OfflineRecoverEnergy();

                LoadingAction.Init(page);
            });
        }


        public static void OnGameSceneStart(GameScene sceneCom)
        {
            //初始化游戏
            var en = GameEntity.Get("Game");
            if (en != null)
            {
                en.Destroy();
            }

            en = new GameEntity("Game");
            ScriptConst.Game = (GameMainCom)en.NewCom(typeof(GameMainCom));


            // MainPage opens before Game.Init runs.
            ScriptConst.UIM.Open(new MainPage(), false);

            ScriptConst.Game.Init();
            // A server max level of "0" is treated as a first launch, so the privacy page opens on
            // top of the main page.
            if (GameServerUtils.ServerData.maxLevel == "0")
            {
                ScriptConst.UIM.Open(new PrivacyPage(1), true);
            }
            

            // The activation handler is registered only here, so app resume events are ignored
            // until the game scene has started.
            MirageEngine.ON_ACTIVE = OnGameActive;
        }


        public static void OnGameSceneDestroy()
        {

        }

        /// <summary>
        /// On resume (state true), an interstitial ad plays unless a reward ad or an interstitial
        /// is already playing; a pause (false) only logs.
        /// </summary>
        private static void OnGameActive(bool state)
        {
            Log.Debug("Game Active : " + state);

            if (state)
            {
                var re = (RewardADCom)ScriptConst.ADEntity.GetOrNewCom(typeof(RewardADCom));

                //如果视频在播放，跳过
                if (re.IsPlaying)
                {
                    return;
                }

                var i = (InterADCom)ScriptConst.ADEntity.GetOrNewCom(typeof(InterADCom));
                if (i.IsPlaying) //如果插屏在播放就跳过
                {
                    return;
                }

                i.Play((res) =>
                {
                    Log.Debug("Play inter AD on Active : " + res);
                });
            }
        }

        /// <summary>
        /// 换语言时加载多语言数据
        /// </summary>
        /// <returns></returns>
        private static CSVData? loadI18nData()
        {
            //加载多语言
            var langCsv = GameConst.Res.LoadText("lang");

            // An empty or missing text is logged as an error and yields null instead of a CSVData.
            if (string.IsNullOrEmpty(langCsv))
            {
                Log.Error("Cannot find i18n data!");
                return null;
            }

            //转换为csv数据
            var csv = new CSVData(langCsv);
            csv.StartLine = 2;
            csv.ParseColumnName();

            return csv;
        }
    }

}
