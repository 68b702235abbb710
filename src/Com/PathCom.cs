/*
 * Animates one entity through a list of points, choosing each leg's duration by how many points
 * remain. SetPath must run before Play, since it resets index and caches the move and image
 * components that Move uses.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Mirage.Unity.UI;
using Mirage.Unity.Entity;



namespace ELNEVAN.MagicalBallSort.Com
{
    using Mirage.Msg;
    using static DG.Tweening.DOTween;

    /// <summary>
    /// Moves its entity through path points. Each step's completion callback advances index and
    /// calls Move again. After the last point it sends MSG_OnMoveFinish, which LevelOperationCom
    /// uses to run the win check.
    /// </summary>
    class PathCom : IGameCom
    {
        public const string MSG_OnTurnOff = "MSG_OnTurnOff@PathCom";
        public const string MSG_OnMoveFinish = "MSG_OnMoveFinish@PathCom";

        GameEntity entity;
        float speed;
        Vector2[] path;
        int index;
        UGUIObjMoveCom moveImg;
        UGUIImageCom imgCom;

        Sequence sequence;






        public void OnInit(GameEntity entity)
        {
            this.entity = entity;


        }



        public void SetPath(Vector2[] path, float speed)
        {
            this.index = 0;
            this.speed = speed;
            this.path = path;
            this.moveImg = (UGUIObjMoveCom)entity.GetOrNewCom(typeof(UGUIObjMoveCom));
            // GetCom rather than GetOrNewCom, so the entity needs an image component already for
            // the final squash tween.
            this.imgCom = (UGUIImageCom)entity.GetCom(typeof(UGUIImageCom));
        }

        public void Play()
        {
            Move();

        }


        private void Move()
        {
            // This check comes first, so an empty path sends the finish message at once.
            if (index == path.Length)
            {
                ScriptConst.Game.Entity.SendMsg(MSG_OnMoveFinish);
                return;
            }
            // Legs are timed by the number of points left: the last takes 0.5 s with a bounce,
            // sound and squash; the one before it 0.05 s; all earlier ones 0.1 s. A 4-point path
            // moves for 0.1 + 0.1 + 0.05 + 0.5 = 0.75 s.
            if (path.Length - index == 1)
            {
                moveImg.MoveTo(path[index], 0.5f, () =>
                {
                    index++;
                    Move();



                }, Ease.OutBounce);
                int timer = 0;
                DOTween.To(() => timer, (v) =>
                {
                    timer = v;
                }, 1, 0.2f).OnComplete(() =>
                {
                    ScriptConst.AudioM.PlaySound("sound_move_in");
                });
              


                int y = ScriptConst.CellHeight;
                sequence.Kill();
                sequence = DOTween.Sequence();
                sequence.Append(DOTween.To(() => imgCom.Height, (v) => { imgCom.Height = v; }, y, 0.16f));
                sequence.Append(DOTween.To(() => imgCom.Height, (v) => { imgCom.Height = v; }, y - 40, 0.048f));
                sequence.Append(DOTween.To(() => imgCom.Height, (v) => { imgCom.Height = v; }, y, 0.048f));

                sequence.Append(DOTween.To(() => imgCom.Height, (v) => { imgCom.Height = v; }, y, 0.064f));

                sequence.Append(DOTween.To(() => imgCom.Height, (v) => { imgCom.Height = v; }, y - 40, 0.048f));
                sequence.Append(DOTween.To(() => imgCom.Height, (v) => { imgCom.Height = v; }, y, 0.048f));

            }
            else if (path.Length - index == 2)
            {
                moveImg.MoveTo(path[index], 0.05f, () =>
                {
                    index++;
                    Move();



                }, Ease.Linear);
            }
            else
            {
                moveImg.MoveTo(path[index], 0.1f, () =>
                {
                    index++;
                    Move();



                }, Ease.Linear);
            }


        }
        /// <summary>
        /// Disposes of the whole entity this component belongs to and drops the reference.
        /// </summary>
        public void OnDestroy()
        {
            entity.Dispose();
            entity = null;
        }






    }
}
