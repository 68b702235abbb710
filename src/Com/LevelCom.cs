/*
 * Builds and lays out the tubes of one level. Init clears the list, then CreateScene makes one
 * RoadCom per track from the '|'-separated car string. It then positions the tubes and fits the
 * game area around their bounding box. Up to 4 tubes sit in one centred row; more are split into a
 * top and a bottom row, with the top row taking the extra odd tube. RefreshRoad later respaces
 * only the X positions, using an interval supplied from outside, and AddRoad appends an empty tube
 * and reruns the whole layout.
 */
using System.Collections;
using Mirage;
using Mirage.Sys;
using Mirage.Unity.Entity;
using Mirage.Unity.UI;
using UnityEngine;
using Nuts.ELNEVAN.Game;
using ELNEVAN.MagicalBallSort.Utils;

namespace ELNEVAN.MagicalBallSort.Com
{
    public class LevelCom : IGameCom
    {
        /// <summary>
        /// Holds RoadCom entries in creation order; a tube's index decides its row and its slot
        /// during layout.
        /// </summary>
        public ArrayList roadArray = new ArrayList();
        private GameEntity entity;
        /// <summary>
        /// This gap is added to RoadWidth between tube centres; RefreshRoadPos overwrites it when
        /// given an interval.
        /// </summary>
        private int maxIntervalX = 30;
        public LevelData levelData;
        /// <summary>
        /// Vertical distance between the centres of the two rows in the 960x1280 layout space.
        /// </summary>
        private int intervalY = 674;

        public int RoadCount => roadArray.Count;

        public GameEntity Entity => entity;


        public void OnInit(GameEntity entity)
        {
            this.entity = entity;
            this.entity.GetOrNewCom(typeof(LevelOperationCom));
        }

        public void Init(LevelData levelData)
        {
            roadArray.Clear();
            this.levelData = levelData;
            CreateScene();
        }


        private void CreateScene()
        {
            string[] roadstr = levelData.car.Split('|');
            // Level 5 gets an extra tube when track is exactly one more than the number of car
            // groups. Example: track 4 with 3 groups becomes 5 tubes, the last two empty.
            if (levelData.level == 5 && levelData.track - roadstr.Length == 1) levelData.track++;
            for (int i = 0; i < levelData.track; i++)
            {
                // Tracks past the last car group are created empty.
                if (roadstr.Length - 1 < i)
                {
                    CreateRoad("");
                }
                else
                {
                    CreateRoad(roadstr[i]);
                }
            }
            RefreshRoadPos();
            CalcGameArea();
        }

        private void CreateRoad(string cars)
        {
            // IdIndex is a shared counter, so each road entity gets a unique name carrying the
            // road prefix that the destroy-by-prefix calls rely on.
            string name = ScriptConst.PREFIX_ROAD + ScriptConst.IdIndex++;
            GameEntity roadEntity = new GameEntity(name);
            RoadCom road = (RoadCom) roadEntity.GetOrNewCom(typeof(RoadCom));
            road.Init(cars);
            roadArray.Add(road);
        }

        public void RefreshRoadPos(float interval = -1)
        {
            // Passing -1, the default, keeps the current maxIntervalX.
            if (interval != -1f) maxIntervalX = (int) interval;
            Vector2 bgSize = new Vector2(960, 1280);
            int roadInterval = CalcRoadInterval();
            for (int i = 0; i < roadArray.Count; i++)
            {
                RoadCom road = roadArray[i] as RoadCom;
                if (road == null) return;
                if (roadArray.Count <= 4)
                {
                    ARowRoad(bgSize, i, roadInterval, road);
                }
                else
                {
                    TwoRowRoad(bgSize, i, roadInterval, road);
                }
                road.RefreshCarPos();
            }
        }

        /// <summary>
        /// Centres a single row on x 480, y 640. middleCount takes the integer Count/2, lowered by
        /// 0.5 when the count is even. So 3 tubes sit at offsets -1, 0, 1 times interval, and 4
        /// tubes at -1.5, -0.5, 0.5, 1.5. Every tube is then shifted 4 to the left.
        /// </summary>
        private void ARowRoad(Vector2 size, int index, float interval, RoadCom road)
        {
            float middleY = size.y / 2;
            float middleCount = roadArray.Count / 2;
            if (roadArray.Count % 2 == 0)
            {
                middleCount -= 0.5f;
            }
            road.col = 1;
            var imgCom = road.Entity.GetCom(typeof(UGUIImageCom)) as UGUIImageCom;
            imgCom.Pos = new Vector2(interval * (index - middleCount) + size.x / 2f, middleY);
            imgCom.Pos = imgCom.Pos - new Vector2(4f, 0);
        }

        /// <summary>
        /// The top row holds ceil(Count/2) tubes at y 303 and the rest sit at y 977 (640 minus or
        /// plus 337), each row centred on x 480 as in ARowRoad. Example: with 7 tubes, indices 0 to
        /// 3 sit at offsets -1.5 to 1.5, and indices 4 to 6 sit at -1, 0, 1 around middleCount 5.
        /// col records row 1 or row 2.
        /// </summary>
        private void TwoRowRoad(Vector2 size, int index, float interval, RoadCom road)
        {
            float topY = size.y / 2 - intervalY / 2;
            float bottomY = size.y / 2 + intervalY / 2;
            UGUIImageCom imgCom = road.Entity.GetCom(typeof(UGUIImageCom)) as UGUIImageCom;
            int topCount;
            if (roadArray.Count % 2 == 0)
            {
                topCount = roadArray.Count / 2;
            }
            else
            {
                topCount = roadArray.Count / 2 + 1;
            }
            
            if (index < topCount)
            {
                float middleCount = topCount / 2;
                if (topCount % 2 == 0)
                {
                    middleCount -= 0.5f;
                }
                road.col = 1;
                imgCom.Pos = new Vector2(interval * (index - middleCount) + size.x / 2f, topY);
            }
            else
            {
                int bottomCount = roadArray.Count - topCount;
                float middleCount = topCount + (roadArray.Count - topCount) / 2;
                if (bottomCount % 2 == 0)
                {
                    middleCount -= 0.5f;
                }
                road.col = 2;
                imgCom.Pos = new Vector2(interval * (index - middleCount) + size.x / 2f, bottomY);
            }
            imgCom.Pos -= new Vector2(4f, 0);
        }

        /// <summary>
        /// Returns the bounding box of all tubes, grown through ExpandRect(100), which is used to
        /// fit the game area.
        /// </summary>
        private Rect CalcBoundBoxSize()
        {
            BoundBoxCom bound = (BoundBoxCom) Entity.GetOrNewCom(typeof(BoundBoxCom));
            // Reset first so that a box left from an earlier layout on this component does not
            // carry over.
            bound.Rect = Rect.zero;
            for (int i = 0; i < roadArray.Count; i++)
            {
                var road = roadArray[i] as RoadCom;
                var imgCom = road.Entity.GetCom(typeof(UGUIImageCom)) as UGUIImageCom;
                // Each tube counts as RoadWidth x RoadHeight centred on its position, whatever its image size.
                Rect rect = new Rect(imgCom.Pos.x - ScriptConst.RoadWidth / 2f, imgCom.Pos.y - ScriptConst.RoadHeight / 2f, ScriptConst.RoadWidth, ScriptConst.RoadHeight);
                bound.Add(rect);
            }
            bound.ExpandRect(100);
            return bound.Rect;
        }

        private void CalcGameArea()
        {
            Rect roadArea = CalcBoundBoxSize();
            ScriptConst.Game.CalcGameArea(roadArea);
            RefreshAllImg();
        }

        /// <summary>
        /// The centre-to-centre step is RoadWidth plus maxIntervalX. With more than 4 tubes, a row
        /// holds rCount = ceil(Count/2) steps. If that row would exceed 960 minus the tubes' own
        /// widths, the overflow is taken out of the gap, shared evenly per tube. The gap is floored
        /// at 0, so the step never drops below RoadWidth.
        /// </summary>
        private int CalcRoadInterval()
        {
            int roadIntervalX = maxIntervalX + ScriptConst.RoadWidth;
            if (roadArray.Count > 4)
            {
                int rCount;
                //4个以上进行比较
                if (roadArray.Count % 2 == 0)
                {
                    rCount = roadArray.Count / 2;
                }
                else
                {
                    rCount = roadArray.Count / 2 + 1;
                }
                if (rCount * roadIntervalX > 960 - (ScriptConst.RoadWidth * rCount))
                {
                    int dValue = rCount * roadIntervalX - (960 - (ScriptConst.RoadWidth * rCount));
                    int gap = maxIntervalX - (dValue / rCount);
                    if (gap <= 0) gap = 0;
                    roadIntervalX = gap + ScriptConst.RoadWidth;
                }
            }

            return roadIntervalX;
        }
        
        /// <summary>
        /// Capped at 18 tubes; past that the call does nothing. The new tube is empty, and both the
        /// layout and the game area are recomputed.
        /// </summary>
        public void AddRoad()
        {
            if (roadArray.Count >= 18) return;
            CreateRoad("");
            RefreshRoadPos();
            CalcGameArea();
        }

        /// <summary>
        /// Reapplies every tube image and car image after the game area changes, recomputing car
        /// positions in between.
        /// </summary>
        private void RefreshAllImg()
        {
            for (int i = 0; i < roadArray.Count; i++)
            {
                RoadCom road = roadArray[i] as RoadCom;
                var img = road.Entity.GetCom(typeof(UGUIImageCom)) as UGUIImageCom;
                img.Refresh();
                road.RefreshCarPos();
                for (int j = 0; j < road.carArray.Count; j++)
                {
                    var carimg = (road.carArray[j] as CarCom).imgCom;
                    carimg.Refresh();
                }
            }
        }

        /// <summary>
        /// Respaces tubes horizontally only, keeping each Y from the last RefreshRoadPos. Spacing
        /// below RoadWidth is raised: to RoadWidth for up to 4 tubes, otherwise to RoadWidth +
        /// 50/RoadCount, so 10 tubes give RoadWidth + 5. The row split and centring follow ARowRoad
        /// and TwoRowRoad.
        /// </summary>
        public void RefreshRoad(float interval)
        {
            Log.Debug("-------------------->" + interval);
            if (interval < ScriptConst.RoadWidth)
            {
                if (RoadCount <= 4)
                {
                    interval = ScriptConst.RoadWidth;
                }
                else
                {
                    interval = ScriptConst.RoadWidth + (50f / RoadCount);
                }
            }
            Vector2 bgSize = new Vector2(960, 1280);
            for (int i = 0; i < roadArray.Count; i++)
            {
                RoadCom road = roadArray[i] as RoadCom;
                var img = road.Entity.GetCom(typeof(UGUIImageCom)) as UGUIImageCom;
                if (roadArray.Count <= 4)
                {
                    float middleCount = roadArray.Count / 2;
                    if (roadArray.Count % 2 == 0)
                    {
                        middleCount -= 0.5f;
                    }
                    img.Pos = new Vector2(interval * (i - middleCount) + bgSize.x / 2f, img.Pos.y);
                    // Car positions are refreshed here only in the one-row case.
                    road.RefreshCarPos();
                }
                else
                {
                    int topCount = 0;
                    if (roadArray.Count % 2 == 0)
                    {
                        topCount = roadArray.Count / 2;
                    }
                    else
                    {
                        topCount = roadArray.Count / 2 + 1;
                    }
                    if (i < topCount)
                    {
                        float middleCount = topCount / 2;
                        if (topCount % 2 == 0)
                        {
                            middleCount -= 0.5f;
                        }
                        img.Pos = new Vector2(interval * (i - middleCount) + bgSize.x / 2f, img.Pos.y);
                    }
                    else
                    {
                        int bottomCount = roadArray.Count - topCount;
                        float middleCount = topCount + (roadArray.Count - topCount) / 2;
                        if (bottomCount % 2 == 0)
                        {
                            middleCount -= 0.5f;
                        }
                        img.Pos = new Vector2(interval * (i - middleCount) + bgSize.x / 2f, img.Pos.y);
                    }
                }
                // Applies the same 4-unit left shift as the first layout, after the new X has
                // replaced the old one.
                img.Pos = img.Pos - new Vector2(4f, 0);
            }
        }

        /// <summary>
        /// Destroys every car and road entity by prefix, not only the ones in roadArray.
        /// </summary>
        public void OnDestroy()
        {
            GameEntity.DestroyWithPrefix(ScriptConst.PREFIX_CAR);
            GameEntity.DestroyWithPrefix(ScriptConst.PREFIX_ROAD);
        }
    }
}
