/*
 * Runs the player's moves in a level. A road click reaches PopCar, which lifts a road's top car
 * and parks it above that road. A later click either moves the car to another road through a
 * recorded MoveCarCommand, or puts it back with PushCar. popRoad, targetRoad and popCar hold this
 * in-flight selection between calls. tempRoad keeps the last road that received a car, so
 * OnLevelFinish can play its finish effect once. The win check runs after a push or when a path
 * animation sends its finish message; on a win the object registers with ObjectBus, and OnDestroy
 * removes it.
 */
using ELNEVAN.MagicalBallSort.Command;
using ELNEVAN.MagicalBallSort.UI;
using ELNEVAN.MagicalBallSort.Utils;
using System;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

using Nuts.ELNEVAN.Game;
using Nuts.PPA.Com.AppLovin;


namespace ELNEVAN.MagicalBallSort.Com
{
    using Mirage.Msg;
    using Mirage.Unity.Entity;
    using Mirage.Sys;
    using Mirage.Unity.UI;
    using Mirage.Unity.Core;


    public class LevelOperationCom : IGameCom, IOnFrame
    {
        /// <summary>
        /// Message sent on the game entity once the highest-level update calls back, with the level
        /// money under the key "money".
        /// </summary>
        public const string OnPassLevel = "OnPassLevel@LevelCom";




        private GameEntity entity;
        public RoadCom popRoad;
        public RoadCom targetRoad;
        public CarCom popCar;
        public RoadCom tempRoad;
        /// <summary>
        /// Stores every executed MoveCarCommand, and its count decides whether Undo can run.
        /// PushCar records nothing, so putting a car back is never undoable.
        /// </summary>
        CommandManager commandManager = new CommandManager();

        /// <summary>
        /// Multiplier for the undo price. It grows by one after each paid undo and is not reset
        /// here, so successive undos cost 1x, 2x, 3x UndoOperationCoin.
        /// </summary>
        int undoCount = 1;

        /// <summary>
        /// Filled from the server data inside the highest-level update callback.
        /// </summary>
        private string levelMoney = "";
        /// <summary>
        /// Set once a win is accepted. OnLevelFinish and RoadCom's click handler both return early
        /// while it is true.
        /// </summary>
        public bool isWin = false;


        /// <summary>
        /// Recomputed on each OnFrame call: posY1 lies below the middle band and posY2 above it.
        /// </summary>
        private float posY1;
        private float posY2;

        /// <summary>
        /// Squash tween for a car put back. It is killed before a new one is built so two bounces
        /// don't both drive Height.
        /// </summary>
        private Sequence sequence;

        public void OnInit(GameEntity entity)
        {
            this.entity = entity;
            // Hooks PathCom's finish message so the win check runs when a car's path animation
            // ends. OnDestroy removes the same listener.
            ScriptConst.Game.Entity.AddListener(PathCom.MSG_OnMoveFinish, OnMoveFinish);

        }
        public void OnDestroy()
        {
            // Undoes the ObjectBus registration that CheckWhetherWin makes on a win.
            ObjectBus.Remove(this);
            ScriptConst.Game.Entity.RemoveListener(PathCom.MSG_OnMoveFinish, OnMoveFinish);
        }

        private void OnMoveFinish(MsgData obj)
        {
            OnLevelFinish();
        }
        /// <summary>
        /// Reached from MSG_OnMoveFinish and from PushCar. The isWin guard stops the result page
        /// and the server report from firing twice.
        /// </summary>
        public void OnLevelFinish()
        {
            if (isWin)
            {
                return;
            }
            // When the road that last received a car is now full of one color, its effect plays.
            // Clearing tempRoad stops a later check from replaying the effect for the same road.
            if (tempRoad != null)
            {
                if (tempRoad.CheckCarWhetherSame())
                {


                    tempRoad.PlayEffect();
                }
                tempRoad = null;

            }

            LevelCom level = (LevelCom)entity.GetCom(typeof(LevelCom));

            if (CheckWhetherWin())
            {
                // On a win, Energy at or below -1 together with a LastEnergy of -1 opens the
                // energy purchase page and returns without setting isWin, so the win can be
                // detected again later.
                if (ScriptConst.User.UserData.Energy <= -1)
                {
                    if (ScriptConst.User.LastEnergy == -1)
                    {
                        ScriptConst.UIM.Open(new EnergyBuyPage());
                        return;
                    }


                }
                isWin = true;
                MirageEngine.DelayInvoke(0.5f, () =>
                {
                    ScriptConst.UIM.Open(new ResultPage());
                    // Levels above 3 show an interstitial first, and the highest level is reported
                    // to the server only when the ad result is true. Levels 3 and below report
                    // straight away.
                    if (level.levelData.level > 3)
                    {
                        InterADCom com = (InterADCom)ScriptConst.ADEntity.GetOrNewCom(typeof(InterADCom));
                        com.Play((r) =>
                        {
                            Log.Debug("【LevelOperationCom】Play inter AD : " + r);
                            if (r == true)
                            {
                                GameServerUtils.OnChangeHighestLevel(level.levelData.level, () =>
                                {
                                    levelMoney = GameServerUtils.ServerData.currentLevelMoney;
                                    ScriptConst.Game.Entity.SendMsg(new MsgData(OnPassLevel).SetData("money", levelMoney));

                                });
                            }
                            else
                            {
                                PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("ad_fail"));
                                ADLogCom ADLog = (ADLogCom)ScriptConst.ADEntity.GetCom(typeof(ADLogCom));
                                ADLog.SendLog_Play_Fail(this, 2);
                            }

                        });

                    }
                    else
                    {
                        GameServerUtils.OnChangeHighestLevel(level.levelData.level, () =>
                        {
                            levelMoney = GameServerUtils.ServerData.currentLevelMoney;
                            ScriptConst.Game.Entity.SendMsg(new MsgData(OnPassLevel).SetData("money", levelMoney));

                        });
                    }


                });
            }
        }

        /// <summary>
        /// The command is built while popRoad, targetRoad and popCar are still set, and they are
        /// cleared at the end. Unlike PushCar, this method does not call OnLevelFinish; the win
        /// check waits for MSG_OnMoveFinish.
        /// </summary>
        public void Move()
        {
            // The command is built from the three selection fields before they are nulled below;
            // commandManager keeps it so Undo can act on it later.
            MoveCarCommand command = new MoveCarCommand(popRoad, targetRoad, popCar);
            commandManager.ExecuteCommand(command);

            // Sibling index 1 lowers the car image from the last-sibling spot PopCar gave it, so
            // it no longer draws above later siblings.
            UGUIImageCom carImg = (UGUIImageCom)popCar.entity.GetOrNewCom(typeof(UGUIImageCom));
            carImg.Transform.SetSiblingIndex(1);



            // Adding the car here updates the stack that GetEmptyPos and CheckCarWhetherSame read.
            targetRoad.AddCar(popCar);
            tempRoad = targetRoad;




            popRoad = null;
            targetRoad = null;
            popCar = null;
        }

        public void PopCar(RoadCom roadCom)
        {
            // RemoveCar gives null on an empty road; then popCar stays null and popRoad is left as
            // it was.
            popCar = roadCom.RemoveCar();
            if (popCar == null)
            {
                return;
            }
            UGUIImageCom roadImg = (UGUIImageCom)roadCom.Entity.GetOrNewCom(typeof(UGUIImageCom));

            UGUIObjMoveCom carMoveCom = (UGUIObjMoveCom)popCar.entity.GetOrNewCom(typeof(UGUIObjMoveCom));
            UGUIImageCom carImgCom = (UGUIImageCom)popCar.entity.GetOrNewCom(typeof(UGUIImageCom));

            // The car slides in 0.2 s to the road image position plus popPos, and is moved to last
            // sibling so it draws above the other images.
            carMoveCom.MoveTo(roadImg.Pos + roadCom.popPos, 0.2f, null, Ease.Linear);
            ScriptConst.AudioM.PlaySound("sound_move_out");





            popRoad = roadCom;
            carImgCom.Transform.SetAsLastSibling();

        }



        public void PushCar()
        {
            UGUIObjMoveCom carMoveCom = (UGUIObjMoveCom)popCar.entity.GetOrNewCom(typeof(UGUIObjMoveCom));
            UGUIImageCom carImgCom = (UGUIImageCom)popCar.entity.GetOrNewCom(typeof(UGUIImageCom));




            // GetEmptyPos is read before AddCar, so it returns the slot the car is about to take.
            // For example, with 2 cars left after the pop, the target is roadImg.Pos +
            // carPosArray[2].
            carMoveCom.MoveTo(popRoad.GetEmptyPos(), 0.5f, null, Ease.OutBounce);
            // The 0-to-1 tween only serves as a 0.2 s timer for the landing sound.
            int timer = 0;
            DOTween.To(() => timer, (v) =>
            {
                timer = v;
            }, 1, 0.2f).OnComplete(() =>
            {
                ScriptConst.AudioM.PlaySound("sound_move_in");
            });


            // Height goes to CellHeight, dips by 40 twice and recovers, about 0.416 s in all. With
            // a CellHeight of 100 the steps would be 100, 60, 100, hold 100, 60, 100.
            int y = ScriptConst.CellHeight;
            sequence.Kill();
            sequence = DOTween.Sequence();
            sequence.Append(DOTween.To(() => carImgCom.Height, (v) => { carImgCom.Height = v; }, y, 0.16f));
            sequence.Append(DOTween.To(() => carImgCom.Height, (v) => { carImgCom.Height = v; }, y - 40, 0.048f));
            sequence.Append(DOTween.To(() => carImgCom.Height, (v) => { carImgCom.Height = v; }, y, 0.048f));

            sequence.Append(DOTween.To(() => carImgCom.Height, (v) => { carImgCom.Height = v; }, y, 0.064f));

            sequence.Append(DOTween.To(() => carImgCom.Height, (v) => { carImgCom.Height = v; }, y - 40, 0.048f));
            sequence.Append(DOTween.To(() => carImgCom.Height, (v) => { carImgCom.Height = v; }, y, 0.048f));

            carImgCom.Transform.SetSiblingIndex(1);



            popRoad.AddCar(popCar);
            tempRoad = popRoad;

            popCar = null;
            popRoad = null;
            // Unlike Move, the win check runs as soon as the car is back.
            OnLevelFinish();
        }

        private bool CheckWhetherWin()
        {
            LevelCom level = (LevelCom)entity.GetCom(typeof(LevelCom));

            // Every road must be empty or hold four cars of one color. A single partial or mixed
            // road fails the check.
            for (int i = 0; i < level.roadArray.Count; i++)
            {
                RoadCom road = (RoadCom)level.roadArray[i];
                if (road.CheckCarWhetherSame() == false)
                {
                    return false;
                }
            }
            // Registration with ObjectBus happens on each successful call, as a side effect of the
            // check.
            ObjectBus.Add(this);
            return true;
        }

        public void Undo()
        {
            // The price is computed before the command count is checked. For example, with
            // UndoOperationCoin at 10, the first undo costs 10 and the third costs 30.
            int coin = ScriptConst.InitData.UndoOperationCoin * undoCount;
            if (commandManager.GetCommandCount() > 0)
            {
                // When ChangeGold reports failure, the coin purchase page opens with the price, no
                // undo runs and undoCount stays the same.
                if (ScriptConst.User.ChangeGold(-coin))
                {
                    commandManager.Undo();
                    PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("cost_coin", coin));
                    undoCount++;
                }
                else
                {
                    ScriptConst.UIM.Open(new CoinBuyPage(coin));

                }

            }
            else
            {
                PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("no_need_undo"));
            }
        }

        /// <summary>
        /// Only the road at index stays clickable. An index outside the list disables every road.
        /// </summary>
        public void SetCanClickRoad(int index)
        {
            LevelCom level = (LevelCom)entity.GetCom(typeof(LevelCom));
            for (int i = 0; i < level.roadArray.Count; i++)
            {
                RoadCom road = (RoadCom)level.roadArray[i];
                road.IsCanClick = true;
                if (index != i)
                {
                    road.IsCanClick = false;
                }



            }
        }

        public float OnFrame()
        {
            // posY1 falls in [-size/2 - 3, -size/2] and posY2 in [size/2, size/2 + 3], where size
            // is the camera's orthographic size.
            posY1 = UnityEngine.Random.Range(-Camera.main.orthographicSize / 2 - 3, -Camera.main.orthographicSize / 2);
            posY2 = UnityEngine.Random.Range(Camera.main.orthographicSize / 2, Camera.main.orthographicSize / 2 + 3);
            float posX = UnityEngine.Random.Range(-Camera.main.orthographicSize / 2, Camera.main.orthographicSize / 2);
            float posY = UnityEngine.Random.Range(-Camera.main.orthographicSize / 2, Camera.main.orthographicSize / 2);

            // y is drawn within half the size, so posY2 is never below it. Nearly every positive y
            // is raised to posY2 and nearly every negative y is lowered to posY1, so particles
            // appear in bands above and below the middle. With a size of 10, y = 2 becomes a posY2
            // somewhere in [5, 8].
            if (posY > 0 && posY < posY2)
            {

                posY = posY2;
            }
            else if (posY < 0 && posY > posY1)
            {
                posY = posY1;
            }

            PubUtils.PlayWinParticle(new Vector3(posX, posY));

            return 0.7f;
        }
    }
}
