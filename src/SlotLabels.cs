using UnityEngine;

namespace Quiver;

// Names on the panel cells while the inventory is open: each empty gear cell's slot, each empty quick slot's row, and
// each quick slot's key.

internal class SlotLabels : MonoBehaviour
{
    private GUIStyle _label;
    private GUIStyle _key;

    /// <summary>
    /// The short name shown for a key: Z for KeyCode.Z, 1 for Alpha1; None shows nothing.
    /// </summary>
    public static string KeyName(KeyCode key)
    {
        if (key == KeyCode.None) return "";
        string name = key.ToString();
        return name.StartsWith("Alpha") ? name.Substring(5) : name;
    }

    private void OnGUI()
    {
        if (!Plugin.ModEnabled.Value || !InventoryGui.IsVisible()) return;
        Init();
        var corners = new Vector3[4];
        foreach (var panel in new[] { ExtraPanel.Gear, ExtraPanel.Pouch })
        {
            if (panel == null || !panel.Visible) continue;
            Inventory inventory = panel.Inventory;
            foreach (var element in panel.Grid.m_elements)
            {
                if (element == null || !element.gameObject.activeInHierarchy) continue;
                Vector2i pos = element.m_pos;
                // Overlay canvas: world corners are screen pixels, with y growing upward.
                ((RectTransform)element.transform).GetWorldCorners(corners);
                var rect = new Rect(corners[0].x, Screen.height - corners[1].y, corners[2].x - corners[0].x, corners[1].y - corners[0].y);
                if (inventory.GetItemAt(pos.x, pos.y) == null)
                    PouchHud.Shadowed(rect, panel == ExtraPanel.Gear ? GearStore.Label(GearStore.SlotAt(pos)) : PouchStore.Label(pos), _label);
                if (panel == ExtraPanel.Pouch)
                    PouchHud.Shadowed(new Rect(rect.x + 3f, rect.y + 1f, rect.width, rect.height), KeyName(PouchStore.KeyFor(pos.y * PouchStore.Columns + pos.x)), _key);
            }
        }
    }

    private void Init()
    {
        // Built on first draw because GUI.skin can only be read inside OnGUI.
        if (_label != null) return;
        _label = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 12 };
        _label.normal.textColor = new Color(1f, 1f, 1f, 0.45f);
        _key = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperLeft, fontStyle = FontStyle.Bold, fontSize = 13 };
        _key.normal.textColor = new Color(1f, 0.85f, 0.5f);
    }
}
