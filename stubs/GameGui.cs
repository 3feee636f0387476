// Stand-in for the game's screens and input (global namespace, as the game has it): the inventory screen with its grids,
// the key bindings, and the screens the mod checks before it acts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIGroupHandler : MonoBehaviour { }

public class EffectList
{
    /// <summary>
    /// Create spawns nothing here, unlike the game's effect list, which creates its effect objects
    /// at the given position and rotation.
    /// </summary>
    public void Create(Vector3 position, Quaternion rotation) { }
}

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Split, Move }

    public class Element : MonoBehaviour
    {
        public Vector2i m_pos;
    }

    public RectTransform m_gridRoot;
    public float m_elementSpace = 70f;
    public UIGroupHandler m_uiGroup;
    public Scrollbar m_scrollbar;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;
    public Action<InventoryGrid, ItemDrop.ItemData> m_onReleased;
    public Action<InventoryGrid, Element> m_onEnter;
    public Action<InventoryGrid, Element> OnSetTouchSelection;
    public Func<InventoryGrid, ItemDrop.ItemData, bool> CanDropDragOntoItem;
    public Action<Vector2i> OnMoveToUpperInventoryGrid, OnMoveToLowerInventoryGrid;
    [NonSerialized] public List<Element> m_elements = new List<Element>();
    [NonSerialized] private Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;

    // One element a cell, laid out from the grid root's top-left corner.
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        // The player and dragItem arguments are ignored here, and cells get no icons or stack
        // counts. The game's grid draws each item and uses the player and the dragged item to mark
        // equipped and dragged items.
        m_inventory = inventory;
        int w = inventory.GetWidth(), h = inventory.GetHeight();
        if (m_elements.Count == w * h) return;
        foreach (var old in m_elements) Destroy(old.gameObject);
        m_elements.Clear();
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                var go = new GameObject("Element", typeof(RectTransform));
                var rt = (RectTransform)go.transform;
                rt.SetParent(m_gridRoot, false);
                rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
                rt.sizeDelta = new Vector2(m_elementSpace - 6f, m_elementSpace - 6f);
                rt.anchoredPosition = new Vector2(x * m_elementSpace, -y * m_elementSpace);
                var element = go.AddComponent<Element>();
                element.m_pos = new Vector2i(x, y);
                m_elements.Add(element);
            }
    }

    public void OnLeftClick(Vector2i pos, Modifier mod) => m_onSelected?.Invoke(this, m_inventory.GetItemAt(pos.x, pos.y), pos, mod);
    public void OnRightClick(Vector2i pos) => m_onRightClick?.Invoke(this, m_inventory.GetItemAt(pos.x, pos.y), pos);

    // The dragged item lands on the cell: stacked onto the same item, swapped with another.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DropItem(Inventory fromInventory, ItemDrop.ItemData item, int amount, Vector2i pos)
    {
        var at = m_inventory.GetItemAt(pos.x, pos.y);
        if (at == item) return true;
        if (at != null && (at.m_shared.m_name != item.m_shared.m_name || at.m_quality != item.m_quality || at.m_shared.m_maxStackSize == 1))
        {
            var from = item.m_gridPos;
            fromInventory.m_inventory.Remove(item);
            m_inventory.m_inventory.Remove(at);
            at.m_gridPos = from;
            fromInventory.m_inventory.Add(at);
            item.m_gridPos = pos;
            m_inventory.m_inventory.Add(item);
            fromInventory.Changed();
            m_inventory.Changed();
            return true;
        }
        return m_inventory.MoveItemToThis(fromInventory, item, amount, pos.x, pos.y);
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_inventoryRoot, m_player, m_container;
    public InventoryGrid m_playerGrid, m_containerGrid;
    public TMP_Text m_weight, m_armor;
    public GameObject m_dragGo;
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount;
    public Container m_currentContainer;
    public EffectList m_moveItemEffects = new EffectList();
    public ItemDrop.ItemData m_craftUpgradeItem;
    public readonly List<ItemDrop.ItemData> m_upgradeItems = new List<ItemDrop.ItemData>();

    public static bool IsVisible() => instance != null && instance.m_inventoryRoot.gameObject.activeSelf;

    private static RectTransform Rect(string name, Transform parent, Vector2 size, Vector2 topLeft)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.pivot = new Vector2(0f, 1f);
        rt.sizeDelta = size;
        rt.anchoredPosition = topLeft;
        return rt;
    }

    private InventoryGrid Grid(string name, RectTransform block)
    {
        var rt = Rect(name, block, new Vector2(8 * 70f, 4 * 70f), Vector2.zero);
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
        rt.anchoredPosition = new Vector2(15f, -15f);
        rt.gameObject.AddComponent<Image>();
        var grid = rt.gameObject.AddComponent<InventoryGrid>();
        grid.m_uiGroup = rt.gameObject.AddComponent<UIGroupHandler>();
        grid.m_gridRoot = Rect("Root", rt, Vector2.zero, Vector2.zero);
        grid.m_gridRoot.anchorMin = grid.m_gridRoot.anchorMax = new Vector2(0f, 1f);
        grid.m_onSelected = OnSelectedItem;
        grid.m_onRightClick = (g, item, pos) => { if (item != null) Player.m_localPlayer?.UseItem(g.GetInventory(), item, true); };
        return grid;
    }

    // Builds its own screen: the player's block with its grid and labels, and the container's block below it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        m_inventoryRoot = Rect("Inventory", transform, new Vector2(1920f, 1080f), new Vector2(-960f, 540f));
        m_player = Rect("Player", m_inventoryRoot, new Vector2(590f, 360f), new Vector2(-800f, 300f));
        m_playerGrid = Grid("PlayerGrid", m_player);
        m_weight = Rect("Weight", m_player, new Vector2(60f, 30f), new Vector2(225f, -140f)).gameObject.AddComponent<TextMeshProUGUI>();
        m_armor = Rect("Armor", m_player, new Vector2(60f, 30f), new Vector2(155f, -140f)).gameObject.AddComponent<TextMeshProUGUI>();
        m_container = Rect("Container", m_inventoryRoot, new Vector2(590f, 360f), new Vector2(-800f, -100f));
        m_containerGrid = Grid("ContainerGrid", m_container);
        m_inventoryRoot.gameObject.SetActive(false);
    }

    public void Show(Container container)
    {
        m_currentContainer = container;
        m_container.gameObject.SetActive(container != null);
        m_inventoryRoot.gameObject.SetActive(true);
    }

    public void Hide()
    {
        SetupDragItem(null, null, 0);
        m_currentContainer = null;
        m_inventoryRoot.gameObject.SetActive(false);
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!IsVisible() || player == null) return;
        UpdateInventory(player);
        if (m_currentContainer != null) m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), null, m_dragItem);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateInventory(Player player)
    {
        m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
        m_weight.text = $"{player.GetInventory().GetTotalWeight():0.#}/{player.GetMaxCarryWeight():0}";
        m_armor.text = player.WornItems().Sum(i => i.m_shared.m_armor).ToString("0");
    }

    private void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo != null) Destroy(m_dragGo);
        m_dragGo = item == null ? null : new GameObject("DragItem");
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
    }

    // Left clicks start and end drags; move-clicks send the item to the open container or the backpack, and with no
    // container open drop it on the ground.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Player player = Player.m_localPlayer;
        if (m_dragGo != null)
        {
            if (grid.DropItem(m_dragInventory, m_dragItem, m_dragAmount, pos)) SetupDragItem(null, null, 0);
            return;
        }
        if (item == null || player == null) return;
        if (mod != InventoryGrid.Modifier.Move)
        {
            SetupDragItem(item, grid.GetInventory(), item.m_stack);
            return;
        }
        if (player.IsItemEquiped(item)) player.UnequipItem(item);
        if (m_currentContainer != null)
        {
            var to = grid == m_containerGrid ? player.GetInventory() : m_currentContainer.GetInventory();
            to.MoveItemToThis(grid.GetInventory(), item);
        }
        else if (grid == m_playerGrid)
        {
            grid.GetInventory().RemoveItem(item);
            ItemDrop.DropItem(item, item.m_stack, player.transform.position, Quaternion.identity);
        }
        m_moveItemEffects.Create(transform.position, Quaternion.identity);
    }

    public void OnReleasedItem(InventoryGrid grid, ItemDrop.ItemData item) { }
    public void OnEnterElement(InventoryGrid grid, InventoryGrid.Element element) { }
    public void SetTouchSelection(InventoryGrid grid, InventoryGrid.Element element) { }
    public bool CanDropDragOntoItem(InventoryGrid grid, ItemDrop.ItemData item) => m_dragItem != null;

    // The upgrade list: the backpack's items that can still be upgraded.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList()
    {
        m_upgradeItems.Clear();
        var items = new List<ItemDrop.ItemData>();
        foreach (var name in ObjectDB.Names) Player.m_localPlayer.GetInventory().GetAllItems(name, items);
        m_upgradeItems.AddRange(items.Where(i => i.m_quality < i.m_shared.m_maxQuality));
    }

    // Upgrades m_craftUpgradeItem, only when it is in the backpack.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        // This stub checks no recipe, crafting station or materials and consumes nothing, unlike
        // the game's crafting, which takes the recipe's resources from the inventory.
        var item = m_craftUpgradeItem;
        if (item == null || !player.GetInventory().ContainsItem(item)) return;
        item.m_quality++;
        item.m_durability = item.GetMaxDurability();
        player.Message(MessageHud.MessageType.Center, $"{item.m_shared.m_name} upgraded to quality {item.m_quality}");
    }

    // Repairs one damaged worn item.
    public void RepairOneItem()
    {
        // This stub takes the first worn item whether or not it is damaged and needs no crafting
        // station. The game repairs only a damaged item that the current station can repair.
        var worn = new List<ItemDrop.ItemData>();
        Player.m_localPlayer.GetInventory().GetWornItems(worn);
        if (worn.Count == 0) return;
        worn[0].m_durability = worn[0].GetMaxDurability();
        Player.m_localPlayer.Message(MessageHud.MessageType.Center, worn[0].m_shared.m_name + " repaired");
    }
}

// Key bindings: buttons map to keys.
public class ZInput
{
    public static ZInput instance;
    /// <summary>
    /// Only these four button names are bound here, and any other name reads as never pressed. The
    /// game's input holds many more buttons, which the player can rebind, and the logWarning
    /// arguments below are ignored.
    /// </summary>
    private static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode>
        { { "Hide", KeyCode.R }, { "Sit", KeyCode.X }, { "ToggleWalk", KeyCode.C }, { "AutoPickup", KeyCode.V } };

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
    public static Vector2 GetMouseDelta() => Input.mouseDelta;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name) => Buttons.TryGetValue(name, out var key) && Input.GetKeyDown(key);
}

public class Chat
{
    public static Chat instance;
    public bool m_focus;
    public bool HasFocus() => m_focus;
}

public class TextViewer
{
    public static TextViewer instance;
    /// <summary>
    /// This always reports false, unlike the game's text viewer, which reports whether it is
    /// currently shown.
    /// </summary>
    public bool IsVisible() => false;
}

public class Hud
{
    public static Hud instance;
    public bool m_userHidden;
}

public static class Console { public static bool s_visible; public static bool IsVisible() => s_visible; }
public static class TextInput { public static bool s_visible; public static bool IsVisible() => s_visible; }
public static class Menu { public static bool s_visible; public static bool IsVisible() => s_visible; }
public static class StoreGui { public static bool s_visible; public static bool IsVisible() => s_visible; }
public static class Minimap
{
    public static bool s_open, s_textInput;
    public static bool IsOpen() => s_open;
    public static bool InTextInput() => s_textInput;
}
