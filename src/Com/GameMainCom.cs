/*
 * Owns the game screen and the level flow. OnInit finds the scene Canvas, sets a default game area
 * and draws the background. Init then adds the guide component and opens the player's saved level.
 * Loading a level destroys the previous level entity, charges energy unless it is a reset, builds
 * a new LevelCom from the loaded data and sends OnLevelStart with the level number. CalcGameArea
 * scales the logical 960x1280 area to fit the tubes on the canvas and then asks the current level
 * to respace them.
 */
using ELNEVAN.MagicalBallSort.Com.Guide;
using ELNEVAN.MagicalBallSort.Utils;
using Mirage;
using Mirage.Msg;
using Mirage.Sys;
using Mirage.Unity;
using Mirage.Unity.Entity;
using Mirage.Unity.UI;
using Nuts.ELNEVAN.Game;
using UnityEngine;

namespace ELNEVAN.MagicalBallSort.Com
{
    public class GameMainCom : IGameCom
    {
        public const string MSG_OnLevelStart = "OnLevelStart@GameMainCom";

        public Canvas canvas;
        public int currentLevel = 1;
        public GameArea gameArea;
        public LevelCom levelCom;
        public LevelOperationCom levelOperation;
        public Rect lastBoundRect = Rect.zero;
        private GameEntity entity;

        public GameEntity Entity => entity;


        public void OnInit(GameEntity entity)
        {
            this.entity = entity;
            canvas = (Canvas) GameObject.Find("Canvas").GetComponent(typeof(Canvas));
            gameArea =
                new GameArea(new Rect(60, 420, 960, 1280),
                    new Rect(0, 0, 960, 1280)); //注意游戏区域的高度最好是宽度的2倍 否则会产生比例偏斜问题
            CreateBG();
        }


        private void CreateBG()
        {
            Sprite sprite = (Sprite) GameConst.Res.Load("game_bg", typeof(Sprite));
            UGUIImageCom bg = (UGUIImageCom) Entity.GetOrNewCom(typeof(UGUIImageCom));
            bg.Init(sprite, canvas, null);
            // Making it the first sibling draws the background behind every other child of the
            // canvas.
            bg.Transform.SetAsFirstSibling();
            Vector2 canvasSize = canvas.transform.ToRectTransform().sizeDelta;
            RectTransform rec = bg.Transform.ToRectTransform();
            // Putting both anchors at bottom-centre makes the position offsets measured from the
            // middle of the canvas's bottom edge.
            Vector2 v2Anchor = new Vector2(0.5f, 0);
            rec.anchorMax = v2Anchor;
            rec.anchorMin = v2Anchor;
            // Screens taller than 2:1 size the 1:2 background from the canvas height, others from
            // the canvas width; Y is half the chosen height either way. Example: a 1080x2400
            // screen (ratio 2.22) with a 1080x1920 canvas gives a 960x1920 image at Y 960.
            if (Screen.height / (float) Screen.width > 2)
            {
                bg.Size = new Vector2(canvasSize.y / 2f, canvasSize.y);
                bg.Y = canvasSize.y / 2f;
            }
            else
            {
                bg.Size = new Vector2(canvasSize.x, canvasSize.x * 2f);
                bg.Y = canvasSize.x;
            }
        }

        public void Init()
        {
            Entity.GetOrNewCom(typeof(GuideCom));
            OpenLevel(ScriptConst.User.UserData.Level);
        }

        /// <summary>
        /// Fits the logical 960x1280 area into the canvas space left after the four borders. It
        /// uses the smaller of the width and height scales against roadRect and centres the result
        /// on the origin. Example: scaleX 0.8 and scaleY 0.5 pick 0.5, giving a 480x640 rect at
        /// (-240, -320). That rect replaces SrcRect, or creates gameArea if there is none. A
        /// spacing value is then passed to levelCom.RefreshRoad, so levelCom must already be set.
        /// </summary>
        public void CalcGameArea(Rect roadRect, int offset = 0)
        {
            var canvasSize = canvas.transform.ToRectTransform().sizeDelta;
            var sw = canvasSize.x;
            var sh = canvasSize.y;
            Log.Debug($"Screen : {sw}, {sh}");
            var w = sw - ScriptConst.LeftBorder - ScriptConst.RightBorder;
            // The top and bottom borders are kept out of the game area.
            var h = sh - ScriptConst.TopBorder - ScriptConst.BottomBorder;

            float scaleX = w / roadRect.width;
            float scaleY = h / roadRect.height;

            Rect canGameArea;
            if (scaleX > scaleY)
            {
                float height = 1280 * scaleY;
                float width = 960 * scaleY;
                canGameArea = new Rect(-width / 2f, -height / 2f, width, height);
            }
            else
            {
                float height = 1280 * scaleX;
                float width = 960 * scaleX;
                canGameArea = new Rect(-width / 2f, -height / 2f, width, height);
            }

            Log.Debug("GPos RoadRect = " + canGameArea);
            if (gameArea == null)
            {
                gameArea = new GameArea(canGameArea, new Rect(0, 0, 960, 1280));
            }
            else
            {
                gameArea.SrcRect = canGameArea;
            } //注意游戏区域的高度最好是宽度的2倍 否则会产生比例偏斜问题
            // Spacing comes from the road box height scaled by the canvas aspect w/h, split into
            // one more slot than there are tubes in a row. Up to 4 tubes share one row; more are
            // split into two rows, with the top row taking the odd one. Example: 5 tubes give
            // perRow 3, so divideWidth is trueHeight/4.
            var trueHeight = (w / h) * roadRect.height;

            float divideWidth = 0;
            if (levelCom.RoadCount <= 4)
            {
                divideWidth = trueHeight / (levelCom.RoadCount + 1);
            }
            else
            {
                int perRow = 0;
                if (levelCom.RoadCount % 2 == 0)
                {
                    perRow = levelCom.RoadCount / 2;
                }
                else
                {
                    perRow = levelCom.RoadCount / 2 + 1;
                }
                divideWidth = trueHeight / (perRow + 1);
            }
            levelCom.RefreshRoad(divideWidth);
        }

        public void OnDestroy()
        {
            entity = null;
        }

        #region ====================关卡流程==============

        public void OpenLevel(int level, bool isReset = false)
        {
            LoadLevel(level, isReset);
        }

        /// <summary>
        /// currentLevel is incremented before loading, so SetHighestLevel compares the saved level
        /// against the new number.
        /// </summary>
        public void OpenNextLevel()
        {
            currentLevel++;
            LoadLevel(currentLevel, false);
        }

        /// <summary>
        /// The old level is destroyed first, and energy is charged only on a fresh entry. levelCom
        /// is assigned before Init, so the field already points at the new level while Init lays it
        /// out.
        /// </summary>
        private void LoadLevel(int level, bool isReset = false)
        {
            CloseLevel();
            if (isReset == false)
            {
                //进入关卡消耗
                ScriptConst.User.ChangeEnergy(-ScriptConst.InitData.EnergyExpend);
                
            }
            GameEntity levelEntity = new GameEntity();
            levelCom = (LevelCom) levelEntity.NewCom(typeof(LevelCom));
            LevelData leveldata = DataUtils.LoadLevelData(level);
            levelCom.Init(leveldata);
            levelOperation = (LevelOperationCom) levelCom.Entity.GetOrNewCom(typeof(LevelOperationCom));
            SetHighestLevel();
            currentLevel = level;
            entity.SendMsg(new MsgData(MSG_OnLevelStart).SetData("level", level));
        }

        /// <summary>
        /// Only ever raises the saved level; a lower currentLevel leaves it unchanged.
        /// </summary>
        private void SetHighestLevel()
        {
            if (ScriptConst.User.UserData.Level < currentLevel)
            {
                ScriptConst.User.ChangeLevel(currentLevel);
            }
        }

        /// <summary>
        /// Nothing is destroyed when no level is loaded, and lastBoundRect is cleared only when one
        /// was.
        /// </summary>
        private void CloseLevel()
        {
            if (levelCom != null && levelCom.Entity != null)
            {
                levelCom.Entity.Destroy();
                lastBoundRect = Rect.zero;
            }
        }

        #endregion
    
        /// <summary>
        /// Removes every entity carrying the car, road or guide prefix, plus the BG one, then
        /// destroys this component's own entity.
        /// </summary>
        public void ClearLevelAllItem()
        {
            GameEntity.DestroyWithPrefix(ScriptConst.PREFIX_CAR);
            GameEntity.DestroyWithPrefix(ScriptConst.PREFIX_ROAD);
            GameEntity.DestroyWithPrefix(ScriptConst.PREFIX_GUIDE);
            GameEntity.DestroyWithPrefix("BG");
            entity.Destroy();
        }
    }
}
