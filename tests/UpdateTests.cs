/*
 * Checks the device update path. One driver's folder holds freshly built bundles and is served
 * through a file URI. An Android boot downloads them, restarts through the loading scene and plays
 * from the copies, which must match byte for byte. A second boot must start without a new
 * download.
 */
using System.IO;
using MagicalBallSort.HostStart;
using Mirage.Unity.Core;
using Xunit;

namespace MagicalBallSort.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void ADeviceStartDownloadsTheListedFilesRestartsAndPlaysFromThem()
        {
            using var served = new GameDriver();
            Host.BuildBundles(served.Data);
            // The trailing "/" makes the URI name a folder, so bundle names resolve inside it.
            var url = new System.Uri(served.Data + "/").AbsoluteUri;
            using var game = new GameDriver().Boot(Platform.Android, resUrl: url).Do("wait 1");
            Assert.Contains("Process : 1", game.Output);
            Assert.Matches(@"To InitScene[\s\S]*To LoadingScene[\s\S]*To InitScene[\s\S]*To GameScene", game.Output);
            foreach (var bundle in new[] { "_ui.res", "_common_data.res", "_data.res" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(served.Data, "magicalballsort" + bundle)), File.ReadAllBytes(Path.Combine(game.Data, "magicalballsort" + bundle)));
            game.Do("tap btn").Move(0, 1).Do("wait 1");
            Assert.Equal("ResultPage", game.Top);
            game.Boot(Platform.Android, resUrl: url);
            // Only output after the last InitScene is checked, so the first boot's log lines do
            // not count.
            Assert.DoesNotContain("Process : 0", game.Output.Substring(game.Output.LastIndexOf("To InitScene")));
            Assert.Equal("MainPage", game.Top);
        }
    }
}
