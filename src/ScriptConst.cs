/*
 * Holds the game's shared state as static fields: the ad entity, the audio, i18n and UI managers,
 * the current language, loaded config data, the game and user components, and fixed layout
 * constants. ScriptMain fills these fields during startup and scene start, and the UI pages read
 * them afterwards, so they rely on that order having run; until a field is assigned, its reference
 * is null.
 */
using Mirage.Unity.Entity;
using Nuts.ELNEVAN.Game;
using Mirage.Unity.I18n;
using Nuts.PPA.Com;
using FairyGUI;
using ELNEVAN.MagicalBallSort.UI;
using ELNEVAN.MagicalBallSort.Com;
using ELNEVAN.MagicalBallSort.Utils;
using ELNEVAN.MagicalBallSort.Action;

namespace ELNEVAN.MagicalBallSort
{
    public static class ScriptConst
    {
        /// <summary>
        /// Entity named "AD" that is created at startup; ad components such as the reward and
        /// interstitial ads are fetched from it on demand with GetOrNewCom.
        /// </summary>
        public static GameEntity ADEntity;
        public static AudioManager AudioM;
        public static I18nManager I18nM;
        /// <summary>
        /// 当前语言
        /// </summary>
        public static string Lang;
        /// <summary>
        /// 买量渠道来源
        /// </summary>
        public static string UserSource;

        /// <summary>
        /// UI 包名称
        /// </summary>
        public const string UIPackageName = "MagicalBallSortUI";

        /// <summary>
        /// UI 设计高度
        /// </summary>
        public static float UIHeight;
        /// <summary>
        /// UI 管理器
        /// </summary>
        public static UIManager UIM;

        //logcat 顶部栏高度
        public const int TopBorder = 230;
        //logcat 右侧栏宽度
        public const int RightBorder = 0;
        //logcat 底部栏高度
        public const int BottomBorder = 290;
        //logcat 左侧栏宽度
        public const int LeftBorder = 0;

        /// <summary>
        /// Set from DataUtils.GetInitData in OnInitGame; EnergyBuyPage reads WatchAdvEnergyReward
        /// from it when granting energy.
        /// </summary>
        public static InitData? InitData;

        //总关卡数
        public static int TotalLvs;

        //游戏 组件
        public static GameMainCom? Game;

        //角色 组件
        public static UserCom? User;

        //Id生成器 计数
        public static int IdIndex;

        /// <summary>
        /// Computed from Lang on every read rather than stored, so a change of language changes the
        /// result at once. For example, Lang "kr" gives 50000 and "jp" gives 5000, while "en", "cn"
        /// or any other value, including null, falls to the default of 50.
        /// </summary>
        public static float MaxMoney
        {
            get
            {
                var max = 0f;
                switch(Lang)
                {
                    case "jp":
                        max = 5000f;
                        break;
                    case "kr":
                        max = 50000f;
                        break;
                    default:
                        max = 50f;
                        break;
                }

                return max;
            }
        }

        //UI对象 命名规范常量
        public const string PREFIX_CAR = "car:";
		public const string PREFIX_ROAD = "road:";
		public const string PREFIX_GUIDE = "guide:";

        //屏风墙 像素宽/高
        public const int RoadWidth = 182;
        public const int RoadHeight = 546;

        //格宽/格高
        public const int CellWidth = 128;
        public const int CellHeight = 128;

        //小车 速度
        public const int CarSpeed = 1500;
    }

}
