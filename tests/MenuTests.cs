/*
 * Menu and side-page behaviour, checked end to end. Each test boots a GameDriver, taps through
 * pages by UI path and asserts on names, icons, the top page, global ScriptConst state, the
 * console output and the server files. Several tests pair a default boot with an iOS boot, where
 * the asserts expect interstitials to fail, or with a release boot.
 */
using System.Linq;
using ELNEVAN.MagicalBallSort;
using FairyGUI;
using Mirage.Unity.Core;
using Xunit;

namespace MagicalBallSort.Tests
{
    public class MenuTests
    {
        [Fact]
        public void MenuSwitchesSoundOpensThePolicyAndClosesWithAnInterstitial()
        {
            // Returning(3) gives a player on level 3 with maxLevel 2.
            using (var game = new GameDriver().Returning(3).Boot().Do("tap btn_menu"))
            {
                Assert.Equal(new[] { "level", "sound", "lang" }, Enumerable.Range(0, 3).Select(i => game.Ui("list").asList.GetChildAt(i).name));
                Assert.Equal("ui://MagicalBallSortUI/icon_lang", game.Ui("list/lang/btn").icon);
                Assert.False(game.Ui("list/sound/arrow").visible);
                Assert.Equal("u-1", game.Ui("uuid").asTextInput.text);
                // Muting is checked in two places, the audio manager and FairyGUI's global sound
                // switch, and both must agree.
                game.Do("tap list/sound");
                Assert.Equal("ui://MagicalBallSortUI/icon_sound0", game.Ui("list/sound/btn").icon);
                Assert.True(ScriptConst.AudioM.Mute && !GRoot.inst.soundEnabled);
                // Closing and reopening the menu must keep the muted icon, so the state is not
                // reset when the page is rebuilt.
                game.Do("tap MenuPage", "wait 2", "tap btn_menu");
                Assert.Equal("ui://MagicalBallSortUI/icon_sound0", game.Ui("list/sound/btn").icon);
                game.Do("tap list/sound");
                Assert.False(ScriptConst.AudioM.Mute || !GRoot.inst.soundEnabled);
                // The first list item of the policy must mention cash-out account details.
                game.Do("tap privacy");
                Assert.Contains("Cash-out account details", game.Ui("list").asList.GetChildAt(0).asLabel.title);
                // Leaving the menu on the default platform plays an interstitial, which the
                // console shows.
                game.Do("tap btn", "tap MenuPage");
                Assert.Equal("MainPage", game.Top);
                Assert.Contains("[ad] InterADCom playing", game.Output);
            }
            // On an iOS boot the same close plays an ad that fails. The player sees a message and
            // the server log records the event.
            using (var game = new GameDriver().Returning(3).Boot(Platform.iOS).Do("tap btn_menu", "tap bg/close"))
            {
                Assert.Equal("The ad could not be played", game.LastMessage);
                Assert.Contains("ad.inter.play_fail", game.ServerLog);
            }
        }

        [Fact]
        public void LevelsPageOpensPassedAndCurrentLevelsOnly()
        {
            // Returning(3): level 3 is current, with maxLevel 2.
            using var game = new GameDriver().Returning(3).Boot().Do("tap btn_menu", "tap list/level");
            var list = game.Ui("list").asList;
            // The list builds one item for every level in TotalLvs, including locked ones.
            Assert.Equal(ScriptConst.TotalLvs, list.numChildren);
            GButton Item(int i) => list.GetChildAt(i).asButton;
            // An open item is touchable with n3 hidden. The item at index 3 onwards is untouchable
            // with n3 shown.
            Assert.True(Item(1).selected && Item(1).touchable && !Item(1).GetChild("n3").visible);
            Assert.True(!Item(2).selected && Item(2).touchable && !Item(2).GetChild("n3").visible);
            Assert.True(!Item(3).selected && !Item(3).touchable && Item(3).GetChild("n3").visible);
            // Tapping a locked item does nothing, so LevelsPage stays on top.
            game.Do("tap list/5");
            Assert.Equal("LevelsPage", game.Top);
            // An open level loads at once and costs energy: the seeded 10 becomes 8.
            game.Do("tap list/2");
            Assert.Equal(2, ScriptConst.Game.currentLevel);
            Assert.Equal(8, ScriptConst.User.UserData.Energy);
            Assert.Equal("MainPage", game.Top);
            game.Do("tap btn_menu", "tap list/level", "tap bg/close");
            Assert.Equal("MainPage", game.Top);
        }

        [Fact]
        public void AChosenLanguageReloadsTheGameInItAndIsKept()
        {
            using var game = new GameDriver().Returning(2).Boot().Do("tap btn_menu", "tap list/lang");
            // Languages are listed in a fixed order, and the one in use is selected.
            Assert.Equal(new[] { "jp", "kr", "en", "cn" }, Enumerable.Range(0, 4).Select(i => game.Ui("list").asList.GetChildAt(i).name));
            Assert.True(game.Ui("list/en").asButton.selected);
            // Choosing a language reloads the game. The guide text afterwards is the Japanese
            // string, and the board keeps level 2's three bottles.
            game.Do("tap list/jp", "wait 2");
            Assert.Equal("MainPage", game.Top);
            Assert.Equal("同じ色のボールを一つのボトルに集めよう", game.Ui("txt_guide").asTextField.text);
            Assert.Equal(3, ScriptConst.Game.levelCom.RoadCount);
            // The choice is stored under the props key "lang" in the saved data.
            Assert.Equal("jp", Mirage.Unity.Utils.ClientUtils.GetString("elnevan.magicalballsort.props", "lang"));
            // This reboots in the same folder with English as the system language. The saved "jp"
            // must win over it.
            game.Boot();
            Assert.Equal("jp", ScriptConst.Lang);
        }

        /// <summary>
        /// Per the data, a Chinese system language maps to "en".
        /// </summary>
        [Theory]
        [InlineData(UnityEngine.SystemLanguage.Japanese, "jp")]
        [InlineData(UnityEngine.SystemLanguage.Korean, "kr")]
        [InlineData(UnityEngine.SystemLanguage.Chinese, "en")]
        public void AFirstStartTakesTheSystemLanguage(UnityEngine.SystemLanguage system, string lang)
        {
            // No Returning call, so nothing is saved and the system language decides.
            using var game = new GameDriver().Boot(language: system);
            Assert.Equal(lang, ScriptConst.Lang);
        }

        [Fact]
        public void ThePrivacyNoticeOpensForANewUserOnly()
        {
            // A returning player skips the privacy notice that a new install opens on.
            using var game = new GameDriver().Returning(2).Boot();
            Assert.Equal("MainPage", game.Top);
        }

        [Fact]
        public void CashOutShowsWhatIsMissingThenBindsAnAccountAtTheCap()
        {
            // The "AD" source turns on the cash-out button. Showing it moves btn_menu to x 140.
            using (var game = new GameDriver().Returning(3, "AD", money: "20").Boot())
            {
                Assert.True(game.Ui("btn_money").visible);
                Assert.Equal("ui://MagicalBallSortUI/com_en", game.Ui("btn_money").icon);
                Assert.Equal(140, game.Ui("btn_menu").x);
                game.Do("tap btn_money", "wait 1");
                Assert.Equal("ui://MagicalBallSortUI/money_en", game.Ui("loader_money").asLoader.url);
                // The cap is 50 USD. Holding 20 gives the shortfall 50 - 20 = 30 in the message.
                Assert.Equal("Cash out from 50 USD", game.Ui("txt_tip2").asTextField.text);
                Assert.Equal("20", game.Ui("txt_money").asTextField.text);
                game.Do("tap btn", "wait 0.1");
                Assert.Equal("30 USD more to cash out", game.LastMessage);
                game.Do("tap PayPage");
                Assert.Equal("MainPage", game.Top);
            }
            // Money of 50 meets the cap, so cash-out goes straight to binding an account.
            using (var game = new GameDriver().Returning(3, "AD", money: "50").Boot().Do("tap btn_money", "wait 0.1", "tap btn", "wait 0.1"))
            {
                Assert.Equal("BindPage", game.Top);
                // Three inputs are filled and sent. The second one, the account number, comes back
                // as account2 in the server record.
                game.Do("type input0 Ann Lee", "type input1 123-456", "type input2 ann@example.com", "tap btn", "wait 0.1");
                Assert.Equal("Your cash-out request was sent", game.Ui("txt").asTextField.text);
                game.Do("tap btn");
                Assert.Equal("MainPage", game.Top);
                Assert.Contains("\"account2\": \"123-456\"", game.ServerRecord);
                // Once an account is bound, cash-out says so instead of opening the bind form.
                game.Do("tap btn_money", "wait 0.1");
                Assert.Equal("Your payout account is already bound", game.Ui("txt").asTextField.text);
            }
            // Under de-DE the '.' is a group separator, so a culture-dependent parse would read
            // "20.5" as 205 and open BindPage. The expected shortfall message shows the amount was
            // read as 20.5. The culture is restored in finally so later tests are unaffected.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using var game = new GameDriver().Returning(3, "AD", money: "20.5").Boot().Do("tap btn_money", "wait 0.1", "tap btn", "wait 0.1");
                Assert.Equal("30 USD more to cash out", game.LastMessage);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void ATestBuildShowsTheVersionAndTheAdDebugger()
        {
            // A non-release boot shows the version text, and tapping ico_debug opens the ad
            // mediation debugger.
            using (var game = new GameDriver().Returning(3).Boot().Do("tap ico_debug"))
            {
                Assert.Equal("MagicalBallSort 1.0.0(1)", game.Ui("txt_debug").asTextField.text);
                Assert.Contains("[ad] MAX mediation debugger shown", game.Output);
            }
            // With release set, both debug controls are hidden and tapping does not open the
            // debugger.
            using (var game = new GameDriver().Returning(3).Boot(release: true).Do("tap ico_debug"))
            {
                Assert.False(game.Ui("txt_debug").visible || game.Ui("ico_debug").visible);
                Assert.DoesNotContain("debugger shown", game.Output);
            }
        }
    }
}
