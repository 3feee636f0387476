namespace Quiver
{
    // The stores are saved with the character: each grid is written under its own key in the player's custom data.
    internal static class SaveData
    {
        /// <summary>
        /// Fills the grid from what the character saved under this key; nothing saved leaves it as it is.
        /// </summary>
        public static void Load(Player player, string key, Inventory inventory)
        {
            if (player == null || !player.m_customData.TryGetValue(key, out var data)) return;
            inventory.Load(new ZPackage(data));
        }

        public static void Save(Player player, string key, Inventory inventory)
        {
            var pkg = new ZPackage();
            inventory.Save(pkg);
            player.m_customData[key] = pkg.GetBase64();
        }

        /// <summary>Hands an item back to the backpack; with no room it drops at the player's feet.</summary>
        public static void GiveBack(Player player, ItemDrop.ItemData item)
        {
            if (player.GetInventory().AddItem(item)) return;
            ItemDrop.DropItem(item, item.m_stack, player.transform.position, UnityEngine.Quaternion.identity);
            player.Message(MessageHud.MessageType.Center, "No room: dropped " + item.m_shared.m_name);
        }
    }
}
