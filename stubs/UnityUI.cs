// Stand-in for Unity's UI (UnityEngine.UI), its event system (UnityEngine.EventSystems) and TextMeshPro (TMPro).
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float alphaHitTestMinimumThreshold;

        // Whether a click at this screen point lands on the image: inside its rect, and where the sprite is opaque
        // enough.
        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            // Ignores eventCamera and compares the screen point with the world corners directly,
            // unlike Unity, which maps the point through the camera.
            var corners = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(corners);
            Vector2 min = corners[0], max = corners[2];
            if (screenPoint.x < min.x || screenPoint.x > max.x || screenPoint.y < min.y || screenPoint.y > max.y) return false;
            if (sprite == null || alphaHitTestMinimumThreshold <= 0f) return true;
            Rect uv = sprite.textureRect;
            int x = (int)(uv.x + (screenPoint.x - min.x) / (max.x - min.x) * uv.width);
            int y = (int)(uv.y + (screenPoint.y - min.y) / (max.y - min.y) * uv.height);
            return sprite.texture.GetPixel(x, y).a >= alphaHitTestMinimumThreshold;
        }
    }

    public class Scrollbar : Behaviour { }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
        public Vector2 position;
        public Vector2 delta;
        public int clickCount;
        public bool dragging;
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
}
