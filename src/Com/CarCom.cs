/*
 * Component for one car. Init draws the car's sprite as a UI image inside the game area, at a
 * given position and one cell in size. OnDestroy unhooks the move listeners and destroys the
 * owning entity.
 */
using Mirage;
using Mirage.Msg;
using Mirage.Unity.Entity;
using Mirage.Unity.UI;
using UnityEngine;
using Nuts.ELNEVAN.Game;
using ELNEVAN.MagicalBallSort.Utils;

namespace ELNEVAN.MagicalBallSort.Com
{
    public class CarCom : IGameCom
    {
        public string color = "";
        public GameEntity entity;
        public UGUIImageCom imgCom;

        private GameObject effect;

        public void OnInit(GameEntity entity)
        {
            this.entity = entity;
            this.entity.AddListener("MoveStart@UGUIObjMoveCom", OnMoveStart);
            this.entity.AddListener("MoveEnd@UGUIObjMoveCom", OnMoveEnd);
        }

        public void OnDestroy()
        {
            // The null check and the reset below make a second OnDestroy call do nothing; OnInit
            // must have run first for entity to be set.
            if (entity==null)return;
            entity.RemoveListener("MoveStart@UGUIObjMoveCom", OnMoveStart);
            entity.RemoveListener("MoveEnd@UGUIObjMoveCom", OnMoveEnd);
            entity.Destroy();
            entity = null;
        }

        public void Init(string name, Vector2 pos)
        {
            Sprite sprite = (Sprite) GameConst.Res.Load(name, typeof(Sprite));
            // GetOrNewCom reuses an image component the entity already has, so calling Init again
            // reconfigures that image rather than adding a second one.
            imgCom = (UGUIImageCom) entity.GetOrNewCom(typeof(UGUIImageCom));
            imgCom.Init(sprite, ScriptConst.Game.canvas, ScriptConst.Game.gameArea);
            // Raycasts are turned off so the car image does not take pointer input away from what
            // lies under it.
            imgCom.ImageCom.raycastTarget = false;
            imgCom.Pos = pos;
            imgCom.Size = new Vector2(ScriptConst.CellWidth, ScriptConst.CellHeight);
        }

        private void OnMoveStart(MsgData obj)
        {
        }

        private void OnMoveEnd(MsgData obj)
        {
        }
    }
}
