/*
 * Models one road holding up to four cars as a stack in carArray, with the last entry on top. Init
 * loads the road image, builds the starting cars from a comma-separated string and hooks clicks.
 * Each click is routed to LevelOperationCom. When no car is lifted, the click pops this road's top
 * car. When a car is already lifted, the click moves it here, returns it, or swaps it for this
 * road's top car. Car positions are roadImg.Pos plus a per-slot offset from carPosArray.
 */
using ELNEVAN.MagicalBallSort.Utils;

using System.Collections;
using UnityEngine;
using UnityEngine.UI;


using Mirage.Unity.Entity;

using Mirage.Msg;
using Mirage.Unity.UI;
using Nuts.ELNEVAN.Game;


namespace ELNEVAN.MagicalBallSort.Com
{
    public class RoadCom : IGameCom
    {
        public const string MSG_OnClickRoad = "MSG_OnClickRoad@RoadCom";

        GameEntity entity;

        /// <summary>
        /// RemoveCar, GetCar and CheckCarWhetherSame treat the last entry as the top. AddCar keeps
        /// the count at four or fewer.
        /// </summary>
        public ArrayList carArray = new ArrayList();
        public UGUIImageCom roadImg;
        public bool IsCanClick { get; set; }
        public GameEntity Entity { get => entity;}
        private const float xOffset = 0f;
        private const int carPosOffset = -16;
        private const float yOffset = -16f;


        /// <summary>
        /// Slot offsets from roadImg.Pos. Slot i is used by the i-th entry of carArray, and y falls
        /// by 112 per slot.
        /// </summary>
        Vector2[] carPosArray = new Vector2[]
        {new Vector2(0,184),
        new Vector2(0,72),
        new Vector2(0,-40),
        new Vector2(0,-152)
        };

        /// <summary>
        /// Offset from roadImg.Pos where PopCar parks a lifted car.
        /// </summary>
        public Vector2 popPos = new Vector2(2,-337);
        public int col;



        public void OnInit(GameEntity entity)
        {
            this.entity = entity;
            IsCanClick = true;
        }

        public void Init(string cars)
        {
           


            Sprite sp = (Sprite)GameConst.Res.Load("bottle", typeof(Sprite));
      
            roadImg = (UGUIImageCom)Entity.GetOrNewCom(typeof(UGUIImageCom));
            
            roadImg.Init(sp,ScriptConst.Game.canvas,ScriptConst.Game.gameArea);
            roadImg.Transform.SetAsLastSibling();

         

            // A null or empty string leaves the road with no cars.
            if (!string.IsNullOrEmpty(cars))
            {
                CreateCar(cars);
            }
            entity.GetOrNewCom(typeof(UGUIEventCom));
            entity.AddListener(UGUIEventCom.Click, OnClickRoad);


        }



        private void OnClickRoad(MsgData obj)
        {

            if (IsCanClick == false)
            {
                return;
            }

            // On level 1 every allowed click also sends MSG_OnClickRoad on the game entity.
            if (ScriptConst.Game.levelCom.levelData.level==1)
            {
                ScriptConst.Game.Entity.SendMsg(MSG_OnClickRoad);
            }

            LevelOperationCom operation = (LevelOperationCom)ScriptConst.Game.levelCom.Entity.GetCom(typeof(LevelOperationCom));







            if (operation == null)
            {

                Mirage.Sys.Log.Error("levelOperation is Null", null);
                return;
            }


            if (operation.isWin==true)
            {
                return;
            }
            // With no car lifted, an empty road ignores the click; otherwise this road's top car
            // is lifted.
            if (operation.popRoad == null)
            {
                if (carArray.Count == 0)
                {
                    return;

                }
                operation.PopCar(this);
            }
            else
            {
                // targetRoad is set on every second click, but only Move clears it; PushCar leaves
                // it as it is.
                operation.targetRoad = this;

                CarCom topCar = GetCar();

               
                // Empty road: clicking the source road again puts the car back, and any other
                // empty road receives it.
                if(carArray.Count==0)
                {
                    if (this == operation.popRoad)
                    {
                        // 如果popward是当前的road 则回退
                        operation.PushCar();

                    }
                    else
                    {
                        operation.Move();
                    }
                }
                else
                {
                    // Same color on top: a full road can't take the car, so the lifted car goes
                    // back and this road's top car is lifted instead. Otherwise the car moves
                    // here, unless this is the source road.
                    if (topCar.color == operation.popCar.color)
                    {
                        if (carArray.Count == 4)
                        {
                            operation.PushCar();
                            operation.PopCar(this);
                        }
                        else if (this == operation.popRoad)
                        {
                            // 如果popward是当前的road 则回退
                            operation.PushCar();

                        }
                        else
                        {
                            operation.Move();
                        }

                    }
                    else
                    {
                        // Different color on top: the source road just takes its car back, while
                        // another road returns the car and lifts its own top car.
                        if (this == operation.popRoad)
                        {
                            // 如果popward是当前的road 则回退
                            operation.PushCar();

                        }
                        else
                        {
                            operation.PushCar();
                            operation.PopCar(this);
                        }
                    }
                }

      



            }
        }

        public CarCom GetCar()
        {
            if (carArray.Count == 0)
            {
                return null;
            }

            return (CarCom)carArray[carArray.Count - 1];
        }

        private void CreateCar(string cars)
        {

           // Each token becomes a new entity named with PREFIX_CAR and a rising IdIndex, with
           // sprite "ball_" plus the token and the token as its color. GetEmptyPos is read before
           // AddCar, so the token at position i lands in slot i; "a,b" gives ball_a in slot 0 and
           // ball_b in slot 1.
           string[] carsList = cars.Split(',');

      
            for (int i = 0; i < carsList.Length; i++)
            {
                CarCom car = (CarCom)new GameEntity(ScriptConst.PREFIX_CAR + ScriptConst.IdIndex++).GetOrNewCom(typeof(CarCom));
                car.Init("ball_"+ carsList[i], GetEmptyPos());
                car.color = carsList[i];
                AddCar(car);
            }
        }


        public bool AddCar(CarCom car)
        {
            // Returns false and leaves the list unchanged when four cars are already held.
            if (carArray.Count >= 4)
            {
                return false;
            }
            carArray.Add(car);
            return true;
        }

        public bool CheckCarWhetherSame()
        {
            // An empty road counts as solved and a partial road never does. A full road passes
            // only if all four colors equal the top one.
            if (carArray.Count == 0)
            {
                return true;
            }
            if (carArray.Count < 4)
            {
                return false;
            }
            CarCom topCar = (CarCom)carArray[carArray.Count - 1];
            for (int i = 0; i < carArray.Count - 1; i++)
            {
                CarCom temp = (CarCom)carArray[i];
                if (temp.color != topCar.color)
                {
                    return false;
                }
            }

            return true;
        }

        public void PlayEffect()
        {
            // Reads carArray[0], so the road must hold at least one car. The particle plays at
            // that car's image position.
            CarCom temp = (CarCom)carArray[0];


            PubUtils.PlayParticle("effect_finish", temp.imgCom.Transform.position,1);
        }

        public CarCom RemoveCar()
        {
            if (carArray.Count == 0)
            {
                return null;
            }
            CarCom topCar = (CarCom)carArray[carArray.Count - 1];
            carArray.RemoveAt(carArray.Count - 1);
            return topCar;

        }

        public Vector2 GetEmptyPos()
        {
            // A full road gives Vector2.zero instead of a slot. Otherwise the result is the next
            // free slot; with 1 car, it is roadImg.Pos + (0, 72).
            if (carArray.Count == 4)
            {
                return Vector2.zero;
            }
            return this.roadImg.Pos + carPosArray[carArray.Count];



        }

        public void RefreshCarPos()
        {
            // Snaps each car image straight to the slot for its list index, with no tween.
            for (int i = 0; i < carArray.Count; i++)
            {
                CarCom car = (CarCom)carArray[i];
                UGUIImageCom com = (UGUIImageCom)car.entity.GetCom(typeof(UGUIImageCom));

                com.Pos = roadImg.Pos + carPosArray[i];
            }
        }

        public void OnDestroy()
        {

        }


        






    }
}
