// Replacement for the Mirage framework's UGUI board components (Mirage.Unity.UI, Mirage.Unity): images under the
// Canvas placed in a 960x1280 design area mapped onto the canvas through a GameArea, moves, taps and bounds.
using DG.Tweening;
using Mirage.Unity.Entity;
using UnityEngine;
using UnityEngine.UI;

namespace Mirage.Unity
{
    public static class UnityExtensions
    {
        public static RectTransform ToRectTransform(this Transform transform) => transform as RectTransform;
    }
}

namespace Mirage.Unity.UI
{
    /// <summary>
    /// Maps the design area (DstRect, y down) onto a canvas rectangle (SrcRect, canvas units, y up).
    /// </summary>
    public class GameArea
    {
        public Rect SrcRect;
        public Rect DstRect;

        public GameArea(Rect srcRect, Rect dstRect)
        {
            SrcRect = srcRect;
            DstRect = dstRect;
        }

        public Vector2 ToCanvas(Vector2 pos) => new Vector2(
            SrcRect.x + (pos.x - DstRect.x) / DstRect.width * SrcRect.width,
            SrcRect.yMax - (pos.y - DstRect.y) / DstRect.height * SrcRect.height);

        public Vector2 ToCanvasSize(Vector2 size) => new Vector2(size.x * SrcRect.width / DstRect.width, size.y * SrcRect.height / DstRect.height);
    }

    /// <summary>An Image on its own GameObject (named after the entity) under the canvas.</summary>
    public class UGUIImageCom : IGameCom
    {
        private GameEntity entity;
        private GameArea area;
        private Vector2 pos;
        private Vector2 size = new Vector2(100, 100);

        public Image ImageCom { get; private set; }
        public Transform Transform => ImageCom?.transform;

        public void OnInit(GameEntity entity) { this.entity = entity; }

        public void Init(Sprite sprite, Canvas canvas, GameArea gameArea)
        {
            var go = new GameObject(entity.Name ?? "image");
            go.transform.SetParent(canvas.transform);
            ImageCom = (Image)go.AddComponent(typeof(Image));
            ImageCom.sprite = sprite;
            area = gameArea;
            Refresh();
        }

        /// <summary>Position in the design area (canvas units when there is no GameArea).</summary>
        public Vector2 Pos { get => pos; set { pos = value; Refresh(); } }
        public Vector2 Size { get => size; set { size = value; Refresh(); } }
        public float Y { get => pos.y; set { pos.y = value; Refresh(); } }
        public float Height { get => size.y; set { size.y = value; Refresh(); } }

        /// <summary>Applies Pos and Size to the image through the current GameArea.</summary>
        public void Refresh()
        {
            if (ImageCom == null) return;
            ImageCom.rectTransform.anchoredPosition = area == null ? pos : area.ToCanvas(pos);
            ImageCom.rectTransform.sizeDelta = area == null ? size : area.ToCanvasSize(size);
        }

        public void OnDestroy()
        {
            if (ImageCom != null) Object.Destroy(ImageCom.gameObject);
        }
    }

    public class UGUIObjMoveCom : IGameCom
    {
        private GameEntity entity;
        private Tween tween;

        public void OnInit(GameEntity entity) { this.entity = entity; }

        /// <summary>Tweens the entity's image Pos to `to`, then sends MoveEnd and calls onDone.</summary>
        public void MoveTo(Vector2 to, float seconds, System.Action onDone, Ease ease)
        {
            var img = entity.GetCom<UGUIImageCom>();
            var start = img.Pos;
            tween.Kill();
            entity.SendMsg("MoveStart@UGUIObjMoveCom");
            tween = DOTween.Custom(seconds, () => start = img.Pos, t => img.Pos = Vector2.Lerp(start, to, t), ease).OnComplete(() =>
            {
                entity.SendMsg("MoveEnd@UGUIObjMoveCom");
                onDone?.Invoke();
            });
        }

        public void OnDestroy() => tween.Kill();
    }

    /// <summary>Sends Click on its entity when its image, with raycastTarget on, is tapped.</summary>
    public class UGUIEventCom : IGameCom
    {
        public const string Click = "Click@UGUIEventCom";

        public void OnInit(GameEntity entity)
        {
            var img = entity.GetCom<UGUIImageCom>()?.ImageCom;
            if (img != null) img.onClick = () => entity.SendMsg(Click);
        }

        public void OnDestroy() { }
    }

    public class BoundBoxCom : IGameCom
    {
        public Rect Rect;

        public void OnInit(GameEntity entity) { }

        /// <summary>Grows Rect to hold r (an empty Rect becomes r).</summary>
        public void Add(Rect r)
        {
            if (Rect.width == 0 && Rect.height == 0) { Rect = r; return; }
            float x = System.Math.Min(Rect.x, r.x), y = System.Math.Min(Rect.y, r.y);
            Rect = new Rect(x, y, System.Math.Max(Rect.xMax, r.xMax) - x, System.Math.Max(Rect.yMax, r.yMax) - y);
        }

        public void ExpandRect(float margin) => Rect = new Rect(Rect.x - margin, Rect.y - margin, Rect.width + 2 * margin, Rect.height + 2 * margin);

        public void OnDestroy() { }
    }
}
