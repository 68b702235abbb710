using Mirage.Data;
using Nuts.ELNEVAN.Game;

namespace ELNEVAN.MagicalBallSort.Utils
{
    /// <summary>
    /// The game's tables are CSV text assets read like the lang table: a description line, the column names, then
    /// one row per key.
    /// </summary>
    public static class DataUtils
    {
        private static CSVData Load(string name)
        {
            var csv = new CSVData(GameConst.Res.LoadText(name));
            csv.StartLine = 2;
            csv.ParseColumnName();
            return csv;
        }

        public static InitData GetInitData()
        {
            var csv = Load("init_data");
            var data = new InitData();
            foreach (var field in typeof(InitData).GetFields())
            {
                field.SetValue(data, int.Parse(csv.GetValue(field.Name, "value")));
            }
            return data;
        }

        public static int GetTotalLvs()
        {
            return Load("level_data").RowCount;
        }

        /// <summary>
        /// Levels past the last row take the rows again from the first, keeping their own number.
        /// </summary>
        public static LevelData LoadLevelData(int level)
        {
            var csv = Load("level_data");
            var row = (level - 1) % csv.RowCount;
            return new LevelData
            {
                level = level,
                track = int.Parse(csv.GetValue(row, "track")),
                car = csv.GetValue(row, "car")
            };
        }
    }
}
