/*
 * Fetches a JSON list of remote resources at startup and downloads the missing ones, showing
 * progress on the loading page. Each list entry becomes a DownloadResTask. Only tasks not already
 * done go into the shared static tasks, and any such task sets isUpdate. StartGame then reads
 * isUpdate to choose between InitScene and GameScene, and closes the loading page.
 */
using ELNEVAN.MagicalBallSort.UI;
using Mirage.Sys;
using Mirage.Unity.Res;
using Mirage.Unity.UI;
using Mirage.Unity.Utils;
using Nuts.ELNEVAN.Game;
using Nuts.ELNEVAN.Loading;
using SimpleJSON;
using UnityEngine.SceneManagement;

namespace ELNEVAN.MagicalBallSort.Action
{
    public static class LoadingAction
    {
        private static LoadingTasks tasks;
        private static bool isUpdate;

        public static void Init(LoadingPage loadingPage)
        {
            var resUrl = GameConst.ResURL + GameConst.Ver.Name + "_res.json";
            WebUtils.GetText(resUrl, r =>
            {
                // An empty or null reply is logged, and the game starts without downloading
                // anything.
                if (string.IsNullOrEmpty(r))
                {
                    Log.Error("Get file list eror : " + resUrl);
                    StartGame();
                    return;
                }

                // Get Check Files List
                var resList = JSON.Parse(r);
                // This early exit skips the reset of isUpdate below, so StartGame sees its
                // previous value.
                if (resList == null || resList.Count < 1)
                {
                    StartGame();
                    return;
                }

                tasks = new LoadingTasks();
                isUpdate = false;
                for (int i = 0; i < resList.Count; i++)
                {
                    var task = new DownloadResTask(new ResInfo(resList[i]));
                    if (!task.IsDone)
                    {
                        // One task that is not done is enough to send StartGame to InitScene
                        // instead of GameScene.
                        isUpdate = true;
                        tasks.Add(task);
                    }
                }

                // When nothing needs downloading, the bar is filled at once. Start is still
                // called, and its completion callback is what enters the game.
                if (tasks.IsDone)
                {
                    loadingPage.SetProValue(1);
                }
                // Download Resource
                tasks.Start(() =>
                {
                    loadingPage.SetProValue(1);
                    StartGame();
                }, r1 =>
                {
                    Log.Debug("Process : " + r1);
                    loadingPage.SetProValue(r1);
                });
            });

        }

        public static void StartGame()
        {
            // Dropping the task list lets a later Init build a fresh one.
            tasks = null;
            if (isUpdate)
                SceneManager.LoadScene("InitScene");
            else
                SceneManager.LoadScene("GameScene");

            // Closing the page here covers the normal path and both early exits in Init.
            ScriptConst.UIM.Close(typeof(LoadingPage));
        }
    }
}
