/*
 * Builds extra inventory panels inside the game's inventory screen and places them each frame.
 * CreateAll clones the player grid once per panel, wires each clone to InventoryGui's handlers and
 * registers it in All. UpdateAll then shows, resizes and refreshes each grid before repositioning
 * every Root, and LateLayout hides them once the inventory closes. Each position comes from three
 * config entries per panel: a dock string naming another panel and a side, and an x/y offset from
 * either that panel's anchor point or the inventory corner. Dragging goes through DragTo, which
 * overrides layout with DragPosition, and Drop turns the final spot back into dock and offset
 * values.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace Quiver
{
    // One floating panel drawn inside the vanilla inventory. Each panel has
    // its own cloned InventoryGrid, art and position (bound to the config);
    // lives as long as InventoryGui and toggles with its visibility. Panels
    // can be docked to each other (drag one onto another). Docking is resolved
    // recursively from the inventory each frame, so moving the inventory
    // carries the whole stack with it.
    internal class ExtraPanel
    {
        /// <summary>
        /// Reassigned on every CreateAll; IsPanelGrid compares grids against these three.
        /// </summary>
        public static ExtraPanel Quiver;
        public static ExtraPanel Gear;
        public static ExtraPanel Pouch;

        /// <summary>
        /// Both are in the local units of the inventory GUI's transform: the capture range and edge
        /// tolerance for snapping, and how much of a panel KeepOnScreen leaves inside the screen.
        /// </summary>
        private const float SnapDistance = 20f;
        private const float MinOnScreen = 40f;

        /// <summary>
        /// Holds Quiver, Gear and Pouch in build order. Its Count also caps every walk up a dock
        /// chain, so dock strings that point at each other in a loop still end.
        /// </summary>
        public static readonly List<ExtraPanel> All = new List<ExtraPanel>();

        public readonly string Id;

        public InventoryGrid Grid { get; private set; }
        public RectTransform Root { get; private set; }

        /// <summary>
        /// _dock holds "Id:Side" or an empty string; _x and _y are added after anchoring, so they
        /// are relative to the dock anchor or to the inventory corner.
        /// </summary>
        private readonly ConfigEntry<string> _dock;
        private readonly ConfigEntry<float> _x;
        private readonly ConfigEntry<float> _y;
        private readonly Func<Inventory> _inventory;
        private readonly Func<bool> _enabled;
        /// <summary>
        /// Given width, height, top and bottom, returns the background sprite; called on each
        /// Resize.
        /// </summary>
        private readonly Func<float, float, float, float, UnityEngine.Sprite> _art;

        /// <summary>
        /// Cached grid size so Update resizes only when the inventory's shape changes; _space is
        /// the element spacing copied from the player grid.
        /// </summary>
        private int _cols, _rows;
        private float _space, _padX, _top, _bottom;

        // The one panel in motion follows the cursor instead of its docking.
        internal Vector2? DragPosition;

        private static InventoryGui _gui;
        private static RectTransform _layer;

        private ExtraPanel(string id, ConfigEntry<string> dock, ConfigEntry<float> x,
                           ConfigEntry<float> y, Func<Inventory> inventory, Func<bool> enabled,
                           Func<float, float, float, float, UnityEngine.Sprite> art)
        {
            Id = id;
            _dock = dock;
            _x = x;
            _y = y;
            _inventory = inventory;
            _enabled = enabled;
            _art = art;
        }

        public Inventory Inventory => _inventory();

        // mod master switch included
        public bool Enabled => Plugin.ModEnabled.Value && _enabled();

        /// <summary>
        /// Uses activeInHierarchy, so a panel whose parent is inactive counts as hidden and is
        /// skipped as a snap target.
        /// </summary>
        public bool Visible => Root != null && Root.gameObject.activeInHierarchy;

        public Vector2 Size => Root.sizeDelta;

        /// <summary>
        /// Static state set here (_gui, _layer) is used by every placement method. Root objects of
        /// any earlier set are destroyed first so rebuilding does not leave orphans. The Ids passed
        /// below are what dock strings must name, e.g. "QuickSlots" for the Pouch panel.
        /// </summary>
        public static void CreateAll(InventoryGui gui)
        {
            _gui = gui;
            _layer = (RectTransform) gui.transform;
            foreach (var old in All)
                if (old.Root != null) UnityEngine.Object.Destroy(old.Root.gameObject);
            All.Clear();

            // The Quiver's own switch always returns true, so only the master switch hides it; the
            // row counts given here are only initial sizes, since Update resizes to the inventory.
            Quiver = Build(gui, new ExtraPanel("Quiver", Plugin.QuiverDock, Plugin.QuiverX, Plugin.QuiverY,
                () => QuiverStore.Inventory,
                () => true,
                QuiverArt.Create),
                cols: 1, rows: 6, padX: 12f, top: 70f, bottom: 28f,
                rightClick: item => QuiverStore.EquipFromQuiver(Player.m_localPlayer, item));

            Gear = Build(gui, new ExtraPanel("Gear", Plugin.GearDock, Plugin.GearX, Plugin.GearY,
                () => GearStore.Inventory,
                () => Plugin.GearEnabled.Value,
                PanelArt.Board),
                cols: GearStore.Columns, rows: GearStore.RowsFor(Plugin.UtilitySlots.Value), padX: 10f, top: 10f, bottom: 10f,
                rightClick: item => GearStore.TakeOff(Player.m_localPlayer, item, Player.m_localPlayer.GetInventory()));

            Pouch = Build(gui, new ExtraPanel("QuickSlots", Plugin.PouchDock, Plugin.PouchX, Plugin.PouchY,
                () => PouchStore.Inventory,
                () => Plugin.PouchEnabled.Value,
                PanelArt.Board),
                cols: PouchStore.Columns, rows: 2, padX: 10f, top: 10f, bottom: 10f,
                rightClick: item => PouchStore.Use(Player.m_localPlayer, item));
        }

        /// <summary>
        /// The root carries the art and the drag hit area; the cloned grid sits inside it, offset
        /// down by top and in by padX.
        /// </summary>
        private static ExtraPanel Build(InventoryGui gui, ExtraPanel panel, int cols, int rows, float padX,
                                        float top, float bottom, Action<ItemDrop.ItemData> rightClick)
        {
            var tmpl = gui.m_playerGrid;
            panel._space = tmpl.m_elementSpace;
            panel._padX = padX;
            panel._top = top;
            panel._bottom = bottom;

            // A pivot at (0, 1) makes the localPosition that Layout writes the panel's top-left
            // corner, which is what TopLeft computes.
            var go = new GameObject("Brilezos" + panel.Id, typeof(RectTransform));
            panel.Root = (RectTransform) go.transform;
            panel.Root.SetParent(_layer, false);
            // Placed right after the inventory root so it draws above it.
            panel.Root.SetSiblingIndex(gui.m_inventoryRoot.GetSiblingIndex() + 1);
            panel.Root.anchorMin = panel.Root.anchorMax = new Vector2(0.5f, 0.5f);
            panel.Root.pivot = new Vector2(0f, 1f);
            // Starts hidden; Update activates it only while the inventory is open.
            go.SetActive(false);
            var hit = go.AddComponent<Image>();
            // Pixels of the art with alpha under 0.5 don't take clicks, so transparent margins
            // don't start drags.
            hit.alphaHitTestMinimumThreshold = 0.5f;
            go.AddComponent<PanelDragHandle>().Panel = panel;

            // The clone copies the player grid's cells, which are destroyed so UpdateInventory
            // builds cells for this panel's inventory.
            var clone = UnityEngine.Object.Instantiate(tmpl.gameObject, panel.Root, false);
            clone.name = panel.Id + "Grid";
            var grid = clone.GetComponent<InventoryGrid>();
            panel.Grid = grid;

            foreach (Transform child in grid.m_gridRoot) UnityEngine.Object.Destroy(child.gameObject);
            // Group handlers copied with the clone are removed and the grid is pointed at the
            // player grid's group instead.
            foreach (var handler in clone.GetComponentsInChildren<UIGroupHandler>(true))
                if (handler != tmpl.m_uiGroup) UnityEngine.Object.Destroy(handler);
            grid.m_uiGroup = tmpl.m_uiGroup;
            // Only a scrollbar inside the clone is hidden, leaving one that belongs elsewhere
            // untouched.
            if (grid.m_scrollbar != null && grid.m_scrollbar.transform.IsChildOf(clone.transform))
                grid.m_scrollbar.gameObject.SetActive(false);
            var bg = clone.GetComponent<Image>();
            if (bg != null) bg.enabled = false;
            var rt = (RectTransform) clone.transform;
            // Anchored at the root's top centre and pushed down by top, so the header band of the
            // art stays above the cells.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0f, -top);
            grid.m_gridRoot.anchoredPosition = Vector2.zero;

            // Using InventoryGui's own handlers keeps picking up, dropping and hovering consistent
            // with the player grid.
            grid.m_onSelected = gui.OnSelectedItem;
            grid.m_onReleased = gui.OnReleasedItem;
            grid.m_onEnter = gui.OnEnterElement;
            grid.OnSetTouchSelection = gui.SetTouchSelection;
            grid.CanDropDragOntoItem = gui.CanDropDragOntoItem;
            // Right clicks on empty cells, or with no local player, do nothing.
            grid.m_onRightClick = (g, item, pos) =>
            {
                if (item != null && Player.m_localPlayer != null)
                    rightClick(item);
            };
            grid.OnMoveToUpperInventoryGrid = null;
            grid.OnMoveToLowerInventoryGrid = null;

            panel.Resize(cols, rows);
            All.Add(panel);

            return panel;
        }

        /// <summary>
        /// Example with a spacing of 70: the Quiver at 1x6 with padX 12, top 70, bottom 28 gives 70
        /// + 24 = 94 wide and 70 + 420 + 28 = 518 tall; the grid itself gets 70 x 420.
        /// </summary>
        private void Resize(int cols, int rows)
        {
            _cols = cols;
            _rows = rows;
            float w = _space * cols + _padX * 2f;
            float h = _top + _space * rows + _bottom;
            Root.sizeDelta = new Vector2(w, h);
            Root.GetComponent<Image>().sprite = _art(w, h, _top, _bottom);
            ((RectTransform) Grid.transform).sizeDelta = new Vector2(_space * cols, _space * rows);
        }

        public static bool IsPanelGrid(InventoryGrid grid) =>
            grid != null && (grid == Quiver?.Grid || grid == Gear?.Grid || grid == Pouch?.Grid);

        /// <summary>
        /// Update runs first so Size is current before Layout computes positions from it.
        /// </summary>
        public static void UpdateAll(InventoryGui gui, Player player)
        {
            foreach (var panel in All) panel.Update(gui, player);
            Layout();
        }

        // Hides the panels once the inventory is closed.
        public static void LateLayout()
        {
            if (All.Count == 0 || InventoryGui.IsVisible()) return;
            foreach (var p in All)
                if (p.Root != null && p.Root.gameObject.activeSelf) p.Root.gameObject.SetActive(false);
        }

        private void Update(InventoryGui gui, Player player)
        {
            if (Root == null) return;
            // All three panels require the player to be QuiverStore.Owner, not just the Quiver.
            bool show = Enabled && player != null && player == QuiverStore.Owner && InventoryGui.IsVisible();
            if (Root.gameObject.activeSelf != show) Root.gameObject.SetActive(show);
            if (!show) return;

            var inv = Inventory;
            // Compares against the inventory's real dimensions, so a changed inventory shape
            // reshapes the panel and its art.
            if (inv.GetWidth() != _cols || inv.GetHeight() != _rows)
                Resize(inv.GetWidth(), inv.GetHeight());
            Grid.UpdateInventory(inv, Grid.m_elements.Count == 0 ? null : player, gui.m_dragItem);

            // the Gear panel: only cells that map to a slot are shown.
            if (this == Gear)
                for (int i = 0; i < Grid.m_elements.Count; i++)
                {
                    // Element index i is the flat cell index; cells mapping to GearSlot.None are
                    // hidden but keep their place.
                    bool slot = GearStore.SlotAt(i) != GearSlot.None;
                    if (Grid.m_elements[i].gameObject.activeSelf != slot)
                        Grid.m_elements[i].gameObject.SetActive(slot);
                }
        }

        // ---------------------------------------------------------- placement

        private static void Layout()
        {
            // TopLeft recurses through dock targets, so every panel reads its target's current
            // position in the same pass.
            foreach (var panel in All)
                if (panel.Root != null)
                    panel.Root.localPosition = panel.TopLeft();
        }

        // Inventory's top-right corner, reaching out to any vanilla label that
        // would otherwise stick out next to it and collide with the panel.
        private static Vector2 InventoryCorner()
        {
            // Unity fills corners as bottom-left, top-left, top-right, bottom-right, so index 2 is
            // the top-right; the buffer is reused by RightEdge.
            var buffer = new Vector3[4];
            _gui.m_player.GetWorldCorners(buffer);
            var corner = (Vector2) _layer.InverseTransformPoint(buffer[2]);
            // Example: a weight label ending 60 units past the corner moves the corner out 60; one
            // ending 300 units past leaves it unchanged.
            float right = corner.x;
            foreach (var text in new[] { _gui.m_weight, _gui.m_armor })
                if (text != null && text.gameObject.activeInHierarchy)
                {
                    right = Mathf.Max(right, RightEdge((RectTransform) text.transform, buffer));
                    // and its holding block too, so the panel never overlaps it.
                    if (text.transform.parent is RectTransform block
                        && block != _gui.m_player && !_gui.m_player.transform.IsChildOf(block))
                        right = Mathf.Max(right, RightEdge(block, buffer));
                }
            // only close labels count: a far away or wide sidebar would push
            // the panel too far out, so those are partly overlapped instead.
            if (right - corner.x < 250f) corner.x = right;
            return corner;
        }

        private static float RightEdge(RectTransform rt, Vector3[] buffer)
        {
            rt.GetWorldCorners(buffer);
            return _layer.InverseTransformPoint(buffer[2]).x;
        }

        // "parentId:Side" while docked, "" while free.
        public ExtraPanel DockTarget(out string side)
        {
            // "Quiver:Below" yields the Quiver panel and side "Below". No colon or an empty id
            // gives null (free). The id match ignores case and skips this panel; the side is not
            // checked, and Anchor treats unknown text as Right.
            side = null;
            var value = _dock.Value ?? "";
            int sep = value.IndexOf(':');
            if (sep <= 0) return null;
            var id = value.Substring(0, sep);
            side = value.Substring(sep + 1);
            foreach (var p in All)
                if (p != this && string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase))
                    return p;
            return null;
        }

        // The topmost panel of this one's stack (this one, if free).
        public ExtraPanel GroupRoot()
        {
            // Stops after All.Count steps; if the chain hasn't ended by then (a loop), this panel
            // is returned.
            var cur = this;
            for (int i = 0; i < All.Count; i++)
            {
                var up = cur.DockTarget(out _);
                if (up == null) return cur;
                cur = up;
            }
            return this;
        }

        public bool IsInGroupOf(ExtraPanel root)
        {
            var cur = this;
            // True when root is this panel or any panel up its dock chain.
            for (int i = 0; i <= All.Count && cur != null; i++)
            {
                if (cur == root) return true;
                cur = cur.DockTarget(out _);
            }
            return false;
        }

        public Vector2 TopLeft() => TopLeft(0);

        /// <summary>
        /// A dragged panel ignores docking. Past All.Count levels the panel is treated as free,
        /// ending loops. Example: Gear docked "Quiver:Below" with offset (0, -5), Quiver at (300,
        /// 200) and 518 tall: anchor (300, -318), result (300, -323).
        /// </summary>
        private Vector2 TopLeft(int depth)
        {
            if (DragPosition.HasValue) return DragPosition.Value;
            string side = null;
            var target = depth < All.Count ? DockTarget(out side) : null;
            if (target == null) return InventoryCorner() + new Vector2(_x.Value, _y.Value);
            return Anchor(target.TopLeft(depth + 1), target.Size, Size, side) + new Vector2(_x.Value, _y.Value);
        }

        /// <summary>
        /// Local y grows upward, so Below subtracts the target's height, Above adds this panel's
        /// own height and Left subtracts its own width.
        /// </summary>
        private static Vector2 Anchor(Vector2 targetTopLeft, Vector2 targetSize, Vector2 size, string side)
        {
            switch (side)
            {
                case "Left":  return targetTopLeft + new Vector2(-size.x, 0f);
                case "Below": return targetTopLeft + new Vector2(0f, -targetSize.y);
                case "Above": return targetTopLeft + new Vector2(0f, size.y);
                default:      return targetTopLeft + new Vector2(targetSize.x, 0f);
            }
        }

        /// <summary>
        /// The current top-left is read before clearing the dock, then stored as a corner-relative
        /// offset so the panel does not jump.
        /// </summary>
        public void Detach()
        {
            if (DockTarget(out _) == null) return;
            var before = TopLeft();
            _dock.Value = "";
            SetOffset(before - InventoryCorner());
        }

        private void SetOffset(Vector2 offset)
        {
            // Offsets are stored rounded to whole units.
            _x.Value = Mathf.Round(offset.x);
            _y.Value = Mathf.Round(offset.y);
        }

        // Parks the panel following the cursor and reports the snap target
        // for the panel under it (null = free, where it is).
        public ExtraPanel DragTo(Vector2 wanted, out string snapSide)
        {
            // Distance is measured only across the joining edge, and the band check requires the
            // panels to overlap along that edge within SnapDistance. Panels in this one's own
            // stack are skipped, so it can never dock onto its own descendants. Ties keep the
            // first found, in All order and then Right, Left, Below, Above.
            var fixedPos = KeepOnScreen(wanted);
            ExtraPanel snap = null;
            string side = null;
            float best = SnapDistance;
            foreach (var other in All)
            {
                if (!other.Visible || other.IsInGroupOf(this)) continue;
                var otherTL = other.TopLeft();
                var otherSize = other.Size;
                foreach (var cand in new[] { "Right", "Left", "Below", "Above" })
                {
                    var snapped = Anchor(otherTL, otherSize, Size, cand);
                    bool horizontal = cand == "Right" || cand == "Left";
                    float dist = horizontal ? Mathf.Abs(fixedPos.x - snapped.x) : Mathf.Abs(fixedPos.y - snapped.y);
                    bool inBand = horizontal
                        ? fixedPos.y - Size.y < otherTL.y + SnapDistance && fixedPos.y > otherTL.y - otherSize.y - SnapDistance
                        : fixedPos.x < otherTL.x + otherSize.x + SnapDistance && fixedPos.x + Size.x > otherTL.x - SnapDistance;
                    if (!inBand || dist >= best) continue;
                    best = dist;
                    snap = other;
                    side = cand;
                }
            }
            if (snap != null)
            {
                // The joining axis snaps exactly; the other axis aligns only if already within
                // SnapDistance.
                var snapped = Anchor(snap.TopLeft(), snap.Size, Size, side);
                if (side == "Right" || side == "Left") fixedPos = new Vector2(snapped.x, fixedPos.y);
                else fixedPos = new Vector2(fixedPos.x, snapped.y);
                if (side == "Right" || side == "Left")
                { if (Mathf.Abs(fixedPos.y - snapped.y) < SnapDistance) fixedPos.y = snapped.y; }
                else
                { if (Mathf.Abs(fixedPos.x - snapped.x) < SnapDistance) fixedPos.x = snapped.x; }
            }
            DragPosition = fixedPos;
            // Panels docked to this one anchor to its DragPosition, so the whole stack follows
            // during the drag.
            Layout();
            snapSide = side;
            return snap;
        }

        // Takes the stack with it: its members keep the offsets they settled
        // on, only the base joint moves.
        public void Drop(ExtraPanel target, string side)
        {
            // The offset is taken against the target's anchor, so the drop lands exactly where the
            // drag showed it; panels docked to this one keep their own offsets.
            var wasTL = TopLeft();
            DragPosition = null;
            if (target != null)
            {
                _dock.Value = target.Id + ":" + side;
                SetOffset(wasTL - Anchor(target.TopLeft(), target.Size, Size, side));
            }
            else
            {
                _dock.Value = "";
                SetOffset(wasTL - InventoryCorner());
            }
            Layout();
        }

        public void ResetLayout()
        {
            // A default dock could point at a panel already docked into this one, forming a loop,
            // so the dock is cleared in that case.
            _dock.Value = (string) _dock.DefaultValue;
            _x.Value = (float) _x.DefaultValue;
            _y.Value = (float) _y.DefaultValue;
            var into = DockTarget(out _);
            if (into != null && into.IsInGroupOf(this)) _dock.Value = "";
            Layout();
        }

        private Vector2 KeepOnScreen(Vector2 pos)
        {
            // RectTransformUtility needs a null camera for overlay canvases. pos is the top-left,
            // so the clamps keep at least MinOnScreen of width and height on screen: with Size.x
            // 94 and a left screen edge at -960, x cannot go below -960 - 94 + 40 = -1014.
            var canvas = _layer.GetComponentInParent<Canvas>();
            var cam = canvas != null && canvas.rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.rootCanvas.worldCamera : null;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_layer, Vector2.zero, cam, out var bl);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_layer,
                new Vector2(Screen.width, Screen.height), cam, out var tr);
            var bounds = Rect.MinMaxRect(bl.x, bl.y, tr.x, tr.y);
            pos.x = Mathf.Clamp(pos.x, bounds.xMin - Size.x + MinOnScreen, bounds.xMax - MinOnScreen);
            pos.y = Mathf.Clamp(pos.y, bounds.yMin + MinOnScreen, bounds.yMax + Size.y - MinOnScreen);
            return pos;
        }
    }
}
