/*
 * Draws the quick slot bar with IMGUI and turns the quick slot keys into item uses. The plugin's
 * Update calls HandleKeys each frame, and the ZInput.GetButtonDown patch asks QuickKeyPressed so
 * that vanilla actions on the same keys read as not pressed in that frame. Both go through CanUse,
 * as does OnGUI, which sizes six boxes from the screen height and reads each item straight from
 * PouchStore.
 */
using UnityEngine;

namespace Quiver;

// The quick slot bar at the bottom of the screen, and the keys that use the slots without opening the inventory.

internal class PouchHud : MonoBehaviour
{
    private Texture2D _box;
    private GUIStyle _key;
    private GUIStyle _count;

    /// <summary>
    /// The player must be the quiver owner, alive and not typing, with no menu, map, wheel or
    /// trader open.
    /// </summary>
    private static bool CanUse(Player player) => Plugin.PouchEnabled.Value && player != null && player == QuiverStore.Owner && !player.IsDead() && !Plugin.IsTyping() && !Menu.IsVisible() && !Minimap.IsOpen() && !RadialMenu.IsOpen && !StoreGui.IsVisible();

    public static void HandleKeys(Player player)
    {
        // GetKeyDown is true only in the frame the key goes down, so holding a key uses one item.
        // If two slots share a key, both are used in that frame.
        if (ZInput.instance == null || !CanUse(player)) return;
        for (int index = 0; index < Plugin.PouchKeys.Length; index++)
        {
            KeyCode key = PouchStore.KeyFor(index);
            // KeyCode.None leaves a slot without a key.
            if (key != KeyCode.None && ZInput.GetKeyDown(key, false)) PouchStore.Use(player, index);
        }
    }

    // the vanilla keys it shares keys with (X sit, C walk, V auto-pickup) are handled in its own patch (ZInput.GetButtonDown)
    public static bool QuickKeyPressed()
    {
        // The master switch is checked here because the patch calls this whether or not the mod is
        // on.
        if (!Plugin.ModEnabled.Value || ZInput.instance == null || !CanUse(Player.m_localPlayer)) return false;
        for (int index = 0; index < Plugin.PouchKeys.Length; index++)
        {
            KeyCode key = PouchStore.KeyFor(index);
            if (key != KeyCode.None && ZInput.GetKeyDown(key, false)) return true;
        }
        return false;
    }

    private void OnGUI()
    {
        Player player = Player.m_localPlayer;
        // The bar is hidden while the inventory is open, while the player has hidden the HUD, or
        // when the pouch holds nothing.
        if (!Plugin.ModEnabled.Value || !Plugin.ShowHud.Value || !CanUse(player) || InventoryGui.IsVisible() || Hud.instance == null || Hud.instance.m_userHidden || PouchStore.Inventory.NrOfItems() == 0) return;
        Init();
        // Sizes scale with screen height from 1080p. At 1080 there are six 54-pixel boxes, four
        // 6-pixel gaps and one 22-pixel gap between food and potions, 370 pixels in all. At 1440
        // each of these grows by a third.
        float scale = Screen.height / 1080f;
        float box = 54f * scale;
        float gap = 6f * scale;
        float wide = 22f * scale;
        float width = box * 6f + gap * 4f + wide;
        float x = (Screen.width - width) / 2f;
        // HudY is the distance from the screen's bottom edge to the bar's bottom edge, scaled the
        // same way.
        float y = Screen.height - Plugin.HudY.Value * scale - box;
        _key.fontSize = Mathf.RoundToInt(13f * scale);
        _count.fontSize = Mathf.RoundToInt(13f * scale);
        for (int slot = 0; slot < Plugin.PouchKeys.Length; slot++)
        {
            var rect = new Rect(x, y, box, box);
            ItemDrop.ItemData item = PouchStore.GetSlot(slot);
            Color saved = GUI.color;
            GUI.color = item != null ? new Color(0f, 0f, 0f, 0.6f) : new Color(0f, 0f, 0f, 0.3f);
            GUI.DrawTexture(rect, _box);
            GUI.color = saved;
            if (item != null)
            {
                DrawSprite(item.GetIcon(), new Rect(rect.x + box * 0.12f, rect.y + box * 0.12f, box * 0.76f, box * 0.76f));
                Shadowed(new Rect(rect.x, rect.y, rect.width - 3f * scale, rect.height - 1f * scale), item.m_stack.ToString(), _count);
            }
            Shadowed(new Rect(rect.x + 3f * scale, rect.y + 1f * scale, rect.width, rect.height), SlotLabels.KeyName(PouchStore.KeyFor(slot)), _key);
            // After slot 2, the last food slot, the wider gap separates the potion group.
            x += box + (slot == 2 ? wide : gap);
        }
    }

    private void Init()
    {
        // Everything is built only once; it is created here because GUI.skin can only be read
        // during OnGUI.
        if (_box != null) return;
        _box = new Texture2D(1, 1);
        _box.SetPixel(0, 0, Color.white);
        _box.Apply();
        _key = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperLeft, fontStyle = FontStyle.Bold };
        _key.normal.textColor = new Color(1f, 0.85f, 0.5f);
        _count = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.LowerRight, fontStyle = FontStyle.Bold };
        _count.normal.textColor = Color.white;
    }

    internal static void DrawSprite(Sprite sprite, Rect rect)
    {
        if (sprite == null) return;
        Texture texture = sprite.texture;
        Rect uv = sprite.textureRect;
        // textureRect is in pixels inside the sprite's atlas, so each part is divided by the
        // texture size: a 64-pixel-wide rect at x 128 in a 512-wide atlas gives u 0.25 and width
        // 0.125.
        GUI.DrawTextureWithTexCoords(rect, texture, new Rect(uv.x / texture.width, uv.y / texture.height, uv.width / texture.width, uv.height / texture.height));
    }

    internal static void Shadowed(Rect rect, string text, GUIStyle style)
    {
        // The style is shared, so its colour is restored after the black copy is drawn one pixel
        // down and right.
        Color saved = style.normal.textColor;
        style.normal.textColor = new Color(0f, 0f, 0f, 0.85f);
        GUI.Label(new Rect(rect.x + 1f, rect.y + 1f, rect.width, rect.height), text, style);
        style.normal.textColor = saved;
        GUI.Label(rect, text, style);
    }
}
