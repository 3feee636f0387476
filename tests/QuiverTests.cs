/*
 * Xunit tests that script a game session through HostRun's Run commands and then check the quiver,
 * gear and pouch stores, the player's inventory and the last message. Each test calls Start,
 * issues commands, and compares item lists formatted by Items. Several tests change a Plugin
 * setting halfway, so the second half checks the other behaviour against the state the first half
 * left behind.
 */
using Xunit;

namespace Quiver.Tests
{
    public class QuiverTests : HostRun
    {
        [Fact]
        public void PickUp_TopsUpMatchingQuiverStacks_RestToBackpack()
        {
            Start();
            // Worked numbers: the ctrl-click puts 10 wood arrows in the quiver. The later 30 and
            // 70 fill that stack to 100, the 10 left over stay in the backpack, and the fire
            // arrows match no quiver stack.
            Run("give WoodArrow 10", "open", "click backpack 0 0 ctrl", "give WoodArrow 30", "give FireArrow 20", "give WoodArrow 70");
            Assert.Equal("WoodArrow x100", Items(QuiverStore.Inventory));
            Assert.Equal("FireArrow x20, WoodArrow x10", Items(P.GetInventory()));

            // With top-up off, the next ctrl-click adds the leftover 10 as a second quiver stack.
            // The first two HealthMead leave the backpack but never reach the quiver.
            Plugin.PickupTopUp.Value = false;
            Run("click backpack 1 0 ctrl", "give HealthMead 2", "click backpack 1 0 ctrl", "give HealthMead 1");
            Assert.Equal("WoodArrow x100, WoodArrow x10", Items(QuiverStore.Inventory));
            Assert.Equal("FireArrow x20, HealthMead x1", Items(P.GetInventory()));
        }

        [Fact]
        public void CtrlClick_MovesAmmoToQuiver_UntilFull()
        {
            Start();
            Run("give WoodArrow 650", "open");
            // 650 arrows make six and a half stacks of 100. The quiver takes six, so the seventh
            // click finds it full and leaves 50 behind.
            for (int x = 0; x < 7; x++) Run($"click backpack {x} 0 ctrl");
            Assert.Equal(6, QuiverStore.Inventory.NrOfItems());
            Assert.Equal("WoodArrow x50", Items(P.GetInventory()));
            Assert.Equal("The quiver is full", LastMessage);
        }

        [Fact]
        public void Shooting_SpendsQuiverArrows_RefillsSameArrowFirst_OrStopsWithoutAutoRefill()
        {
            Start();
            // Five fire arrows and 102 wood arrows go to the quiver, and three shots spend three
            // wood arrows, leaving 99. The ammo stays WoodArrow and does not switch to the fire
            // arrows.
            Run("give Bow", "equip Bow", "give FireArrow 5", "open", "click backpack 1 0 ctrl", "give WoodArrow 102",
                "click backpack 1 0 ctrl", "click backpack 2 0 ctrl", "click quiver 0 2 right", "shoot 3");
            Assert.Equal("FireArrow x5, WoodArrow x99", Items(QuiverStore.Inventory));
            Assert.Equal("WoodArrow", P.GetAmmoItem().m_shared.m_name);
            Assert.Equal("Bow x1", Items(P.GetInventory()));

            Plugin.AutoRefill.Value = false;
            // Without auto refill, five shots use up the selected fire arrows and the sixth fails,
            // with no switch to the wood stack.
            Run("click quiver 0 0 right", "shoot 6");
            Assert.Equal("WoodArrow x99", Items(QuiverStore.Inventory));
            Assert.Equal("Out of arrows", LastMessage);
            // Selecting the wood stack by hand lets one more shot spend it.
            Run("click quiver 0 1 right", "shoot");
            Assert.Equal("WoodArrow x98", Items(QuiverStore.Inventory));
        }

        [Fact]
        public void ArrowWheel_PicksTowardTheMouse_HoldsBackHideAndMouseLook()
        {
            Start();
            Run("give WoodArrow 5", "open", "click backpack 0 0 ctrl", "give FireArrow 5", "click backpack 0 0 ctrl",
                "give BronzeArrow 5", "click backpack 0 0 ctrl", "close");
            // Holding LeftShift and R opens the wheel, and this mouse movement points at
            // FireArrow.
            Run("hold LeftShift", "hold R", "mouse 87 -50");
            Assert.True(RadialMenu.IsOpen);
            Assert.Contains(UnityEngine.GUI.Drawn, c => c.Text == "FireArrow");
            Run("release R", "release LeftShift");
            Assert.Equal("FireArrow", P.GetAmmoItem().m_shared.m_name);
            // Releasing the wheel must not let the R press hide the hand items or let the mouse
            // movement turn the view.
            Assert.False(P.m_handItemsHidden);
            Assert.Equal(UnityEngine.Vector2.zero, P.m_lookYaw);

            // LeftShift stays held from here on, and at default settings this small movement is
            // too short to change the pick.
            Run("hold LeftShift", "hold R", "mouse -15 -9", "release R");
            Assert.Equal("FireArrow", P.GetAmmoItem().m_shared.m_name);
            Plugin.RadialSensitivity.Value = 5f;
            Plugin.RadialScale.Value = 2f;
            // After the sensitivity and scale are raised, the same movement picks BronzeArrow and
            // the wheel texture is drawn 120 wide.
            Run("hold R", "mouse -15 -9");
            Assert.Contains(UnityEngine.GUI.Drawn, c => c.Kind == "texture" && c.Rect.width == 120f);
            Run("release R", "release LeftShift");
            Assert.Equal("BronzeArrow", P.GetAmmoItem().m_shared.m_name);
            Assert.False(RadialMenu.IsOpen);
        }

        [Fact]
        public void ArrowWheel_StaysShut_WhenTypingOrQuiverEmpty()
        {
            Start();
            // With an empty quiver, the wheel does not open and shift+R performs the hide action.
            Run("hold LeftShift", "press R");
            Assert.True(P.m_handItemsHidden);
            // While chat is open, R leaves the wheel shut even though the quiver has arrows.
            Run("give WoodArrow 5", "open", "click backpack 0 0 ctrl", "close", "chat", "press R");
            Assert.False(RadialMenu.IsOpen);
        }

        [Fact]
        public void Death_StoresGoToTombstone_OrAreKept()
        {
            Start();
            Run("give WoodArrow 20", "open", "click backpack 0 0 ctrl", "give LeatherHelmet", "equip LeatherHelmet",
                "give CookedMeat 2", "click backpack 0 0 ctrl", "give Wood 2", "die");
            Assert.Equal("Wood x2, WoodArrow x20, LeatherHelmet x1, CookedMeat x2", Items(Game.instance.m_tombstone.GetInventory()));
            Assert.Equal(0, QuiverStore.Inventory.NrOfItems() + GearStore.Inventory.NrOfItems() + PouchStore.Inventory.NrOfItems());

            Plugin.DropOnDeath.Value = false;
            // Two extra frames let post-death handling finish before the asserts run. The quiver
            // contents, the equipped helmet and the owner all survive.
            Run("give WoodArrow 20", "click backpack 0 0 ctrl", "give LeatherHelmet", "equip LeatherHelmet", "die", "frames 2");
            Assert.Equal("WoodArrow x20", Items(QuiverStore.Inventory));
            Assert.Equal("LeatherHelmet", P.m_helmetItem.m_shared.m_name);
            Assert.Equal(QuiverStore.Owner, P);
        }

        [Fact]
        public void SaveLoad_StoresComeBack_MisplacedGearHandedBack()
        {
            Start("[4 - Gear panel]", "UtilitySlots = 2");
            Run("give WoodArrow 20", "open", "click backpack 0 0 ctrl", "give Wisplight", "give Wishbone", "equip Wisplight",
                "equip Wishbone", "give HealthMead 3", "click backpack 0 0 ctrl", "click quiver 0 0 right", "save");
            // Restarting with one utility slot keeps Wishbone in gear and hands Wisplight back
            // unequipped.
            SetConfig("UtilitySlots", "1");
            Start();
            Assert.Equal("WoodArrow x20", Items(QuiverStore.Inventory));
            Assert.Equal("WoodArrow", P.GetAmmoItem().m_shared.m_name);
            Assert.Equal("HealthMead x3", Items(PouchStore.Inventory));
            Assert.Equal("Wishbone x1", Items(GearStore.Inventory));
            Assert.Equal("Wisplight x1", Items(P.GetInventory()));
            Assert.False(P.GetInventory().GetAllItems()[0].m_equipped);
        }
    }
}
