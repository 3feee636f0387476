/*
 * Drives the host through scripted text commands and checks how worn gear lives in the gear
 * store's grid. Equipping moves the very item into its gear cell, and swapping returns the old
 * piece to the backpack. Taking a piece off needs backpack room. Extra utility slots follow the
 * config value, and upgrades and repairs reach worn pieces. Each test begins with Start,
 * optionally given config lines, and its commands run in order, so every step depends on the state
 * the earlier ones left.
 */
using System.Linq;
using Xunit;

namespace Quiver.Tests
{
    public class GearTests : HostRun
    {
        [Fact]
        public void Wearing_MovesIntoCell_SwapsBack_TakesOff()
        {
            Start();
            Run("give LeatherHelmet", "give Wood 10", "give BronzeHelmet", "equip LeatherHelmet");
            Assert.Equal("LeatherHelmet x1", Items(GearStore.Inventory));
            // Same, not Equal: the worn helmet must be the exact object sitting in gear cell
            // (0,0), not a copy of it.
            Assert.Same(GearStore.Inventory.GetItemAt(0, 0), P.m_helmetItem);

            Run("equip BronzeHelmet");
            Assert.Equal("BronzeHelmet", P.m_helmetItem.m_shared.m_name);
            // Given in order, the items took backpack cells 0, 1 and 2, so the swapped-out helmet
            // is expected in cell (2,0), the one BronzeHelmet left, with its equipped flag
            // cleared.
            Assert.Equal("LeatherHelmet", P.GetInventory().GetItemAt(2, 0).m_shared.m_name);
            Assert.False(P.GetInventory().GetItemAt(2, 0).m_equipped);

            // A right-click on the worn cell takes the piece off into the first free backpack
            // cell, (0,0), which is why BronzeHelmet now leads the listing.
            Run("open", "click gear 0 0 right");
            Assert.Null(P.m_helmetItem);
            Assert.Equal("BronzeHelmet x1, Wood x10, LeatherHelmet x1", Items(P.GetInventory()));

            // With the chest open, a ctrl-click on a worn cell sends the piece straight to the
            // chest and unequips it.
            Run("equip BronzeHelmet", "open chest", "click gear 0 0 ctrl");
            Assert.Equal("BronzeHelmet x1", Items(Host.Chest.GetInventory()));
            Assert.Null(P.m_helmetItem);

            // The large Wood stack leaves no backpack room, so the take-off is refused with that
            // message and the helmet stays worn.
            Run("equip LeatherHelmet", "give Wood 1550", "click gear 0 0 right");
            Assert.Equal("$inventory_full", LastMessage);
            Assert.Equal("LeatherHelmet", P.m_helmetItem.m_shared.m_name);

            // Dragged out of its cell into the chest, the piece is no longer worn.
            Run("open chest", "click gear 0 0", "click chest 4 1");
            Assert.Equal("BronzeHelmet x1, LeatherHelmet x1", Items(Host.Chest.GetInventory()));
            Assert.Null(P.m_helmetItem);
        }

        [Fact]
        public void ExtraUtilitySlots_AllWorn_ShrinkHandsBack_UnequipAllTakesOff()
        {
            // Three utility slots, so all three utility items can be worn at the same time, each
            // adding its own status effect.
            Start("[4 - Gear panel]", "UtilitySlots = 3");
            Run("give StrengthBelt", "give Wisplight", "give Wishbone", "equip StrengthBelt", "equip Wisplight", "equip Wishbone");
            Assert.Equal(new[] { "Demister", "Strength", "Wishbone" }, P.m_statusEffects.ConvertAll(e => e.m_name).OrderBy(n => n));
            Assert.Equal(new[] { -0.05f, 0.1f }, P.m_equipmentModifierValues);
            Assert.Equal(2f, P.GetEquipmentWeight());

            // Lowering the slot count at runtime is expected to push the pieces in the removed
            // slots back to the backpack and drop their effects, leaving only Wishbone worn.
            Plugin.UtilitySlots.Value = 1;
            Assert.Equal("StrengthBelt x1, Wisplight x1", Items(P.GetInventory()));
            Assert.Equal(new[] { "Wishbone" }, P.m_statusEffects.ConvertAll(e => e.m_name));
            Assert.Equal(new[] { 0f, 0.1f }, P.m_equipmentModifierValues);

            Plugin.UtilitySlots.Value = 2;
            Run("equip StrengthBelt", "frames 2");
            // Keeps a reference to the player from before death, so the checks below read that
            // object even if P changes after die.
            var dead = P;
            Run("die");
            Assert.Empty(dead.m_statusEffects);
            Assert.Empty(GearStore.ExtraUtilities);
        }

        [Fact]
        public void GearPanelOff_GearBackToBackpack()
        {
            Start();
            Run("give LeatherHelmet", "give DeerCape", "equip LeatherHelmet", "equip DeerCape", "open");
            // Turning the panel off at runtime empties the gear store into the backpack within two
            // frames and hides the panel.
            Plugin.GearEnabled.Value = false;
            Run("frames 2");
            Assert.Equal(0, GearStore.Inventory.NrOfItems());
            Assert.Equal("LeatherHelmet x1, DeerCape x1", Items(P.GetInventory()));
            Assert.False(ExtraPanel.Gear.Visible);
        }

        [Fact]
        public void UpgradeAndRepair_ReachGearSlots()
        {
            Start();
            Run("give LeatherHelmet", "equip LeatherHelmet", "upgrade LeatherHelmet");
            Assert.Equal(2, P.m_helmetItem.m_quality);
            Assert.Same(P.m_helmetItem, GearStore.Inventory.GetItemAt(0, 0));

            // The hit wears the helmet down, and the repair must bring it back to its full 250.
            Run("hit", "repair");
            Assert.Equal(250f, P.m_helmetItem.m_durability);

            // With the backpack full, the upgrade is refused with that message and the quality
            // stays at 2.
            Run("give Wood 1600", "upgrade LeatherHelmet");
            Assert.Equal(2, P.m_helmetItem.m_quality);
            Assert.Equal("Free an inventory slot to upgrade gear you're wearing", LastMessage);
        }
    }
}
