// Replacement for the Nuts SDK's resource loading (Nuts.ELNEVAN.Loading): a file list entry, a download that is
// done when the file in the data folder has the listed md5, and a task list run one file after the other.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Mirage.Unity.Utils;
using Nuts.ELNEVAN.Game;
using SimpleJSON;

namespace Nuts.ELNEVAN.Loading
{
    public class ResInfo
    {
        public string name;
        public string md5;

        public ResInfo(JSONNode node)
        {
            name = node["name"];
            md5 = node["md5"];
        }
    }

    public class DownloadResTask
    {
        public ResInfo Info { get; }
        private string FilePath => Path.Combine(UnityEngine.Application.persistentDataPath, Info.name);

        public DownloadResTask(ResInfo info) { Info = info; }

        public bool IsDone => File.Exists(FilePath) &&
                              string.Equals(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(FilePath))), Info.md5, StringComparison.OrdinalIgnoreCase);

        /// <summary>Fetches GameConst.ResURL + name into the data folder.</summary>
        internal void Run(System.Action done) => WebUtils.Fetch(GameConst.ResURL + Info.name, bytes =>
        {
            if (bytes == null) Console.Error.WriteLine("Download failed: " + GameConst.ResURL + Info.name);
            else File.WriteAllBytes(FilePath, bytes);
            done();
        });
    }

    public class LoadingTasks
    {
        private readonly List<DownloadResTask> tasks = new List<DownloadResTask>();

        public void Add(DownloadResTask task) => tasks.Add(task);

        public bool IsDone => tasks.All(t => t.IsDone);

        /// <summary>Downloads each file in turn, reporting progress from 0 to 1, then calls onComplete.</summary>
        public void Start(System.Action onComplete, Action<float> onProgress)
        {
            var i = 0;
            void Next()
            {
                if (i == tasks.Count) { onComplete(); return; }
                tasks[i].Run(() =>
                {
                    i++;
                    onProgress(i / (float)tasks.Count);
                    Next();
                });
            }
            if (tasks.Count > 0) onProgress(0);
            Next();
        }
    }
}
