/*
 * Tests for energy and ads that boot a GameDriver, feed it steps such as taps, waits, pause and
 * resume, then check ScriptConst.User, HUD values, console output, the server record and the
 * server log. Each ad the stub plays lasts three simulated seconds, so the steps wait 4 before
 * they check a reward. Platform.iOS boots are used where the expected ad events are load or play
 * failures.
 */
using System;
using ELNEVAN.MagicalBallSort;
using ELNEVAN.MagicalBallSort.Com;
using Mirage.Unity.Core;
using Xunit;

namespace MagicalBallSort.Tests
{
    public class EnergyTests
    {
        /// <summary>
        /// Reads the static ScriptConst.User, so it always sees the game booted most recently.
        /// </summary>
        private static UserCom User => ScriptConst.User;
        /// <summary>
        /// Each saved: array holds triples of saved key, field and value, as in Remain,
        /// "RemainTime", "100".
        /// </summary>
        private const string Time = "ELNEVAN_MagicalBallSort_Time", Remain = "ELNEVAN_MagicalBallSort_RemainTime";

        [Fact]
        public void ALevelWonAtMinusOneEnergyNeedsTheFreeEnergyAd()
        {
            using (var game = new GameDriver().Returning(7, power: "", freePower: "1", energy: -1).Boot())
            {
                Assert.Equal(-1, User.UserData.Energy);
                Assert.Equal("0", game.Ui("label_energy").asProgress.value.ToString());
                game.Move(0, 1).Do("tap close");
                Assert.Equal("EnergyBuyPage", game.Top);
                // Four seconds covers the stub ad's three-second play before its callback reports
                // true.
                game.Do("tap btn", "wait 4");
                Assert.Equal(-1 + ScriptConst.InitData.WatchAdvEnergyReward, User.UserData.Energy);
                Assert.Equal(0, User.RemainRewardEnergyCount);
                Assert.Contains("\"freePower\": \"0\"", game.ServerRecord);
                Assert.Equal("ResultPage", game.Top);
            }
            // With freePower "0", the same tap shows a message instead of starting a reward ad,
            // and the page stays open.
            using (var game = new GameDriver().Returning(7, power: "", freePower: "0", energy: -1).Boot().Move(0, 1).Do("tap btn", "wait 4"))
            {
                Assert.Equal("No more free energy today", game.LastMessage);
                Assert.DoesNotContain("RewardADCom playing", game.Output);
                Assert.Equal("EnergyBuyPage", game.Top);
            }
        }

        [Fact]
        public void EnergyComesBackEachIntervalUpToOneBelowTheLimitAndTheHudFollows()
        {
            using var game = new GameDriver().Returning(3, power: "8", energy: 8).Boot();
            Assert.Equal(7, User.UserData.Energy);
            Assert.Equal("8", game.Ui("label_energy").asProgress.value.ToString());
            // After 1 s the countdown shows 04:58, and after 300 s in all one unit has come back,
            // so the interval is five minutes. The next 600 s bring energy up to EnergyLimit - 1,
            // and the countdown rests at 05:00.
            game.Do("wait 1");
            Assert.Equal("04:58", game.Ui("label_energy/txt_time").asTextField.text);
            game.Do("wait 299");
            Assert.Equal(8, User.UserData.Energy);
            Assert.Equal("9", game.Ui("label_energy").asProgress.value.ToString());
            game.Do("wait 600");
            Assert.Equal(ScriptConst.InitData.EnergyLimit - 1, User.UserData.Energy);
            Assert.Equal("05:00", game.Ui("label_energy/txt_time").asTextField.text);
        }

        [Theory]
        [InlineData(2, 6)]
        [InlineData(7, 9)]
        public void TheTimeAwayRefillsEnergyAndIsClippedBelowTheLimit(int energy, int refilled)
        {
            // 1050 s away is 100 + 3 × 300 + 50, which fits the four recovered units that the log
            // line expects.
            var away = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1050).ToString();
            using var game = new GameDriver().Returning(3, power: energy.ToString(), energy: energy, saved: new[] { Remain, "RemainTime", "100", Time, "offlineTime", away }).Boot();
            Assert.Contains("Offline Recover Energy ：4", game.Output);
            // The theory data expects energy + 4, clipped: 2 + 4 = 6, while 7 + 4 = 11 is cut to
            // 9. The assertion then subtracts EnergyExpend.
            Assert.Equal(refilled - ScriptConst.InitData.EnergyExpend, User.UserData.Energy);
            // The remaining recover time is checked only below the cap, and the range allows for
            // seconds lost during boot.
            if (refilled < 9) Assert.InRange(User.RemainRecoverTime, 48, 50);
        }

        [Fact]
        public void ChangeEnergyIgnoresZeroStopsAtMinusOneAndTellsTheServerOneLessWhenLeavingIt()
        {
            using var game = new GameDriver().Returning(3).Boot();
            var last = User.LastEnergy;
            // A zero change leaves LastEnergy as it was.
            User.ChangeEnergy(0);
            Assert.Equal(last, User.LastEnergy);
            // Trace: -9 and then -1 stop at energy -1 with LastEnergy 0. A further -1 keeps -1,
            // moves LastEnergy to -1 and writes power 0 to the server. Then +2 gives 1.
            User.ChangeEnergy(-9);
            User.ChangeEnergy(-1);
            Assert.Equal((-1, 0), (User.UserData.Energy, User.LastEnergy));
            User.ChangeEnergy(-1);
            Assert.Equal((-1, -1), (User.UserData.Energy, User.LastEnergy));
            Assert.Contains("\"power\": \"0\"", game.ServerRecord);
            User.ChangeEnergy(2);
            Assert.Equal(1, User.UserData.Energy);
            Assert.Contains("\"power\": \"1\"", game.ServerRecord);
        }

        [Fact]
        public void CoinBuyAdGrantsTheCoinsAndUndoesOrFailsAndStays()
        {
            // Saved gold is 5. The undo opens the coin buy page offering +10, and after the ad the
            // test expects gold 5, road 0 with 4 cars and MainPage on top.
            using (var game = new GameDriver().Returning(2, saved: new[] { "ELNEVAN_MagicalBallSort_UserData", "gold", "5" }).Boot().Move(0, 2).Do("tap btn_undo"))
            {
                Assert.Equal("+10", game.Ui("txt").asTextField.text);
                game.Do("tap btn", "wait 4");
                Assert.Equal(5, User.UserData.Gold);
                Assert.Equal(4, game.Road(0).carArray.Count);
                Assert.Equal("MainPage", game.Top);
            }
            // On iOS the reward ad fails: a message is shown, play_fail reaches the server log,
            // and the page stays until its close button is tapped.
            using (var game = new GameDriver().Returning(2, saved: new[] { "ELNEVAN_MagicalBallSort_UserData", "gold", "5" }).Boot(Platform.iOS).Move(0, 2).Do("tap btn_undo", "tap btn"))
            {
                Assert.Equal("The ad could not be played", game.LastMessage);
                Assert.Contains("ad.reward.play_fail code=", game.ServerLog);
                Assert.Equal("CoinBuyPage", game.Top);
                game.Do("tap bg/close");
                Assert.Equal("MainPage", game.Top);
            }
        }

        [Fact]
        public void EveryAdEventReachesTheServerLog()
        {
            using (var game = new GameDriver().Returning(5).Boot().Do("tap btn_path", "wait 4"))
            {
                // A played reward ad logs start before end, each with a numeric time.
                Assert.Matches(@"ad\.reward\.start time=\d+\n.*ad\.reward\.end time=\d+", game.ServerLog);
            }
            using (var game = new GameDriver().Returning(5).Boot(Platform.iOS).Do("tap btn_reset", "tap btn_path"))
            {
                // 204 is the code the AppLovin stub sends when an ad kind has no unit id.
                Assert.Contains("ad.inter.load_error code=204", game.ServerLog);
                Assert.Contains("ad.reward.load_error code=204", game.ServerLog);
            }
        }

        [Fact]
        public void PlayFailuresOfOnePageAreLoggedOnceWithinTwoSeconds()
        {
            using var game = new GameDriver().Returning(3).Boot();
            var log = ScriptConst.ADEntity.GetCom<ADLogCom>();
            object page = new object(), other = new object();
            // Page gets fails at 0 s, 0 s and 1 s and is logged once as ad.reward. Other gets
            // fails at 1 s and 3.1 s, which are more than two seconds apart, so ad.inter is logged
            // twice.
            log.SendLog_Play_Fail(page, 1);
            log.SendLog_Play_Fail(page, 1);
            game.Do("wait 1");
            log.SendLog_Play_Fail(page, 1);
            log.SendLog_Play_Fail(other, 2);
            game.Do("wait 2.1");
            log.SendLog_Play_Fail(other, 2);
            game.Do("wait 0.1");
            Assert.Equal(1, game.ServerLog.Split("ad.reward.play_fail").Length - 1);
            Assert.Equal(2, game.ServerLog.Split("ad.inter.play_fail").Length - 1);
        }

        [Fact]
        public void ReturningToTheForegroundPlaysAnInterstitialUnlessAnAdIsPlaying()
        {
            using var game = new GameDriver().Returning(5).Boot().Do("pause", "resume");
            Assert.Contains("[ad] InterADCom playing", game.Output);
            // The wait lets the first interstitial end. The resume then falls during the reward ad
            // from btn_path, so no second interstitial starts.
            game.Do("wait 4", "tap btn_path", "pause", "resume", "wait 4");
            Assert.Equal(1, game.Output.Split("InterADCom playing").Length - 1);
        }
    }
}
