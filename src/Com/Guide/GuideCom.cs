/*
 * Drives tutorial hints for levels 1, 2 and 5. On each level start, old guide entities are cleared
 * and a road-click counter is reset. Level 1 shows a bobbing pointer over road 0. The first road
 * click after any level start calls the hint for road 1, and the next click clears all guides.
 * Levels 2 and 5 only broadcast MSG_OnGuideExecute with a guide key and level, which listeners use
 * to show matching content. Listeners added in OnInit are removed in OnDestroy.
 */
using ELNEVAN.MagicalBallSort.UI;
using FairyGUI;
using Mirage.Msg;
using Mirage.Unity.Entity;
using Mirage.Unity.UI;
using Nuts.ELNEVAN.Game;
using DG.Tweening;
using UnityEngine;

namespace ELNEVAN.MagicalBallSort.Com.Guide
{
    class GuideCom : IGameCom
    {
        public const string MSG_OnGuideExecute = "MSG_OnGuideExecute@GuideCom";
        /// <summary>
        /// Counts road clicks since the last level start and is reset in OnLevelStart.
        /// </summary>
        private int guideStep;

        public void OnInit(GameEntity entity)
        {
            ScriptConst.Game.Entity.AddListener(GameMainCom.MSG_OnLevelStart, OnLevelStart, true);
            ScriptConst.Game.Entity.AddListener(RoadCom.MSG_OnClickRoad, OnClickRoad, true);
        }

        private void OnLevelStart(MsgData obj)
        {
            // Clearing by prefix removes any pointer left over from the previous level.
            GameEntity.DestroyWithPrefix(ScriptConst.PREFIX_GUIDE);
            guideStep = 0;
            var level = obj.GetInt("level");
            switch (level)
            {
                case 1:
                    CreateGuideImg(0);
                    break;
                case 2:
                    SecondLevelGuide();
                    break;
                case 5:
                    FiveLevelGuide();
                    break;
            }
        }

        private void OnClickRoad(MsgData obj)
        {
            // The first road click moves the level-1 guide on to the second road; the next one ends it.
            if (guideStep++ == 0)
            {
                CreateGuideImg(1);
            }
            else
            {
                GameEntity.DestroyWithPrefix(ScriptConst.PREFIX_GUIDE);
            }
        }

        // 显示引导图层，并且让相应的Road可点击
        private void CreateGuideImg(int index)
        {
            // The guide key is 1-based: index 0 sends guide_1_1 and index 1 sends guide_1_2.
            ScriptConst.Game.Entity.SendMsg(new MsgData(MSG_OnGuideExecute).SetData("guide", "guide_1_" + (index + 1)).SetData("level", 1));
            GameEntity.DestroyWithPrefix(ScriptConst.PREFIX_GUIDE);
            // Without a level component there are no roads to point at, but the message above has
            // still been sent.
            if (ScriptConst.Game.levelCom == null) return;
            var road = (RoadCom)ScriptConst.Game.levelCom.roadArray[index];
            // A shared counter after the prefix keeps each id unique, while DestroyWithPrefix can
            // still find every guide.
            var img = new GameEntity(ScriptConst.PREFIX_GUIDE + (ScriptConst.IdIndex++)).GetOrNewCom<UGUIImageCom>();
            var spr = (Sprite)GameConst.Res.Load("guide", typeof(Sprite));
            img.Init(spr, ScriptConst.Game.canvas, ScriptConst.Game.gameArea);
            img.Pos = road.roadImg.Pos + new Vector2(30, 283);
            var originPos = img.ImageCom.transform.localPosition;
            // The pointer moves 50 units down and back every 0.5 seconds, and SetLoops with -1
            // repeats this without end.
            img.Transform.DOLocalMove(originPos - new Vector3(0, 50, 0), 0.5f).SetLoops(-1, LoopType.Yoyo);
            ScriptConst.Game.levelOperation.SetCanClickRoad(index);
        }

        // 第2关引导
        private void SecondLevelGuide()
        {
            ScriptConst.Game.Entity.SendMsg(new MsgData(MSG_OnGuideExecute).SetData("guide", "guide_2_1").SetData("level", 2));
        }

        // 第5关引导
        private void FiveLevelGuide()
        {
            ScriptConst.Game.Entity.SendMsg(new MsgData(MSG_OnGuideExecute).SetData("guide", "guide_5_1").SetData("level", 5));
        }

        public void OnDestroy()
        {
            // The game entity may already be gone at teardown, so removal is skipped in that case.
            if (ScriptConst.Game.Entity != null)
            {
                ScriptConst.Game.Entity.RemoveListener(GameMainCom.MSG_OnLevelStart, OnLevelStart);
                ScriptConst.Game.Entity.RemoveListener(RoadCom.MSG_OnClickRoad, OnClickRoad);
            }
        }
    }
}
