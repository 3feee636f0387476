/*
 * Checks the quick slots: a food row and a potion row. Ctrl-click sends food and mead to their
 * rows until they are full, and each slot's key eats or drinks from it in place of that key's
 * vanilla action. The keys do nothing while typing in chat or while dead. Key hints and empty-slot
 * labels are drawn through the GUI stub, whose Drawn list the tests read.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Quiver.Tests
{
    public class QuickSlotTests : HostRun
    {
        [Fact]
        public void CtrlClick_FoodAndMeadToTheirRows_UntilFull()
        {
            Start();
            Run("give CookedMeat 5", "open", "click backpack 0 0 ctrl", "give HealthMead 2", "click backpack 0 0 ctrl");
            Assert.Equal("CookedMeat x5, HealthMead x2", Items(PouchStore.Inventory));
            // Mead goes to the second row, y 1, and food to the first.
            Assert.Equal(1, PouchStore.Inventory.GetItemAt(0, 1).m_gridPos.y);

            // With PickupTopUp off, added meat is expected to form new stacks; judging by these
            // lists a stack holds 20, so three food cells take 60 of the 85 and 25 stay in the
            // backpack.
            Plugin.PickupTopUp.Value = false;
            Run("give CookedMeat 80", "click backpack 0 0 ctrl", "click backpack 1 0 ctrl");
            Assert.Equal("CookedMeat x20, CookedMeat x20, CookedMeat x5, HealthMead x2", Items(PouchStore.Inventory));
            Run("click backpack 2 0 ctrl");
            Assert.Equal("CookedMeat x20, CookedMeat x20, CookedMeat x20, HealthMead x2", Items(PouchStore.Inventory));
            Assert.Equal("Food slots are full", LastMessage);
            Assert.Equal(25, P.GetInventory().GetAllItems().Sum(i => i.m_stack));
        }

        [Fact]
        public void QuickKeys_EatAndDrink_SkipVanillaKeys_NotWhileTypingOrDead()
        {
            Start();
            Run("give CookedMeat 5", "open", "click backpack 0 0 ctrl", "give HealthMead 3", "click backpack 0 0 ctrl", "close",
                "press Z", "press V", "press X");
            Assert.Equal("CookedMeat x4, HealthMead x2", Items(PouchStore.Inventory));
            Assert.Equal(new[] { "CookedMeat" }, P.m_foods);
            Assert.True(P.m_autoPickup);
            Assert.False(P.m_sitting);

            // Unbinding the second key hands X back to the game, so pressing it makes the player
            // sit.
            Plugin.PouchKeys[1].Value = KeyCode.None;
            Run("press X");
            Assert.True(P.m_sitting);

            Assert.Contains(GUI.Drawn, c => c.Text == "CookedMeat");
            // Key hints are the labels 54 wide, one for each slot in order; the unbound slot shows
            // an empty string.
            Assert.Equal(new[] { "Z", "", "C", "V", "B", "N" }, GUI.Drawn.Where(c => c.Rect.width == 54f && c.Kind == "label").Select(c => c.Text).Distinct());
            Run("open");
            // Opening the inventory stops the quick-slot icon being drawn.
            Assert.DoesNotContain(GUI.Drawn, c => c.Text == "CookedMeat");

            // Chat is opened and closed around the key press, and the player is then dead, so
            // neither Z press may eat anything.
            Run("chat", "press Z", "chat");
            P.m_dead = true;
            Run("press Z");
            Assert.Equal("CookedMeat x4, HealthMead x2", Items(PouchStore.Inventory));

            P.m_dead = false;
            P.m_statusEffects.Clear();
            Run("click quickslots 0 1 right");
            // A right-click on the mead cell drinks one of its two.
            Assert.Equal("HealthMead x1", Items(PouchStore.Inventory).Split(", ")[1]);
        }

        [Fact]
        public void SlotLabels_OnEmptyCellsOnly_WithKeys()
        {
            Start("[4 - Gear panel]", "UtilitySlots = 2");
            Run("give LeatherHelmet", "equip LeatherHelmet", "give HealthMead", "open", "click backpack 0 0 ctrl");
            var labels = GUI.Drawn.Where(c => c.Kind == "label").Select(c => c.Text).Distinct().ToArray();
            // There is no Helmet label because the worn helmet fills that cell, while Potion still
            // shows on the row's other empty cell.
            Assert.Equal(new[] { "Cape", "Chest", "Trinket", "Legs", "Utility", "Food", "Z", "X", "C", "V", "Potion", "B", "N" }, labels);
            Assert.Equal("1", SlotLabels.KeyName(KeyCode.Alpha1));
            // Pixel (0,0) of the panel's background sprite must be opaque enough to pass the
            // image's alpha hit test.
            Assert.True(ExtraPanel.Quiver.Root.GetComponent<UnityEngine.UI.Image>().sprite.texture.GetPixel(0, 0).a >= 0.5f);
        }
    }
}
