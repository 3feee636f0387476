using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Quiver
{
    // The gear grid: real worn equipment. Each cell stands for one vanilla equipment slot:
    //   Head    helmets                                                  vanilla Helmet
    //   Cape    shoulder wear                                            vanilla Shoulder
    //   Chest   chest armour                                             vanilla Chest
    //   Trinket trinkets                                                 vanilla Trinket
    //   Legs    leg armour                                               vanilla Legs
    //   Utility the first utility cell is the vanilla worn utility item; the cells after it
    //           (up to the utility slot count, 1..4) are worn as well
    internal static class GearStore
    {
        // Always two columns; the rows follow the utility slot count (three rows with one
        // utility slot, five with four). An odd slot count leaves one empty cell at the end.
        public const int Columns = 2;
        private const string SaveKey = "brilara.gear";
        /// <summary>
        /// Follows the current layout, e.g. six cells with one utility slot give three rows.
        /// </summary>
        public static int Rows => _layout.Length / Columns;
        /// <summary>
        /// Uses the same 1..4 clamp as Load and Relayout. For example, four utility slots give 5 +
        /// 4 = 9 cells, padded to 10, which is five rows.
        /// </summary>
        public static int RowsFor(int utilitySlots) => BuildLayout(Mathf.Clamp(utilitySlots, 1, 4)).Length / Columns;

        private static GearSlot[] BuildLayout(int utilitySlots)
        {
            var layout = new List<GearSlot> { GearSlot.Helmet, GearSlot.Cape, GearSlot.Chest, GearSlot.Trinket, GearSlot.Legs };
            for (var i = 0; i < utilitySlots; i++) layout.Add(GearSlot.Utility);
            // Pads to whole rows. With two utility slots, the 7 cells become 8, and the last cell
            // is None, which Accepts never allows.
            if (layout.Count % Columns != 0) layout.Add(GearSlot.None);
            return layout.ToArray();
        }

        /// <summary>
        /// Columns x 3 matches BuildLayout(1). Load and Relayout replace this grid with one sized
        /// to the configured count.
        /// </summary>
        public static Inventory Inventory { get; private set; } = new Inventory("Gear", null, Columns, 3);

        /// <summary>The gear grid, top to bottom, left to right: what the utility slot count adds.</summary>
        private static GearSlot[] _layout = BuildLayout(1);

        /// <summary>
        /// The utility items worn from the extra utility cells. Tracked so they can be taken
        /// off again when they leave their cells.
        /// </summary>
        public static readonly List<ItemDrop.ItemData> ExtraUtilities = new List<ItemDrop.ItemData>();

        /// <summary>
        /// One entry per vanilla worn slot. Utility here means only the first utility cell; the
        /// extra cells go through SyncExtraUtilities.
        /// </summary>
        private static readonly GearSlot[] WornSlots =
            { GearSlot.Helmet, GearSlot.Cape, GearSlot.Chest, GearSlot.Trinket, GearSlot.Legs, GearSlot.Utility };

        public static GearSlot SlotAt(Vector2i pos)
        {
            // The x bounds check is needed because the flat index alone would wrap rows: (2, 0)
            // gives index 2, the Chest cell.
            var i = pos.y * Columns + pos.x;
            return pos.x >= 0 && pos.x < Columns && i >= 0 && i < _layout.Length ? _layout[i] : GearSlot.None;
        }

        public static GearSlot SlotAt(int index) => index >= 0 && index < _layout.Length ? _layout[index] : GearSlot.None;

        /// <summary>Which gear slot this equipment's item type goes in. None: not gear.</summary>
        public static GearSlot SlotFor(ItemDrop.ItemData item)
        {
            if (item == null) return GearSlot.None;
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet: return GearSlot.Helmet;
                case ItemDrop.ItemData.ItemType.Shoulder: return GearSlot.Cape;
                case ItemDrop.ItemData.ItemType.Chest: return GearSlot.Chest;
                case ItemDrop.ItemData.ItemType.Trinket: return GearSlot.Trinket;
                case ItemDrop.ItemData.ItemType.Legs: return GearSlot.Legs;
                case ItemDrop.ItemData.ItemType.Utility: return GearSlot.Utility;
            }

            return GearSlot.None;
        }

        public static bool Accepts(Vector2i pos, ItemDrop.ItemData item)
        {
            var slot = SlotAt(pos);
            // None never matches, so the padding cell and out-of-range positions take nothing, not
            // even an item whose SlotFor is None.
            return slot != GearSlot.None && slot == SlotFor(item);
        }

        /// <summary>
        /// Row-major over two columns, e.g. index 5 becomes (1, 2).
        /// </summary>
        private static Vector2i PosOf(int index) => new Vector2i(index % Columns, index / Columns);

        private static IEnumerable<Vector2i> PositionsOf(GearSlot slot)
        {
            for (var i = 0; i < _layout.Length; i++)
                if (_layout[i] == slot) yield return PosOf(i);
        }

        private static Vector2i FirstPos(GearSlot slot) { foreach (var p in PositionsOf(slot)) return p; return new Vector2i(-1, -1); }
        /// <summary>
        /// Only the first utility cell is the vanilla worn utility; every later one is an extra.
        /// </summary>
        private static bool IsFirstUtility(Vector2i pos) => pos == FirstPos(GearSlot.Utility);

        public static void Load(Player player)
        {
            _layout = BuildLayout(Mathf.Clamp(Plugin.UtilitySlots.Value, 1, 4));
            // The grid must be rebuilt with the new row count before SaveData.Load fills it.
            Inventory = new Inventory("Gear", null, Columns, Rows);
            ExtraUtilities.Clear();
            SaveData.Load(player, SaveKey, Inventory);
            // A save from another layout or a hand edited file can put a piece somewhere it no
            // longer belongs: hand it back to the backpack rather than leaving it in a wrong slot.
            foreach (var item in new List<ItemDrop.ItemData>(Inventory.GetAllItems()))
                if (!Accepts(item.m_gridPos, item))
                {
                    Inventory.m_inventory.Remove(item);
                    item.m_equipped = false;
                    SaveData.GiveBack(player, item);
                }
            // Raised once, after all misplaced pieces are gone.
            Inventory.Changed(false, false);
        }

        /// <summary>
        /// The utility slot count changed in config: rebuild the grid for the new count,
        /// keeping every piece that still fits. A utility piece that lost its cell moves to a
        /// free extra utility cell; anything else left over is taken off and handed back.
        /// </summary>
        public static void Relayout(Player player)
        {
            var count = Mathf.Clamp(Plugin.UtilitySlots.Value, 1, 4);
            var layout = BuildLayout(count);
            // If the layout is unchanged, the current grid and its contents are kept as they are.
            if (layout.SequenceEqual(_layout)) return;

            var old = Inventory;
            _layout = layout;
            Inventory = new Inventory("Gear", null, Columns, Rows);
            // The grid is replaced either way; only the owner's pieces are carried into it.
            if (player == null || player != QuiverStore.Owner) return; // not the owner: nothing to carry over

            var misplaced = new List<ItemDrop.ItemData>();
            foreach (var item in old.GetAllItems())
            {
                // A piece whose cell still takes it keeps its position. Shrinking from four
                // utility slots to two turns cell (1, 3) into padding and drops row 4, so pieces
                // there land in misplaced.
                if (Accepts(item.m_gridPos, item)) Inventory.m_inventory.Add(item);
                else misplaced.Add(item);
            }
            foreach (var item in misplaced)
            {
                // Armour types have a single cell each, so only a utility piece can move to
                // another cell.
                var pos = SlotFor(item) == GearSlot.Utility ? FreeExtraUtility() : new Vector2i(-1, -1);
                if (pos.x >= 0)
                {
                    item.m_gridPos = pos;
                    Inventory.m_inventory.Add(item);
                }
                else // wearing it, no slot left: park it in the backpack
                {
                    // Extra utilities are worn only through m_equipped, not vanilla, which is why
                    // the flag is also cleared explicitly below.
                    if (player.IsItemEquiped(item)) player.UnequipItem(item, false);
                    item.m_equipped = false;
                    SaveData.GiveBack(player, item);
                }
            }
            Inventory.Changed(false, false);
            // Drops extras that lost their cells from ExtraUtilities and refreshes effects.
            SyncExtraUtilities(player); // refresh the worn ones after the unequips
            player.Message(MessageHud.MessageType.TopLeft, $"Utility slots: {count}");
        }

        public static void Save(Player player)
        {
            // The grid belongs to QuiverStore.Owner; any other Player writes nothing.
            if (player == QuiverStore.Owner) SaveData.Save(player, SaveKey, Inventory);
        }

        /// <summary>The worn item for a gear slot. Utility is the first only.</summary>
        private static ItemDrop.ItemData Worn(Player p, GearSlot slot)
        {
            switch (slot)
            {
                case GearSlot.Helmet: return p.m_helmetItem;
                case GearSlot.Cape: return p.m_shoulderItem;
                case GearSlot.Chest: return p.m_chestItem;
                case GearSlot.Trinket: return p.m_trinketItem;
                case GearSlot.Legs: return p.m_legItem;
                case GearSlot.Utility: return p.m_utilityItem;
            }

            return null;
        }

        /// <summary>
        /// Reconciles gear with the player, per frame. A piece worn from the backpack moves
        /// into its gear cell (the piece it replaces goes to a free extra utility cell or back
        /// to the backpack), and a piece sitting in a cell that isn't worn is put on again
        /// once no attack is running.
        /// A worn piece that is in neither (dragged into a chest) is taken off.
        /// </summary>
        public static void Sync(Player p)
        {
            // Nothing is reconciled for another player, a dead one, or one still loading.
            if (p == null || p != QuiverStore.Owner || p.IsDead() || p.m_isLoading) return;
            if (!Plugin.GearEnabled.Value)
            {
                // Repeats every frame while pieces remain, for example when the backpack was too
                // full to take them all.
                if (Inventory.NrOfItems() > 0) EmptyIntoInventory(p);
                return;
            }

            var main = p.GetInventory();
            foreach (var slot in WornSlots)
            {
                // Only the first cell of each slot type is compared with the vanilla worn item.
                var cell = FirstPos(slot);
                var inCell = Inventory.GetItemAt(cell.x, cell.y);
                var worn = Worn(p, slot);
                if (worn == inCell) continue;

                // Worn from the backpack means the piece moves into the grid. Otherwise the cell's
                // piece is put back on; this waits while an attack runs and is retried on a later
                // frame. A piece worn from neither (dragged out of its cell into a chest) is taken off.
                if (worn != null && main.ContainsItem(worn)) MoveIntoSlot(p, worn, cell, inCell);
                else if (inCell != null && !p.InAttack()) p.EquipItem(inCell, false);
                else if (worn != null && !Inventory.ContainsItem(worn)) p.UnequipItem(worn, false);
            }
            SyncExtraUtilities(p);
        }

        /// <summary>
        /// Move a piece worn from the backpack into its gear cell. The piece the cell held goes
        /// to a free extra utility cell if there is one, otherwise to the worn piece's old spot.
        /// </summary>
        private static void MoveIntoSlot(Player p, ItemDrop.ItemData worn, Vector2i pos, ItemDrop.ItemData previous)
        {
            var inv = p.GetInventory();
            var from = worn.m_gridPos;
            // Removing the worn piece first frees its old backpack spot, so a displaced piece can
            // take exactly that position.
            inv.m_inventory.Remove(worn);
            if (previous != null)
            {
                Inventory.m_inventory.Remove(previous);
                // A displaced utility piece can move to an extra cell and stay worn there; any
                // other displaced piece goes to the backpack.
                var spare = SlotFor(worn) == GearSlot.Utility ? FreeExtraUtility() : new Vector2i(-1, -1);
                if (spare.x >= 0)
                {
                    previous.m_gridPos = spare;
                    Inventory.m_inventory.Add(previous);
                }
                else
                {
                    // The displaced piece is not the one vanilla wears in that slot, so it is
                    // unflagged before it lands in the backpack.
                    previous.m_equipped = false;
                    previous.m_gridPos = from;
                    inv.m_inventory.Add(previous);
                }
            }
            worn.m_gridPos = pos;
            Inventory.m_inventory.Add(worn);
            inv.Changed(false, false);
            Inventory.Changed(false, false);
        }

        /// <summary>A free extra utility cell, or (-1, -1): the first cell is the vanilla worn utility.</summary>
        private static Vector2i FreeExtraUtility()
        {
            foreach (var cell in PositionsOf(GearSlot.Utility))
                if (!IsFirstUtility(cell) && Inventory.GetItemAt(cell.x, cell.y) == null) return cell;
            return new Vector2i(-1, -1);
        }

        /// <summary>
        /// Bring the worn set in line with the extra utility cells: equip what they hold, and
        /// take off the ones no cell holds any more. The first cell is the vanilla worn utility
        /// and is left to Sync.
        /// </summary>
        private static void SyncExtraUtilities(Player p)
        {
            var changed = false;
            var wanted = new List<ItemDrop.ItemData>();
            foreach (var cell in PositionsOf(GearSlot.Utility))
            {
                if (IsFirstUtility(cell)) continue;
                var item = Inventory.GetItemAt(cell.x, cell.y);
                // Pieces vanilla already wears are not tracked as extras.
                if (item == null || p.IsItemEquiped(item)) continue;
                wanted.Add(item);
                if (!item.m_equipped) item.m_equipped = true;
                // changed is set only when the set differs: a newly wanted piece here, or one that
                // left below.
                if (!ExtraUtilities.Contains(item)) changed = true;
            }

            foreach (var item in ExtraUtilities)
                if (!wanted.Contains(item))
                {
                    // A piece vanilla now wears keeps its flag.
                    if (!p.IsItemEquiped(item)) item.m_equipped = false;
                    changed = true;
                }

            // Sync calls this every frame, so effects and modifiers are only recomputed when the
            // set changed.
            if (!changed) return;
            ExtraUtilities.Clear();
            ExtraUtilities.AddRange(wanted);
            p.UpdateEquipmentStatusEffects();
            p.UpdateModifiers();
        }


        /// <summary>Take a piece off and move it from this grid into the given inventory.</summary>
        public static void TakeOff(Player p, ItemDrop.ItemData item, Inventory to)
        {
            if (p == null || item == null || !Inventory.ContainsItem(item)) return;

            // Room is checked before anything changes, so a full target leaves the piece worn and
            // in its cell.
            var pos = to.FindEmptySlot(true);
            if (pos.x < 0)
            {
                p.Message(MessageHud.MessageType.Center, "$inventory_full");
                return;
            }

            p.UnequipItem(item, false);
            item.m_equipped = false;
            Inventory.m_inventory.Remove(item);
            item.m_gridPos = pos;
            to.m_inventory.Add(item);
            Inventory.Changed(false, false);
            to.Changed(false, false);
            // Removes it from ExtraUtilities if it was an extra.
            SyncExtraUtilities(p);
        }

        /// <summary>Gear off and into the backpack. No room: it stays wherever it was.</summary>
        private static void EmptyIntoInventory(Player p)
        {
            var inv = p.GetInventory();
            foreach (var item in new List<ItemDrop.ItemData>(Inventory.GetAllItems()))
            {
                var pos = inv.FindEmptySlot(true);
                // Stops at the first full backpack; the rest stay in the grid for a later call.
                if (pos.x < 0) break;
                Inventory.m_inventory.Remove(item);
                if (!p.IsItemEquiped(item)) item.m_equipped = false; // don't free one behind a cell that wears it
                item.m_gridPos = pos;
                inv.m_inventory.Add(item);
            }
            Inventory.Changed(false, false);
            inv.Changed(false, false);
            SyncExtraUtilities(p);
        }

        /// <summary>
        /// Move a gear piece into the backpack so it can be upgraded there. Returns false (with
        /// a message) only when the backpack has no room — caller blocks the upgrade then.
        /// </summary>
        public static bool PrepareUpgrade(Player p, ItemDrop.ItemData item)
        {
            // A piece that isn't in the grid needs no move, so the upgrade goes ahead.
            if (item == null || !Inventory.ContainsItem(item)) return true;

            var inv = p.GetInventory();
            var pos = inv.FindEmptySlot(true);
            if (pos.x < 0)
            {
                p.Message(MessageHud.MessageType.Center, "Free an inventory slot to upgrade gear you're wearing");
                return false;
            }

            // The piece isn't taken off. If vanilla still wears it, the next Sync finds it worn
            // from the backpack and moves it back into its cell.
            Inventory.m_inventory.Remove(item);
            item.m_gridPos = pos;
            inv.m_inventory.Add(item);
            Inventory.Changed(false, false);
            inv.Changed(false, false);
            return true;
        }

        public static string Label(GearSlot slot)
        {
            switch (slot)
            {
                case GearSlot.Helmet: return "Head";
                case GearSlot.Cape: return "Cape";
                case GearSlot.Chest: return "Chest";
                case GearSlot.Trinket: return "Trinket";
                case GearSlot.Legs: return "Legs";
                case GearSlot.Utility: return "Utility";
            }

            // None has no label.
            return "";
        }
    }
}
