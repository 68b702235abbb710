namespace ELNEVAN.MagicalBallSort.Utils
{
    /// <summary>
    /// Plain fields, filled by DataUtils from the init_data table.
    /// </summary>
    public class InitData
    {
        public int EnergyExpend;
        public int UndoOperationCoin;
        public int EnergyLimit;
        public int DefaultGold;
        public int EnergyRecoverySpeed;
        public int WatchAdvEnergyReward;
        public int TrackLimit;
    }
}
