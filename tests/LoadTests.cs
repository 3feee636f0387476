/*
 * Checks start-up and live config handling. Loading writes every current section, removes the old
 * quiver-panel section with a log line, and keeps the values of known keys. An edited value only
 * takes effect after a delay, and out-of-range values are clamped.
 */
using System.IO;
using Xunit;

namespace Quiver.Tests
{
    public class LoadTests : HostRun
    {
        [Fact]
        public void Load_WritesAllSections_AndDropsOldQuiverPanelEntries()
        {
            // An old-format section is seeded next to a General value, so the load can be seen
            // dropping the one and writing the other back as False.
            Start("[3 - Quiver panel]", "QuiverX = 40", "", "[1 - General]", "CountWeight = false");
            string config = File.ReadAllText(ConfigPath);
            foreach (var section in new[] { "[1 - General]", "[2 - Radial menu]", "[3 - Panel layout]", "[4 - Gear panel]", "[5 - Quick slots]" })
                Assert.Contains(section, config);
            Assert.DoesNotContain("3 - Quiver panel", config);
            Assert.Contains("CountWeight = False", config);
            Assert.Contains("Removed old \"3 - Quiver panel\" settings", Out.ToString());
            Assert.Contains("DalnoDor 2.1.1 loaded", Out.ToString());
            Assert.DoesNotContain("Error", Out.ToString());
        }

        [Fact]
        public void ConfigEdit_AppliesAboutHalfASecondLater_Clamped()
        {
            Start();
            Run("open");
            SetConfig("UtilitySlots", "3");
            Run("frames 2");
            // Two frames after the edit the height is still 3; it only changes once the wait has
            // passed.
            Assert.Equal(3, GearStore.Inventory.GetHeight());
            Run("wait 1.5");
            Assert.Equal(4, GearStore.Inventory.GetHeight());
            Assert.Equal(8, ExtraPanel.Gear.Grid.m_elements.Count);
            Assert.Equal("Utility slots: 3", LastMessage);

            // 9 is above the limit, so it is expected clamped to 4, and the gear grid grows to 5
            // rows, one more than the slot count, just as 3 slots gave 4.
            SetConfig("UtilitySlots", "9");
            Run("wait 1.5");
            Assert.Equal(4, Plugin.UtilitySlots.Value);
            Assert.Equal(5, GearStore.Inventory.GetHeight());
        }
    }
}
