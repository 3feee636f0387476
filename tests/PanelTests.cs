/*
 * Checks the extra panels beside the inventory. Drag and drop refuses items a panel does not
 * accept and allows drops and swaps. Docked panels move together when one is dragged, and
 * Shift-drag pulls one off while a drop near another panel docks it again. A double-click resets a
 * panel's position and dock. A dock cycle in the config must not hang, the stores count toward
 * weight unless CountWeight is off, and the master switch turns the whole mod off.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Quiver.Tests
{
    public class PanelTests : HostRun
    {
        [Fact]
        public void DragAndDrop_RefusesWrongItems_AllowsDropsAndSwaps()
        {
            Start();
            Run("give Wood", "give LeatherHelmet", "give HealthMead", "give FireArrow 5", "give WoodArrow 5", "open");
            // The first click picks up the backpack item and the second tries to drop it, so each
            // pair is one drag.
            Run("click backpack 0 0", "click quiver 0 0");
            Assert.Equal("Only arrows and bolts fit in the quiver", LastMessage);
            Run("click backpack 0 0", "click backpack 1 0", "click gear 0 1");
            Assert.Equal("That doesn't go in this slot", LastMessage);
            Run("click gear 0 0", "frames 2");
            Assert.Equal("LeatherHelmet", P.m_helmetItem.m_shared.m_name);
            Run("click backpack 2 0", "click quickslots 0 0");
            Assert.Equal("Only food goes in these slots", LastMessage);
            Run("click quickslots 0 1");
            Assert.Equal("HealthMead x1", Items(PouchStore.Inventory));

            Run("click backpack 4 0", "click quiver 0 0", "click quiver 0 0", "click backpack 0 0");
            Assert.Equal("Only arrows and bolts fit in the quiver", LastMessage);
            Run("click backpack 3 0");
            Assert.Equal("FireArrow x5", Items(QuiverStore.Inventory));
            Assert.Equal("Wood x1, WoodArrow x5", Items(P.GetInventory()));
        }

        [Fact]
        public void Panels_SitBesideInventory_DragAsStack_PullOff_Reconnect_Reset()
        {
            Start();
            Run("open");
            // Default layout: the quiver sits 12 right of -210 (its QuiverX), the gear panel 94 to
            // its right, and the quick slots 230 below the gear panel at the same x.
            Assert.Equal(new Vector2(-210f + 12f, 300f), ExtraPanel.Quiver.TopLeft());
            Assert.Equal(new Vector2(-198f + 94f, 300f), ExtraPanel.Gear.TopLeft());
            Assert.Equal(new Vector2(-104f, 300f - 230f), ExtraPanel.Pouch.TopLeft());

            // Docked panels move with the quiver: gear goes from (-104,300) by (100,-50) to
            // (-4,250), and the quick slots from (-104,70) to (-4,20).
            Run("drag quiver 100 -50");
            Assert.Equal(new Vector2(-4f, 250f), ExtraPanel.Gear.TopLeft());
            Assert.Equal(new Vector2(-4f, 20f), ExtraPanel.Pouch.TopLeft());

            // Shift-drag moves only the gear panel, 300 right to x 296, and clears its dock; the
            // saved GearX of 506 is that x measured from -210.
            Run("drag gear 300 0 shift");
            Assert.Equal("Panel disconnected", MessageHud.s_messages[^1]);
            Assert.Equal("", Plugin.GearDock.Value);
            Assert.Equal(new Vector2(296f, 250f), ExtraPanel.Gear.TopLeft());
            Assert.Contains("GearX = 506", File.ReadAllText(ConfigPath));

            // Dropped near the quiver, the panel docks again and snaps to its right side at
            // (-4,250), not at the raw (6,255).
            Run("drag gear -290 5");
            Assert.Equal("Panels connected (Shift+drag to pull one off)", LastMessage);
            Assert.Equal("Quiver:Right", Plugin.GearDock.Value);
            Assert.Equal(new Vector2(-4f, 250f), ExtraPanel.Gear.TopLeft());

            // The drag of 5000 is clamped so the quiver stops at x 920.
            Run("doubleclick quiver", "drag quiver 5000 0");
            Assert.Equal(920f, ExtraPanel.Quiver.TopLeft().x);
            // The second double-click puts the quiver back at its default, which is written as
            // QuiverX = 12 again.
            Run("doubleclick quiver");
            Assert.Contains("QuiverX = 12", File.ReadAllText(ConfigPath));
            Run("close");
            Assert.False(ExtraPanel.Quiver.Visible || ExtraPanel.Gear.Visible || ExtraPanel.Pouch.Visible);
        }

        [Fact]
        public void ConnectionCycleInConfig_DoesNotHang_AndResetFreesIt()
        {
            // Gear and quick slots name each other as anchors, a cycle the layout must not follow
            // for ever.
            Start("[3 - Panel layout]", "GearConnectedTo = QuickSlots:Below", "QuickSlotsConnectedTo = Gear:Below");
            Run("open", "doubleclick quickslots");
            Assert.Equal("", Plugin.PouchDock.Value);
            Run("doubleclick gear");
            Assert.Equal("Quiver:Right", Plugin.GearDock.Value);
            // After both resets the quick slots, no longer docked to anything, are expected at
            // (-210,300).
            Assert.Equal(new Vector2(-210f, 300f), ExtraPanel.Pouch.TopLeft());
        }

        [Fact]
        public void Weight_CountsStores_UnlessCountWeightOff()
        {
            Start();
            Run("give WoodArrow 20", "open", "click backpack 0 0 ctrl", "give LeatherHelmet", "equip LeatherHelmet",
                "give CookedMeat 4", "click backpack 0 0 ctrl", "give Wood 2");
            Assert.Equal(4f + 2f + 1f + 2f, P.GetInventory().GetTotalWeight(), 3);
            Plugin.CountWeight.Value = false;
            // With CountWeight off, the items kept in the stores stop counting, leaving 4 of the
            // 9.
            Assert.Equal(4f, P.GetInventory().GetTotalWeight(), 3);
        }

        [Fact]
        public void MasterSwitchOff_NothingOfTheModActs()
        {
            // With the master switch off, none of the mod's panels, moves or keys may act.
            Start("[1 - General]", "Enabled = false");
            Run("give CookedMeat 2", "give WoodArrow 10", "open", "click backpack 0 0 ctrl", "give LeatherHelmet", "equip LeatherHelmet",
                "hold LeftShift", "press R", "press Z", "show");
            Assert.False(ExtraPanel.Quiver.Visible || ExtraPanel.Gear.Visible || ExtraPanel.Pouch.Visible);
            Assert.Equal(0, QuiverStore.Inventory.NrOfItems() + GearStore.Inventory.NrOfItems() + PouchStore.Inventory.NrOfItems());
            Assert.Equal("LeatherHelmet x1, WoodArrow x10", Items(P.GetInventory()));
            // Shift+R and Z keep their vanilla effect: hand items hidden and no food eaten.
            Assert.True(P.m_handItemsHidden);
            Assert.Empty(P.m_foods);
            Assert.Equal(2f, P.GetInventory().GetTotalWeight(), 3);
        }
    }
}
