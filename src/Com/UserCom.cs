/*
 * Holds the player's level, energy and gold, saves each to client storage, and reconciles them
 * with server data. OnInit seeds defaults and Init overwrites them with saved values. CheckData
 * later reads the free-energy count, energy, max level and source from GameServerUtils.ServerData.
 * While energy is below the cap, the component sits in ObjectBus: OnFrame counts remainRecoverTime
 * down and grants one energy at zero, and OfflineRecoverEnergy credits the time since the last
 * saved tick. Level, energy and gold changes send MSG_UserPropChange with the name, the new value
 * and the change.
 */
using System;
using Mirage.Msg;
using Mirage.Sys;
using Mirage.Unity.Core;
using Mirage.Unity.Entity;
using Mirage.Unity.Res;
using Mirage.Unity.UI;
using Mirage.Unity.Utils;
using Mirage.Utils;
using ELNEVAN.MagicalBallSort.UI;
using ELNEVAN.MagicalBallSort.Utils;
using Nuts.ELNEVAN.Game;
using Nuts.ELNEVAN.Loading;
using UnityEngine;
using Log = Mirage.Sys.Log;

namespace ELNEVAN.MagicalBallSort.Com {

    /// <summary>
    /// User Data Management
    /// </summary>
    public class UserCom : IGameCom, IOnFrame
    {
        public GameEntity Entity { get; private set; }

        public UserData UserData{ get; private set; }

        public const string MSG_UserPropChange = "PropChange@UserCom";

        public const string MSG_UserSourceChange = "SourceChange@UserCom";

        /// <summary>
        /// Remaining Recover Time Of Energy
        /// </summary>
        private int remainRecoverTime;

        /// <summary>
        /// This is the number of free energy rewards left. It is set from the server's freePower
        /// and lowered by ChangeFreePower.
        /// </summary>
        public int RemainRewardEnergyCount;

        /// <summary>
        /// This is energy before the most recent change. ChangeEnergy reads it to adjust the amount
        /// sent to the server.
        /// </summary>
        public int LastEnergy;

        public int RemainRecoverTime
        {
            get { return remainRecoverTime; }
        }

        public void OnInit(GameEntity entity)
        {
            Entity = entity;
            UserData = new UserData()
            {
                Level = 1,
                Energy = ScriptConst.InitData.EnergyLimit,
                Gold = ScriptConst.InitData.DefaultGold
            };
            LastEnergy = UserData.Energy;
            Init();
        }


        public void Init()
        {
            // The countdown starts at its full length, and OfflineRecoverEnergy may replace it.
            remainRecoverTime = ScriptConst.InitData.EnergyRecoverySpeed;
            var level = ClientUtils.GetString("ELNEVAN_MagicalBallSort_UserData", "level");
            if (!string.IsNullOrEmpty(level))
            {
                UserData.Level = int.Parse(level);
            }

            var energy = ClientUtils.GetString("ELNEVAN_MagicalBallSort_UserData", "energy");
            if (!string.IsNullOrEmpty(energy))
            {
                UserData.Energy = int.Parse(energy);
            }

            var gold = ClientUtils.GetString("ELNEVAN_MagicalBallSort_UserData", "gold");
            if (!string.IsNullOrEmpty(gold))
            {
                UserData.Gold = int.Parse(gold);
            }
            LastEnergy = UserData.Energy;
        }

        public void OfflineRecoverEnergy()
        {
            // Recovery stops one short of EnergyLimit. OnFrame and the clamp below use the same
            // cap.
            if (UserData.Energy < ScriptConst.InitData.EnergyLimit - 1)
            {
                var time = ClientUtils.GetString("ELNEVAN_MagicalBallSort_RemainTime", "RemainTime");
                if (string.IsNullOrEmpty(time))
                {
                    time = ScriptConst.InitData.EnergyRecoverySpeed.ToString();
                }
                var offlineTime = ClientUtils.GetString("ELNEVAN_MagicalBallSort_Time", "offlineTime");
                // With no saved tick, the timestamp becomes now, giving zero offline time.
                var timestamp = int.Parse(offlineTime ?? "0");
                if (timestamp == 0)
                {
                    timestamp = TimeUtils.GetTimeStamp();
                }
                var currentTime = TimeUtils.GetTimeStamp();
                var offlineTimestamp = currentTime - timestamp;
                var energyCount = 0;
                // Worked example with speed 300, a saved countdown of 100 and 800 offline: 700 is
                // left over, 700/300+1 gives 3 energy, and the countdown becomes 700%300 = 100.
                if (offlineTimestamp - int.Parse(time) >= 0)
                {
                    var remainTime = offlineTimestamp - int.Parse(time);
                    energyCount = remainTime / ScriptConst.InitData.EnergyRecoverySpeed + 1;//Energy
                    remainRecoverTime = remainTime % ScriptConst.InitData.EnergyRecoverySpeed;//Time
                }
                else
                {
                    // Too little time passed for one unit. For example, a saved countdown of 100
                    // with 40 offline leaves 60.
                    remainRecoverTime = int.Parse(time) - offlineTimestamp;
                }

                Log.Debug("Offline Recover Energy ：" + energyCount);

                // The total is clamped to land on EnergyLimit-1. For example, limit 30, energy 27
                // and 5 earned gives a change of 2.
                if (UserData.Energy + energyCount >= ScriptConst.InitData.EnergyLimit - 1)
                {
                    var changeValue = ScriptConst.InitData.EnergyLimit - 1 - UserData.Energy;
                    ChangeEnergy(changeValue, true);
                }
                else
                {
                    ChangeEnergy(energyCount, true);
                    // Below the cap, OnFrame continues from the countdown set above.
                    ObjectBus.Add(this);
                }
            }
        }

        public void CheckData()
        {
            CheckFreeEnergyData();
            CheckEnergyData();
            CheckMaxLevelData();
            CheckSourceData();
        }

        public void CheckFreeEnergyData()
        {
            if (!string.IsNullOrEmpty(GameServerUtils.ServerData.freePower))
            {
                RemainRewardEnergyCount = int.Parse(GameServerUtils.ServerData.freePower);
            }
        }

        public void CheckEnergyData()
        {
            if(!string.IsNullOrEmpty(GameServerUtils.ServerData.power))
            {
                var power = int.Parse(GameServerUtils.ServerData.power);
                // Only a differing value is copied. Nothing is sent, saved or passed to the server
                // here.
                if(power != UserData.Energy)
                {
                    LastEnergy = UserData.Energy; 
                    UserData.Energy = power;
                }
            }
        }

        public void CheckMaxLevelData()
        {
            if(!string.IsNullOrEmpty(GameServerUtils.ServerData.maxLevel))
            {
                var level = int.Parse(GameServerUtils.ServerData.maxLevel);
                // A differing maxLevel is set as the local level plus one. For example, maxLevel 7
                // makes Level 8 and saves it.
                if(level != UserData.Level)
                {
                    level++;
                    ChangeLevel(level);
                }
            }
        }

        public void CheckSourceData()
        {
            if(!string.IsNullOrEmpty(GameServerUtils.ServerData.source))
            {
                // A differing server source replaces the local one and tells MainPage, which shows the money
                // button for "AD".
                if(GameServerUtils.ServerData.source != ScriptConst.UserSource)
                {
                    // The new source is stored before the message goes out, so listeners read the
                    // updated ScriptConst.UserSource.
                    ScriptConst.UserSource = GameServerUtils.ServerData.source;
                    if (Entity != null)
                        Entity.SendMsg(new MsgData(MSG_UserSourceChange));
                }
            }
        }

        public void OnDestroy()
        {
            // This stops the energy countdown, and Entity is cleared so later changes send no
            // messages.
            ObjectBus.Remove(this);
            Entity = null;
        }

        /// <summary>
        /// Modify Level
        /// </summary>
        /// <param name="value"></param>
        public void ChangeLevel(int value)
        {
            UserData.Level = value;
            // Entity is null before OnInit and after OnDestroy, but the level is still saved.
            if (Entity != null) 
                Entity.SendMsg(new MsgData(MSG_UserPropChange).SetData("name", "Level").SetData("value", UserData.Level).SetData("change", value));
            
            ClientUtils.SetString("ELNEVAN_MagicalBallSort_UserData", "level", value.ToString());
        }
        /// <summary>
        /// Modify Energy
        /// </summary>
        /// <param name="value"></param>
        public void ChangeEnergy(int value, bool isFirst = false, System.Action callback = null)
        {
            // A zero change returns here, so no message, save or server call happens.
            if (value == 0) return;

            LastEnergy = UserData.Energy;
            // A result below -1 is dropped without notice, so energy can reach -1 but not lower.
            // LastEnergy has already been overwritten by then.
            if (UserData.Energy + value < -1)
            {
                return;
            }
            UserData.Energy += value;
            if (Entity != null)
                Entity.SendMsg(new MsgData(MSG_UserPropChange).SetData("name", "Energy").SetData("value", UserData.Energy).SetData("change", value));

            ClientUtils.SetString("ELNEVAN_MagicalBallSort_UserData", "energy", UserData.Energy.ToString());

            // Change Energy OnLine
            GameServerUtils.OnChangeEnergy(LastEnergy == -1 ? value - 1 : value, callback);

            // Any value under EnergyLimit restarts regeneration, and OnFrame leaves the bus again
            // at EnergyLimit-1.
            if (UserData.Energy < ScriptConst.InitData.EnergyLimit)
            {
                ObjectBus.Add(this);
            }
        }

        /// <summary>
        /// Modify The Gold
        /// </summary>
        /// <param name="value"></param>
        public bool ChangeGold(int value)
        {
            // Overspending shows a localized message and leaves gold unchanged. The false result
            // tells callers the purchase failed.
            if (UserData.Gold + value < 0)
            {
                PubUtils.ShowScrollMsg(ScriptConst.I18nM.GetString("coin_not_enough"));
                return false;
            }
            UserData.Gold += value;
            if (Entity != null)
                Entity.SendMsg(new MsgData(MSG_UserPropChange).SetData("name", "Gold").SetData("value", UserData.Gold).SetData("change", value));

            ClientUtils.SetString("ELNEVAN_MagicalBallSort_UserData", "gold", UserData.Gold.ToString());
            return true;
        }

        // For Wash Free-Energy Data
        public void ChangeFreePower()
        {
            // The local count and the server are both lowered by one.
            RemainRewardEnergyCount--;
            GameServerUtils.OnChangeFreePower(-1);
        }

        // Recover Energy
        public float OnFrame()
        {
            // At the cap, the countdown resets to full length and the component leaves ObjectBus,
            // returning -1; otherwise it returns 1.
            if (UserData.Energy >= ScriptConst.InitData.EnergyLimit - 1)
            {
                remainRecoverTime = ScriptConst.InitData.EnergyRecoverySpeed;
                ObjectBus.Remove(this);
                return -1;
            }

            // The counter drops one unit per call. OfflineRecoverEnergy compares the same counter
            // against timestamp differences, so both must use one unit.
            remainRecoverTime--;
            if (remainRecoverTime <= 0)
            {
                ChangeEnergy(1);
                // The countdown restarts after each granted energy, so energy is gained one unit
                // at a time.
                remainRecoverTime = ScriptConst.InitData.EnergyRecoverySpeed;
            }

            // Timestamp and countdown are saved on every tick so OfflineRecoverEnergy can resume
            // after a restart.
            ClientUtils.SetString("ELNEVAN_MagicalBallSort_Time", "offlineTime", TimeUtils.GetTimeStamp().ToString());

            ClientUtils.SetString("ELNEVAN_MagicalBallSort_RemainTime", "RemainTime", remainRecoverTime.ToString());

            return 1;
        }
    }
}
