using UnityEngine;

namespace Quiver
{
    // The quiver panel's art is missing: a blank placeholder, a plain opaque board sized like PanelArt.Board makes
    // them (transparent art would not take the panel's drags).
    internal static class QuiverArt
    {
        public static Sprite Create(float width, float height, float top, float bottom)
        {
            var h = Mathf.Max(16, Mathf.RoundToInt(height * 128f / width));
            var px = new Color[128 * h];
            for (var i = 0; i < px.Length; i++) px[i] = new Color(0.24f, 0.16f, 0.10f);
            var tex = new Texture2D(128, h, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            tex.SetPixels(px);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, 128, h), new Vector2(0.5f, 0.5f));
        }
    }
}
