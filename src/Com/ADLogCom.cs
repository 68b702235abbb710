/*
 * Turns ad lifecycle messages into server log entries. OnInit subscribes eight handlers on the
 * shared ad entity: play start, play end, play fail and load fail, for both the reward and the
 * interstitial ad components. OnDestroy removes the same eight, so the two lists must stay paired.
 * Each handler reads one int from the message (time for start and end, code for failures) and
 * passes it to GameServerUtils.SendLog under its own key. SendLog_Play_Fail is a separate entry
 * point that throttles repeated play-fail reports for the same value.
 */
using Mirage.Msg;
using Mirage.Unity.Core;
using Mirage.Unity.Entity;
using Nuts.ELNEVAN.Game;
using ELNEVAN.MagicalBallSort.Utils;
using Mirage;
using ELNEVAN.MagicalBallSort.Com.Guide;

namespace ELNEVAN.MagicalBallSort.Com
{
    public class ADLogCom : IGameCom
    {
        /// <summary>
        /// These hold the value and the TotalTime of the last report that went through
        /// SendPlay_FailLog, and they drive the repeat filter in SendLog_Play_Fail.
        /// </summary>
        private object play_failObj;
        private double play_failTime;

        public void OnInit(GameEntity entity)
        {
            // The reward and interstitial components raise identically named events, so the
            // "@component" suffix is what keeps the eight subscriptions apart.
            ScriptConst.ADEntity.AddListener("PlayStart@RewardADCom", PlayStart_RewardAD);
            ScriptConst.ADEntity.AddListener("PlayEnd@RewardADCom", PlayEnd_RewardAD);
            ScriptConst.ADEntity.AddListener("PlayFail@RewardADCom", PlayFail_RewardAD);
            ScriptConst.ADEntity.AddListener("LoadFail@RewardADCom", LoadFail_RewardAD);

            ScriptConst.ADEntity.AddListener("PlayStart@InterADCom", PlayStart_InterAD);
            ScriptConst.ADEntity.AddListener("PlayEnd@InterADCom", PlayEnd_InterAD);
            ScriptConst.ADEntity.AddListener("PlayFail@InterADCom", PlayFail_InterAD);
            ScriptConst.ADEntity.AddListener("LoadFail@InterADCom", LoadFail_InterAD);
        }


        public void OnDestroy()
        {
            ScriptConst.ADEntity.RemoveListener("PlayStart@RewardADCom", PlayStart_RewardAD);
            ScriptConst.ADEntity.RemoveListener("PlayEnd@RewardADCom", PlayEnd_RewardAD);
            ScriptConst.ADEntity.RemoveListener("PlayFail@RewardADCom", PlayFail_RewardAD);
            ScriptConst.ADEntity.RemoveListener("LoadFail@RewardADCom", LoadFail_RewardAD);
            ScriptConst.ADEntity.RemoveListener("PlayStart@InterADCom", PlayStart_InterAD);
            ScriptConst.ADEntity.RemoveListener("PlayEnd@InterADCom", PlayEnd_InterAD);
            ScriptConst.ADEntity.RemoveListener("PlayFail@InterADCom", PlayFail_InterAD);
            ScriptConst.ADEntity.RemoveListener("LoadFail@InterADCom", LoadFail_InterAD);
        }


        private void PlayStart_RewardAD(MsgData obj)
        {
            // The value is sent raw in the form "time=<n>"; the failure handlers below use
            // "code=<n>" the same way.
            int time = obj.GetInt("time");
            GameServerUtils.SendLog("ad.reward.start", "time=" + time);
        }

        private void PlayEnd_RewardAD(MsgData obj)
        {
            int time = obj.GetInt("time");
            GameServerUtils.SendLog("ad.reward.end", "time=" + time);
        }

        private void PlayFail_RewardAD(MsgData obj)
        {
            int code = obj.GetInt("code");
            GameServerUtils.SendLog("ad.reward.fail", "code=" + code);
        }

        private void LoadFail_RewardAD(MsgData obj)
        {
            int code = obj.GetInt("code");
            GameServerUtils.SendLog("ad.reward.load_error", "code=" + code);
        }

        private void PlayStart_InterAD(MsgData obj)
        {
            int time = obj.GetInt("time");
            GameServerUtils.SendLog("ad.inter.start", "time=" + time);
        }

        private void PlayEnd_InterAD(MsgData obj)
        {
            int time = obj.GetInt("time");
            GameServerUtils.SendLog("ad.inter.end", "time=" + time);
        }

        private void PlayFail_InterAD(MsgData obj)
        {
            int code = obj.GetInt("code");
            GameServerUtils.SendLog("ad.inter.fail", "code=" + code);
        }

        private void LoadFail_InterAD(MsgData obj)
        {
            int code = obj.GetInt("code");
            GameServerUtils.SendLog("ad.inter.load_error", "code=" + code);
        }

        /// <summary>
        /// Logs a play failure unless it repeats the last reported value within 2 of
        /// MirageEngine.TotalTime. The static Equals compares by value and handles null. Example:
        /// the same code at 10.0 and again at 11.5 is logged once, because the second gap is 1.5;
        /// at 12.5 the gap is 2.5 and it is logged again. A different code is logged at once. A
        /// null obj leaves play_failObj null, so null failures are never filtered.
        /// </summary>
        public void SendLog_Play_Fail(object obj, int type)
        {
            if (play_failObj == null)
            {
                SendPlay_FailLog(obj, type);
                return;
            }
            if (Equals(play_failObj, obj))
            {
                if ((MirageEngine.TotalTime - play_failTime )< 2) return;
                SendPlay_FailLog(obj, type);
                return;
            }
            SendPlay_FailLog(obj, type);
        }

        /// <summary>
        /// Records obj and the current time before logging, so the filter measures from the last
        /// report sent. Type 1 is logged as a reward failure and type 2 as an interstitial one. Any
        /// other type still updates the stored state but sends nothing.
        /// </summary>
        private void SendPlay_FailLog(object obj, int type)
        {
            play_failObj = obj;
            play_failTime = MirageEngine.TotalTime;
            switch (type)
            {
                case 1:
                    GameServerUtils.SendLog("ad.reward.play_fail", "code=" + play_failObj + ",time=" + play_failTime);
                    break;
                case 2:
                    GameServerUtils.SendLog("ad.inter.play_fail", "code=" + play_failObj + ",time=" + play_failTime);
                    break;
            }
        }
    }
}
