using ELNEVAN.MagicalBallSort.Com;
using Mirage.Unity.UI;
using UnityEngine;

namespace ELNEVAN.MagicalBallSort.Command
{
    class MoveCarCommand : ICommand
    {
        public RoadCom popRoad;
        public RoadCom targetRoad;
        public CarCom popCar;

        public MoveCarCommand(RoadCom popRoad, RoadCom targetRoad, CarCom popCar)
        {
            this.popRoad = popRoad;
            this.targetRoad = targetRoad;
            this.popCar = popCar;
        }

        /// <summary>
        /// This only animates the car at ScriptConst.CarSpeed. Road contents are not updated here.
        /// </summary>
        public void Execute()
        {
            var path = CreatePath(popRoad, targetRoad);
            var pathCom = popCar.entity.GetOrNewCom<PathCom>();
            pathCom.SetPath(path, ScriptConst.CarSpeed);
            pathCom.Play();
        }

        public void Undo()
        {
            // The path is built before the car is re-added, so it targets popRoad's free slot.
            var path = CreatePath(targetRoad, popRoad);
            var pathCom = popCar.entity.GetOrNewCom<PathCom>();
            pathCom.SetPath(path, ScriptConst.CarSpeed);
            pathCom.Play();
            targetRoad.RemoveCar();
            popRoad.AddCar(popCar);
        }

        private Vector2[] CreatePath(RoadCom firstRoad, RoadCom secondRoad)
        {
            // A target with no free slot, reported as Vector2.zero, yields a null path.
            if (secondRoad.GetEmptyPos() == Vector2.zero)
            {
                return null;
            }
            // The first road's pop point, the target's pop point, then the free slot on the target road.
            return new Vector2[]
            {
                firstRoad.roadImg.Pos + firstRoad.popPos, secondRoad.roadImg.Pos + secondRoad.popPos, secondRoad.GetEmptyPos()
            };
        }
    }
}
