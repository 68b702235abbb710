/*
 * Sets up the global resource manager and the FairyGUI package for the current version. In the
 * editor both come from loose data folders; on devices they come from asset bundle files in the
 * client data path. After either branch, the shared button click sound is loaded through the new
 * manager.
 */
using Nuts.ELNEVAN.Game;
using FairyGUI;
using Mirage.Unity.Core;
using Mirage.Unity.Res;
using Mirage.Unity.Res.Source;
using Mirage.Unity.Utils;
using UnityEngine;

namespace ELNEVAN.MagicalBallSort.Action
{
    public class AssetAction
    {
        public static void LoadAsset()
        {
            // Editor loads read the versioned data folder and the common folder directly, with no
            // bundles involved.
            if (MirageEngine.Platform == Platform.Editor)
            {
                GameConst.Res = new ResManager(new DevelopAssetSource(new[]
                {
                    "Assets/Data/" + GameConst.Ver.Resource,
                    "Assets/Data/common"
                }));

                UIPackage.AddPackage("Assets/Data/" + GameConst.Ver.Resource + "/ui/" + ScriptConst.UIPackageName);
            }
            else
            {
                // Unity refuses to load a bundle that is already loaded, so every bundle is
                // unloaded first, together with its loaded objects. This lets a repeat call open
                // the same files again.
                AssetBundle.UnloadAllAssetBundles(true);
                var ui = AssetBundle.LoadFromFile(ClientUtils.CientDataPath(GameConst.Ver.Name.ToLower() + "_ui.res"));
                UIPackage.AddPackage(ui);
                var mgr = new AssetBundleSource();
                mgr.AddAssetBundle(GameConst.Ver.Name.ToLower() + "_common_data", AssetBundle.LoadFromFile(ClientUtils.CientDataPath(GameConst.Ver.Name.ToLower() + "_common_data.res")));
                mgr.AddAssetBundle(GameConst.Ver.Name.ToLower() + "_data", AssetBundle.LoadFromFile(ClientUtils.CientDataPath(GameConst.Ver.Name.ToLower() + "_data.res")));

                // The UI bundle is also registered with the bundle source, so ResManager can load
                // assets from it as well as from the two data bundles.
                mgr.AddAssetBundle(GameConst.Ver.Name.ToLower() + "_ui", ui);
                GameConst.Res = new ResManager(mgr);
            }

            // This runs after GameConst.Res is set in either branch, so the sound comes from
            // whichever source was chosen.
            UIConfig.buttonSound = new NAudioClip((AudioClip)GameConst.Res.Load("button_click", typeof(AudioClip)));
        }
    }
}
