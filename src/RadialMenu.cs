using System.Collections.Generic;
using UnityEngine;

namespace Quiver;

// The arrow wheel: hold RadialKey, move the mouse toward an ammo stack of the quiver, release to equip it.

internal class RadialMenu : MonoBehaviour
{
    /// <summary>
    /// How far the mouse has to move (at MouseSensitivity 1) before a slot is picked.
    /// </summary>
    private const float PickDistance = 60f;

    public static bool IsOpen { get; private set; }
    /// <summary>
    /// On while the wheel's key press is under way, so R does not also hide the weapons.
    /// </summary>
    public static bool SuppressHide { get; private set; }

    private readonly List<ItemDrop.ItemData> _slots = new List<ItemDrop.ItemData>();
    private Vector2 _aim;
    private int _selected = -1;
    private Texture2D _box;
    private GUIStyle _count;

    private static bool CanOpen(Player player) => Plugin.ModEnabled.Value && player != null && player == QuiverStore.Owner && !player.IsDead() && !Plugin.IsTyping();

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!IsOpen)
        {
            if (!Plugin.RadialKey.Value.IsDown() || !CanOpen(player)) return;
            _slots.Clear();
            foreach (var item in QuiverStore.Inventory.GetAllItems()) if (QuiverStore.IsAmmo(item)) _slots.Add(item);
            if (_slots.Count == 0) return;
            // Top to bottom as in the quiver panel, so the first slot is at the top of the wheel.
            _slots.Sort((a, b) => a.m_gridPos.y.CompareTo(b.m_gridPos.y));
            _aim = Vector2.zero;
            _selected = -1;
            IsOpen = SuppressHide = true;
            return;
        }
        if (!CanOpen(player)) { Close(); return; }

        // Higher sensitivity: the same mouse movement goes further, so less of it is needed.
        _aim += ZInput.GetMouseDelta() * Plugin.RadialSensitivity.Value;
        if (_aim.magnitude > PickDistance * 2f) _aim = _aim * (PickDistance * 2f / _aim.magnitude);
        if (_aim.magnitude >= PickDistance)
        {
            // Slot 0 sits at the top and the rest follow clockwise; the angle is measured the same way.
            float angle = Mathf.Atan2(_aim.x, _aim.y) * 180f / Mathf.PI;
            float step = 360f / _slots.Count;
            _selected = Mathf.RoundToInt((angle + 360f) % 360f / step) % _slots.Count;
        }

        if (Plugin.RadialKey.Value.IsPressed()) return;
        // Released with nothing picked, nothing changes.
        if (_selected >= 0) QuiverStore.EquipFromQuiver(player, _slots[_selected]);
        Close();
    }

    private void Close()
    {
        IsOpen = SuppressHide = false;
        _slots.Clear();
    }

    private void OnGUI()
    {
        if (!IsOpen) return;
        Init();
        float scale = Screen.height / 1080f * Plugin.RadialScale.Value;
        float box = 60f * scale;
        float radius = 130f * scale;
        _count.fontSize = Mathf.RoundToInt(14f * scale);
        for (int slot = 0; slot < _slots.Count; slot++)
        {
            // Clockwise from the top; GUI y grows downward.
            float angle = slot * 2f * Mathf.PI / _slots.Count;
            var rect = new Rect(Screen.width / 2f + Mathf.Sin(angle) * radius - box / 2f, Screen.height / 2f - Mathf.Cos(angle) * radius - box / 2f, box, box);
            ItemDrop.ItemData item = _slots[slot];
            Color saved = GUI.color;
            GUI.color = slot == _selected ? new Color(1f, 0.85f, 0.5f, 0.8f) : new Color(0f, 0f, 0f, 0.6f);
            GUI.DrawTexture(rect, _box);
            GUI.color = saved;
            PouchHud.DrawSprite(item.GetIcon(), new Rect(rect.x + box * 0.12f, rect.y + box * 0.12f, box * 0.76f, box * 0.76f));
            PouchHud.Shadowed(new Rect(rect.x, rect.y, rect.width - 3f * scale, rect.height - 1f * scale), item.m_stack.ToString(), _count);
        }
    }

    private void Init()
    {
        // Built on first draw because GUI.skin can only be read inside OnGUI.
        if (_box != null) return;
        _box = new Texture2D(1, 1);
        _box.SetPixel(0, 0, Color.white);
        _box.Apply();
        _count = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.LowerRight, fontStyle = FontStyle.Bold };
        _count.normal.textColor = Color.white;
    }
}
