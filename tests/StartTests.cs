/*
 * Checks a new install's first boot: level 1 with its board, the privacy notice on top, one energy
 * charge taken and the server told. The bottles and balls are counted as Canvas children whose
 * names begin "road:" and "car:". The last assert checks the scene log line.
 */
using System.Linq;
using ELNEVAN.MagicalBallSort;
using UnityEngine;
using Xunit;

namespace MagicalBallSort.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewInstallStartsOnLevelOneWithItsBoardAndThePrivacyNotice()
        {
            using var game = new GameDriver().Boot();
            Assert.Equal("1", game.Page("MainPage").GetChild("txt_lv").asTextField.text);
            Assert.Equal("PrivacyPage", game.Top);
            Assert.StartsWith("Privacy policy. This game", game.Ui("list").asList.GetChildAt(0).asLabel.title);
            var canvas = GameObject.Find("Canvas").transform;
            var names = Enumerable.Range(0, canvas.childCount).Select(i => canvas.GetChild(i).name).ToList();
            Assert.Equal(2, names.Count(n => n.StartsWith("road:")));
            Assert.Equal(4, names.Count(n => n.StartsWith("car:")));
            var expend = ScriptConst.InitData.EnergyExpend;
            Assert.Equal(ScriptConst.InitData.EnergyLimit - expend, ScriptConst.User.UserData.Energy);
            // The server record starts from 10 power and must be lowered by the same energy
            // charge.
            Assert.Contains($"\"power\": \"{10 - expend}\"", game.ServerRecord);
            Assert.Contains("Change scene To GameScene", game.Output);
        }
    }
}
