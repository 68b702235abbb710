/*
 * Gameplay checks on a live board. Tests move balls through GameDriver taps and read the bottle
 * components directly. They assert on ball positions and colours, rewards, energy and gold, the
 * server record and the guide state. Two tests work without the game: one uses a local ICommand
 * that records its undo order to test the move history cap, and one calls AddRoad directly to
 * check layout.
 */
using System.Collections.Generic;
using System.Linq;
using ELNEVAN.MagicalBallSort;
using ELNEVAN.MagicalBallSort.Com;
using ELNEVAN.MagicalBallSort.Command;
using Mirage.Unity.Core;
using Mirage.Unity.UI;
using Xunit;

namespace MagicalBallSort.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// These are read from the global user data on each use, so they show whatever game was
        /// booted last.
        /// </summary>
        private static int Gold => ScriptConst.User.UserData.Gold;
        private static int Energy => ScriptConst.User.UserData.Energy;

        [Fact]
        public void PlayingLevelOneWinsReportsTheLevelAndOpensTheNext()
        {
            // A new install opens on the privacy notice, and the first "tap btn" leaves it so
            // level 1 is playable.
            using var game = new GameDriver().Boot().Do("tap btn");
            // Keeps a reference to the ball now, since carArray changes once the ball moves.
            var ball = (CarCom)game.Road(0).carArray[0];
            game.Tap(0);
            // A lifted ball sits at its bottle image position plus popPos.
            Assert.Equal(game.Road(0).roadImg.Pos + game.Road(0).popPos, game.BallPos(ball));
            // Waits 0.8 seconds instead of Move's full second, so the finish effect can be seen
            // before the result page replaces it.
            game.Do($"tap {game.Road(1).Entity.Name}", "wait 0.8");
            Assert.Equal(new[] { "red", "red", "red", "red" }, game.Colours(1));
            // The landed ball sits a fixed offset below its target bottle's image.
            Assert.Equal(game.Road(1).roadImg.Pos + new UnityEngine.Vector2(0, -152), game.BallPos(ball));
            Assert.Contains("sprite=effect_finish", Host());
            game.Do("wait 0.5");
            Assert.Equal("ResultPage", game.Top);
            Assert.Contains("sprite=effect_win", Host());
            // Two seconds later the +10 reward is shown and the money transition has played 6
            // times.
            game.Do("wait 2");
            Assert.Equal("+10", game.Ui("txt_money").asTextField.text);
            Assert.Equal(6, game.Page("MainPage").GetTransition("tt_money").playCount);
            Assert.Contains("\"maxLevel\": \"1\"", game.ServerRecord);
            game.Do("tap btn");
            Assert.Equal("2", game.Page("MainPage").GetChild("txt_lv").asTextField.text);
            Assert.Equal(8, Energy);
            // The new level is written to the saved UserData section as well.
            Assert.Equal("2", Mirage.Unity.Utils.ClientUtils.GetString("ELNEVAN_MagicalBallSort_UserData", "level"));
        }

        private static string Host() => MagicalBallSort.HostStart.Host.Show();

        [Fact]
        public void AboveLevelThreeTheReportWaitsForAnInterstitialAndAFailedOneLogs()
        {
            // At level 7 the win plays an interstitial first. One second after the move, maxLevel
            // is still 6 (level 7 minus one). Three seconds later it has been reported as 7.
            using (var game = new GameDriver().Returning(7).Boot().Move(0, 1).Do("wait 1"))
            {
                Assert.Contains("[ad] InterADCom playing", game.Output);
                Assert.Contains("\"maxLevel\": \"6\"", game.ServerRecord);
                game.Do("wait 3");
                Assert.Contains("\"maxLevel\": \"7\"", game.ServerRecord);
                Assert.Equal("+10", game.Ui("txt_money").asTextField.text);
            }
            // On iOS the interstitial fails. The failure is logged with a code and maxLevel stays
            // at 6, so no report is made.
            using (var game = new GameDriver().Returning(7).Boot(Platform.iOS).Move(0, 1).Do("wait 1"))
            {
                Assert.Equal("The ad could not be played", game.LastMessage);
                Assert.Contains("ad.inter.play_fail code=", game.ServerLog);
                Assert.Contains("\"maxLevel\": \"6\"", game.ServerRecord);
            }
        }

        [Fact]
        public void UndoCostsMoreEachTimeAndOpensCoinBuyWhenShort()
        {
            // Undo with no history only shows a message, and gold stays at its starting 30.
            using var game = new GameDriver().Returning(2).Boot().Do("tap btn_undo");
            Assert.Equal("There is no move to undo", game.LastMessage);
            Assert.Equal(30, Gold);
            // After three moves the first undo costs 10, leaving 20. The undo_coin button then
            // costs 20, leaving 0. The next undo cannot be paid and opens CoinBuyPage offering
            // +30.
            game.Move(0, 2).Move(0, 2).Move(1, 0).Do("tap btn_undo", "wait 1");
            Assert.Equal("10 coins spent", game.LastMessage);
            Assert.Equal(new[] { "blue", "blue", "red", "red" }, game.Colours(1));
            game.Do("tap undo_coin", "wait 1");
            Assert.Equal(0, Gold);
            Assert.Equal(new[] { "red", "red", "blue" }, game.Colours(0));
            game.Do("tap btn_undo");
            Assert.Equal("Not enough coins", game.LastMessage);
            Assert.Equal("CoinBuyPage", game.Top);
            Assert.Equal("+30", game.Ui("txt").asTextField.text);
        }

        [Fact]
        public void ResetReopensTheLevelWithoutAnEnergyChargeAfterAnInterstitial()
        {
            // Reset after a move puts level 2's first bottle back to its starting colours. Energy
            // reads 9 afterwards.
            using (var game = new GameDriver().Returning(2).Boot().Move(0, 2).Do("tap btn_reset", "wait 4"))
            {
                Assert.Equal(new[] { "red", "red", "blue", "blue" }, game.Colours(0));
                Assert.Equal(9, Energy);
                Assert.Equal("The level was reset", game.LastMessage);
            }
            // If the iOS reset video fails, the board keeps the moved state, with three balls in
            // bottle 0.
            using (var game = new GameDriver().Returning(2).Boot(Platform.iOS).Move(0, 2).Do("tap reset_video", "wait 4"))
            {
                Assert.Equal("The ad could not be played", game.LastMessage);
                Assert.Contains("ad.inter.play_fail", game.ServerLog);
                Assert.Equal(new[] { "red", "red", "blue" }, game.Colours(0));
            }
        }

        [Fact]
        public void AddingBottlesLaysTheBoardOutAgainUpToTheTrackLimit()
        {
            // Level 5 starts with four bottles. Adding a fifth moves bottle 4 to a different row.
            using var game = new GameDriver().Returning(5).Boot();
            Assert.Equal(4, ScriptConst.Game.levelCom.RoadCount);
            game.Do("tap btn_path", "wait 4");
            Assert.Equal(5, ScriptConst.Game.levelCom.RoadCount);
            Assert.NotEqual(game.Road(0).roadImg.Pos.y, game.Road(4).roadImg.Pos.y);
            Assert.False(game.Ui("btn_path").grayed);
            // The video button fills the board up to TrackLimit, after which both add buttons are
            // greyed.
            game.Do("tap path_video", "wait 4");
            Assert.Equal(ScriptConst.InitData.TrackLimit, ScriptConst.Game.levelCom.RoadCount);
            Assert.True(game.Ui("btn_path").grayed && game.Ui("path_video").grayed);
            game.Do("tap btn_path", "wait 4");
            Assert.Equal("No more bottles can be added", game.LastMessage);
            // Splitting on the marker gives one more piece than there are matches. Two matches
            // show that btn_path and path_video each played a rewarded ad and the refused third
            // tap played none.
            Assert.Equal(2, game.Output.Split("[ad] RewardADCom playing").Length - 1);
        }

        [Fact]
        public void GuidesLeadLevelOneAndPointAtTheMoneyAndBottleButtons()
        {
            // On level 1 the hand guide (object "guide:6") allows only bottle 0 to be tapped
            // first. Tapping bottle 1 lifts nothing. Once a ball is lifted, only bottle 1 accepts
            // it, and the guide text changes.
            using (var game = new GameDriver().Boot().Do("tap btn"))
            {
                var hand = UnityEngine.GameObject.Find("guide:6");
                Assert.NotNull(hand);
                Assert.False(game.Road(1).IsCanClick);
                game.Tap(1);
                Assert.Null(ScriptConst.Game.levelOperation.popRoad);
                game.Tap(0);
                Assert.Null(UnityEngine.GameObject.Find("guide:6"));
                Assert.True(game.Road(1).IsCanClick && !game.Road(0).IsCanClick);
                Assert.Equal("Tap a bottle with the same colour to drop it", game.Ui("txt_guide").asTextField.text);
                game.Tap(1);
                Assert.DoesNotContain("sprite=guide ", Host());
            }
            // With the "AD" source on level 2, the guide lines up with btn_money.
            using (var game = new GameDriver().Returning(2, "AD").Boot())
            {
                Assert.True(game.Ui("txt_guide").visible);
                Assert.Equal(game.Ui("btn_money").x, game.Ui("com_guide").x);
            }
            // On level 5 the guide points at btn_path and is removed once a bottle is added.
            using (var game = new GameDriver().Returning(5).Boot())
            {
                Assert.Equal("Stuck? Add a bottle", game.Ui("txt_guide").asTextField.text);
                Assert.Equal(game.Ui("btn_path").x, game.Ui("com_guide").x);
                game.Do("tap btn_path", "wait 4");
                Assert.Null(game.Ui("com_guide"));
            }
            // Level 3 has no guide.
            using (var game = new GameDriver().Returning(3).Boot())
            {
                Assert.False(game.Ui("txt_guide").visible);
            }
        }

        [Fact]
        public void BottleTapsLiftPutBackSwapAndIgnoreAnEmptyBottle()
        {
            using var game = new GameDriver().Returning(2).Boot();
            var op = ScriptConst.Game.levelOperation;
            // Bottle 2 starts empty on level 2, so tapping it lifts nothing.
            game.Tap(2);
            Assert.Null(op.popRoad);
            // Tapping the same bottle twice lifts then drops its ball, and bottle 0 still holds
            // four.
            game.Tap(0).Tap(0);
            Assert.Null(op.popRoad);
            Assert.Equal(4, game.Road(0).carArray.Count);
            // Tapping another bottle whose top colour differs moves the lift to it. Bottle 1's red
            // ball is now up, and bottle 0 is untouched.
            game.Tap(0).Tap(1);
            Assert.Same(game.Road(1), op.popRoad);
            Assert.Equal("red", op.popCar.color);
            Assert.Equal(4, game.Road(0).carArray.Count);
            // This empties bottle 1's two reds into bottle 2, then lifts a blue from bottle 1 and
            // taps bottle 0, which shifts the lift to bottle 0.
            game.Tap(1).Move(1, 2).Move(1, 2).Tap(1).Tap(0);
            Assert.Same(game.Road(0), op.popRoad);
            Assert.Equal(new[] { "blue", "blue" }, game.Colours(1));
        }

        [Fact]
        public void ABottleCountsAsSortedOnlyEmptyOrFullOfOneColour()
        {
            using var game = new GameDriver().Boot();
            // At the start of level 1 both bottles hold mixed balls. After the winning move, one
            // is empty and one is full of one colour, and both count as sorted.
            Assert.False(game.Road(0).CheckCarWhetherSame());
            Assert.False(game.Road(1).CheckCarWhetherSame());
            game.Do("tap btn").Move(0, 1);
            Assert.True(game.Road(0).CheckCarWhetherSame());
            Assert.True(game.Road(1).CheckCarWhetherSame());
            // This driver opens while the first is still in scope, so it captures the first buffer
            // as its "old" console. The boot also replaces the shared game, and disposal in
            // reverse order restores the console correctly.
            using var mixed = new GameDriver().Returning(2).Boot();
            Assert.False(mixed.Road(0).CheckCarWhetherSame());
        }

        /// <summary>
        /// A no-op command that appends its Id to a shared log when undone, so the undo order can
        /// be read back.
        /// </summary>
        private class Recorded : ICommand
        {
            public int Id;
            public List<int> Log;
            public void Execute() { }
            public void Undo() => Log.Add(Id);
        }

        [Fact]
        public void CommandManagerKeepsTheLastTenMovesAndUndoesNewestFirst()
        {
            var log = new List<int>();
            var manager = new CommandManager();
            // Twelve commands go in and only ten are kept, so 1 and 2 are dropped. Eleven undos
            // run, and the last one finds nothing. The log reads 12 down to 3.
            for (var i = 1; i <= 12; i++) manager.ExecuteCommand(new Recorded { Id = i, Log = log });
            Assert.Equal(10, manager.GetCommandCount());
            for (var i = 0; i < 11; i++) manager.Undo();
            Assert.Equal(Enumerable.Range(3, 10).Reverse(), log);
        }

        [Fact]
        public void LevelLayoutIsOneRowUpToFourTwoRowsAboveAndAtMostEighteen()
        {
            using var game = new GameDriver().Returning(5).Boot();
            var level = ScriptConst.Game.levelCom;
            Assert.Single(Enumerable.Range(0, 4).Select(i => game.Road(i).roadImg.Pos.y).Distinct());
            // AddRoad is called directly, skipping the ad, to test layout alone.
            level.AddRoad();
            var ys = Enumerable.Range(0, 5).Select(i => game.Road(i).roadImg.Pos.y).ToArray();
            // With five bottles, three sit in row 1 and two in row 2, as the y values and col
            // show.
            Assert.Equal(new[] { 303f, 303f, 303f, 977f, 977f }, ys);
            Assert.Equal(new[] { 1, 1, 1, 2, 2 }, Enumerable.Range(0, 5).Select(i => game.Road(i).col));
            // Twenty more adds stop at 18 bottles.
            for (var i = 0; i < 20; i++) level.AddRoad();
            Assert.Equal(18, level.RoadCount);
        }
    }
}
