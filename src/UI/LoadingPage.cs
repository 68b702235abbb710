/*
 * Loading screen that takes its background from the Image sprite on the "loading" prefab and
 * exposes a progress bar from 0 to 100. SetProValue takes a fraction, so 0.5 animates the bar to
 * 50 over 0.2 seconds.
 */
using FairyGUI;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using Mirage.Sys;

namespace ELNEVAN.MagicalBallSort.UI
{


    public class LoadingPage : IDialog
    {
        private GProgressBar? pro;


        public void OnCreate(GComponent root)
        {
            // Uses Resources.Load, so the prefab must sit under a Resources folder and carry an
            // Image component.
            var image = (Image)((GameObject)Resources.Load("loading", typeof(GameObject))).GetComponent(typeof(Image));
            root.GetChild("bg").asLoader.texture = new NTexture(image.sprite);

            this.pro = root.GetChild("pro").asProgress;
            this.pro.max = 100;
            this.pro.min = 0;
            this.pro.value = 0;
        }


        public void OnDestroy()
        {

        }


        public void SetProValue(float value)
        {
            this.pro.TweenValue(value *100, 0.2f);
        }
    }

}
