/*
 * Defines the contract for dialogs: build from a FairyGUI root, then clean up.
 */
using FairyGUI;

namespace ELNEVAN.MagicalBallSort.UI
{
    /// <summary>
    /// 弹窗接口
    /// </summary>
    public interface IDialog
    {
        void OnCreate(GComponent root);
        void OnDestroy();
    }
}
