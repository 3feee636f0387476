using UnityEngine;

namespace Quiver
{
    // The lid: a rounded, weathered wooden plank with a brass tack in each corner, drawn once
    // into a sprite and stretched over the panel.
    internal static class PanelArt
    {
        private static readonly Color Wood = new Color(0.24f, 0.16f, 0.10f);
        private static readonly Color Edge = new Color(0.10f, 0.06f, 0.03f);
        private static readonly Color Brass = new Color(0.80f, 0.64f, 0.26f);

        /// <summary>
        /// One rounded, weathered plank with four brass tacks at the corners, drawn into a
        /// 128px-wide texture whose height follows the panel's aspect (at least 16px).
        /// </summary>
        public static Sprite Board(float width, float height, float top, float bottom)
        {
            // Panel units to texture pixels: a 256 x 96 panel gives a scale of 0.5 and a height of
            // 48.
            var scale = 128f / width; // fixed 128px-wide texture
            // At least 16 leaves room for the 8px corner radius at top and bottom.
            var h = Mathf.Max(16, Mathf.RoundToInt(height * scale));
            var px = new Color[128 * h];
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < 128; x++)
                {
                    // Sampled at pixel centres.
                    var d = RoundedRectDistance(x + 0.5f, y + 0.5f, 128, h, 8f);
                    // Pixels skipped here stay transparent, since a new Color array is all zeros.
                    if (d < 0f) continue; // outside the rounded corners
                    var grain = Mathf.Sin(y * 0.9f + Mathf.Sin(x * 0.07f) * 3f) * 0.04f // gentle horizontal grain
                                + (Hash(x, y) - 0.5f) * 0.06f;                          // rough weathering
                    // A darker seam every 24 rows.
                    var seam = y % 24 == 0;
                    var c = Wood * (1f + grain) * (seam ? 0.7f : 1f);
                    if (d < 4f) c = Color.Lerp(Edge, c, d / 4f); // dark weathered border...
                    else if (d < 5.5f) c *= 1.25f;                // ...with a worn inner lip
                    // Alpha ramps over the first pixel inside the edge, and 0.94 leaves the board
                    // slightly see-through.
                    c.a = Mathf.Clamp01(d) * 0.94f;
                    px[y * 128 + x] = c;
                }
            }

            var tr = 4; // tack radius
            var inset = 9;
            var tacks = new[]
            {
                new Vector2(inset, inset), new Vector2(128 - inset, inset),
                new Vector2(inset, h - inset), new Vector2(128 - inset, h - inset),
            };
            foreach (var tack in tacks)
                for (var y = (int)tack.y - tr; y <= tack.y + tr; y++)
                    for (var x = (int)tack.x - tr; x <= tack.x + tr; x++)
                    {
                        if (x < 0 || y < 0 || x >= 128 || y >= h) continue;
                        var d = Vector2.Distance(new Vector2(x, y), tack);
                        if (d > tr) continue;
                        var c = Brass * (1.15f - d / tr * 0.50f);
                        c.a = 1f;
                        px[y * 128 + x] = c; // the tack itself: the panel behind is gone
                    }

            var tex = new Texture2D(128, h, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear,
            };
            tex.SetPixels(px);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, 128, h), new Vector2(0.5f, 0.5f));
        }

        private static float RoundedRectDistance(float x, float y, int w, int h, float r)
        {
            var dx = Mathf.Max(new[] { r - x, x - (w - r), 0f });
            var dy = Mathf.Max(new[] { r - y, y - (h - r), 0f });
            var corner = Mathf.Sqrt(dx * dx + dy * dy);
            var edge = Mathf.Min(Mathf.Min(x, w - x), Mathf.Min(y, h - y));
            // Inside a corner square this is the distance to the arc, which goes negative beyond
            // it; otherwise it is the distance to the nearest straight edge. At (0.5, 0.5) with r
            // = 8, corner is about 10.6, giving -2.6.
            return corner > 0f ? r - corner : edge;
        }

        private static float Hash(int x, int y)
        {
            var h = x * 374761393 + y * 668265263;
            // The low 16 bits divided by 65535 give a value from 0 to 1.
            return ((h ^ (int)((uint)h >> 13)) * 1274126177 & 0xFFFF) / 65535f;
        }
    }
}
