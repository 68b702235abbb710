// Plain stand-in for the AppLovin MAX ad SDK (Nuts.PPA.Com.AppLovin); ad services are not rebuilt. An ad kind
// with no unit id fails to load; while an ad plays another answers false; else the ad "plays" for three simulated
// seconds and answers true. Start, end and failures are sent as PlayStart/PlayEnd/PlayFail/LoadFail@<class> on the
// entity, carrying "time" (Unix seconds) or "code".
using System;
using Mirage.Msg;
using Mirage.Unity.Core;
using Mirage.Unity.Entity;
using Mirage.Utils;

namespace Nuts.PPA.Com.AppLovin
{
    public class MaxSDKCom : IGameCom
    {
        public string InterUnitId { get; private set; }
        public string RewardUnitId { get; private set; }

        public void OnInit(GameEntity entity) { }

        public void Init(string sdkKey, string interUnitId, string rewardUnitId, string bannerUnitId)
        {
            InterUnitId = interUnitId;
            RewardUnitId = rewardUnitId;
            Console.WriteLine("[ad] MAX initialised");
        }

        public void ShowDebugger() => Console.WriteLine("[ad] MAX mediation debugger shown");

        public void OnDestroy() { }
    }

    public abstract class AdCom : IGameCom
    {
        private static AdCom playing;
        private GameEntity entity;

        public bool IsPlaying => playing == this;

        protected abstract string UnitId(MaxSDKCom sdk);

        public void OnInit(GameEntity entity) { this.entity = entity; }

        public void Play(Action<bool> callback)
        {
            var kind = GetType().Name;
            var sdk = entity.GetCom<MaxSDKCom>();
            if (string.IsNullOrEmpty(UnitId(sdk)))
            {
                entity.SendMsg(new MsgData("LoadFail@" + kind).SetData("code", 204));
                callback(false);
                return;
            }
            if (playing != null)
            {
                entity.SendMsg(new MsgData("PlayFail@" + kind).SetData("code", -23));
                callback(false);
                return;
            }
            playing = this;
            Console.WriteLine($"[ad] {kind} playing");
            entity.SendMsg(new MsgData("PlayStart@" + kind).SetData("time", TimeUtils.GetTimeStamp()));
            MirageEngine.DelayInvoke(3, () =>
            {
                playing = null;
                entity.SendMsg(new MsgData("PlayEnd@" + kind).SetData("time", TimeUtils.GetTimeStamp()));
                callback(true);
            });
        }

        public void OnDestroy() { }
    }

    public class RewardADCom : AdCom
    {
        protected override string UnitId(MaxSDKCom sdk) => sdk.RewardUnitId;
    }

    public class InterADCom : AdCom
    {
        protected override string UnitId(MaxSDKCom sdk) => sdk.InterUnitId;
    }
}
