namespace ELNEVAN.MagicalBallSort.Utils
{
    /// <summary>
    /// Plain fields, one row of the level_data table. car holds the bottles split by '|', each a ','-list of
    /// colours from the bottom up; track is the number of bottles.
    /// </summary>
    public class LevelData
    {
        public int level;
        public int track;
        public string car;
    }
}
