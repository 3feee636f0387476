/*
 * Entry point of the plugin. Awake binds every setting, drops an orphaned settings section, starts
 * a file watcher, adds the radial menu, quick slot bar and slot label components, and applies the
 * Harmony patches. Update then runs each frame: it reloads the config a moment after an outside
 * edit and calls ExtraPanel.LateLayout, and only while the master switch is on does it pass the
 * local player to GearStore.Sync and the quick slot keys. The watcher's thread and the main thread
 * share just one volatile flag; the reload itself happens on the main thread. OnDestroy stops the
 * watcher and removes the patches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Quiver {

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "brilara.quiver";
    public const string Name = "DalnoDor";
    public const string Version = "2.1.1";

    internal static BepInEx.Logging.ManualLogSource Log;

    /// <summary>
    /// These static entries stay null until Awake binds them, and the patches and components read
    /// their Value, so nothing may read them before Awake has run.
    /// </summary>
    internal static ConfigEntry<bool> ModEnabled, CountWeight, AutoRefill, PickupTopUp, CtrlClickToQuiver, DropOnDeath;
    internal static ConfigEntry<KeyboardShortcut> RadialKey;
    internal static ConfigEntry<float> RadialSensitivity, RadialScale;
    internal static ConfigEntry<bool> GearEnabled;
    internal static ConfigEntry<int> UtilitySlots;
    internal static ConfigEntry<bool> PouchEnabled, ShowHud;
    internal static ConfigEntry<float> HudY;
    // panel layout (connection + offset), set by dragging the panels. Connection "" = not connected (offset from the
    // inventory's top right).
    internal static ConfigEntry<string> QuiverDock, GearDock, PouchDock;
    internal static ConfigEntry<float> QuiverX, QuiverY, GearX, GearY, PouchX, PouchY;
    /// <summary>
    /// Indexes 0 to 2 are the food keys and 3 to 5 the potion keys; PouchStore.GetSlot maps an
    /// index to column index % 3 and row index / 3, so index 4 is the middle potion slot.
    /// </summary>
    internal static readonly ConfigEntry<KeyCode>[] PouchKeys = new ConfigEntry<KeyCode>[6];

    private Harmony _harmony;
    private FileSystemWatcher _configWatcher;
    /// <summary>
    /// The watcher raises its events on a worker thread, while Update reads this flag on the main
    /// thread.
    /// </summary>
    private volatile bool _configChanged;
    /// <summary>
    /// A negative value means no reload is pending; otherwise it holds the unscaled time at which
    /// to reload.
    /// </summary>
    private float _configReloadAt = -1f;

    private void Awake()
    {
        Log = Logger;
        ModEnabled = Config.Bind("1 - General", "Enabled", true, "Master switch for the whole mod.");
        CountWeight = Config.Bind("1 - General", "CountWeight", true, "Items in the quiver and gear slots count toward your carry weight, like they would in your inventory.");
        AutoRefill = Config.Bind("1 - General", "AutoRefill", true, "When the equipped arrow stack runs out, keep shooting with the next stack in the quiver (same arrow first).");
        PickupTopUp = Config.Bind("1 - General", "PickupTopUp", true, "Arrows, food and potions you pick up top up matching stacks in the quiver and quick slots first.");
        CtrlClickToQuiver = Config.Bind("1 - General", "CtrlClickToQuiver", true, "Ctrl+click arrows (or armor) in your inventory with no chest open to put them in the quiver (or gear slots) instead of dropping them.");
        DropOnDeath = Config.Bind("1 - General", "DropOnDeath", true, "On: the quiver and gear slots go into your tombstone like the rest of your inventory. Off: you keep them.");
        RadialKey = Config.Bind("2 - Radial menu", "RadialKey", new KeyboardShortcut(KeyCode.R, KeyCode.LeftShift), "Hold to open the arrow wheel, move the mouse toward an arrow, release to equip it.");
        RadialSensitivity = Config.Bind("2 - Radial menu", "MouseSensitivity", 1f, new ConfigDescription("How far the mouse has to move to pick a slot. Higher = less movement needed.", new AcceptableValueRange<float>(0.2f, 5f)));
        RadialScale = Config.Bind("2 - Radial menu", "Scale", 1f, new ConfigDescription("Size of the arrow wheel.", new AcceptableValueRange<float>(0.5f, 2f)));
        QuiverDock = Config.Bind("3 - Panel layout", "QuiverConnectedTo", "", "What this panel is connected to, like \"Quiver:Right\" (Right, Left, Below or Above another panel). Empty = not connected; then X/Y are measured from the top-right corner of the inventory. Set by dragging panels in the inventory screen.");
        QuiverX = Config.Bind("3 - Panel layout", "QuiverX", 12f, "Offset from where it's connected (or from the inventory's top-right corner). Set by dragging.");
        QuiverY = Config.Bind("3 - Panel layout", "QuiverY", 0f, "Offset from where it's connected (or from the inventory's top-right corner). Set by dragging.");
        GearDock = Config.Bind("3 - Panel layout", "GearConnectedTo", "Quiver:Right", "What this panel is connected to, like \"Quiver:Right\" (Right, Left, Below or Above another panel). Empty = not connected; then X/Y are measured from the top-right corner of the inventory. Set by dragging panels in the inventory screen.");
        GearX = Config.Bind("3 - Panel layout", "GearX", 0f, "Offset from where it's connected (or from the inventory's top-right corner). Set by dragging.");
        GearY = Config.Bind("3 - Panel layout", "GearY", 0f, "Offset from where it's connected (or from the inventory's top-right corner). Set by dragging.");
        PouchDock = Config.Bind("3 - Panel layout", "QuickSlotsConnectedTo", "Gear:Below", "What this panel is connected to, like \"Quiver:Right\" (Right, Left, Below or Above another panel). Empty = not connected; then X/Y are measured from the top-right corner of the inventory. Set by dragging panels in the inventory screen.");
        PouchX = Config.Bind("3 - Panel layout", "QuickSlotsX", 0f, "Offset from where it's connected (or from the inventory's top-right corner). Set by dragging.");
        PouchY = Config.Bind("3 - Panel layout", "QuickSlotsY", 0f, "Offset from where it's connected (or from the inventory's top-right corner). Set by dragging.");
        GearEnabled = Config.Bind("4 - Gear panel", "Enabled", true, "Gear slots for helmet, chest, legs, cape, trinket and utility items next to the inventory. Gear you equip moves into these slots and frees up your inventory. Turning this off moves the gear back into your inventory.");
        UtilitySlots = Config.Bind("4 - Gear panel", "UtilitySlots", 1, new ConfigDescription("How many utility items (Megingjord belt, Demister wisp, Wishbone, ...) you can wear at once. 1 is vanilla. Changes apply right away; items in removed slots go back to your inventory.", new AcceptableValueRange<int>(1, 4)));
        // The gear slots are relaid as soon as the count changes, with whatever local player
        // exists at that moment.
        UtilitySlots.SettingChanged += (_, __) => GearStore.Relayout(Player.m_localPlayer);
        PouchEnabled = Config.Bind("5 - Quick slots", "Enabled", true, "3 food and 3 potion slots next to the inventory, used with their own keys without opening the inventory.");
        // This needs one default per PouchKeys entry, in slot order.
        KeyCode[] defaults = { KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V, KeyCode.B, KeyCode.N };
        for (int index = 0; index < PouchKeys.Length; index++)
        {
            // Names come out as Food1Key to Food3Key, then Potion1Key to Potion3Key: index 3 gives
            // 3 - 2 = 1.
            string slot = index < 3 ? "Food" + (index + 1) + "Key" : "Potion" + (index - 2) + "Key";
            PouchKeys[index] = Config.Bind("5 - Quick slots", slot, defaults[index], "Eats/drinks what's in this slot. Vanilla actions on the same key (X sit, C walk, V auto-pickup) are skipped while it's used.");
        }
        ShowHud = Config.Bind("5 - Quick slots", "ShowHud", true, "Show the quick slots at the bottom of the screen while playing.");
        HudY = Config.Bind("5 - Quick slots", "HudY", 150f, "Distance of the quick slot bar from the bottom of the screen (at 1080p).");
        // This runs before the watcher starts, so the Save it may do doesn't schedule a reload.
        RemoveOldSettings();
        WatchConfigFile();

        gameObject.AddComponent<RadialMenu>();
        gameObject.AddComponent<PouchHud>();
        gameObject.AddComponent<SlotLabels>();
        _harmony = new Harmony(Guid);
        // Every HarmonyPatch class in this assembly is applied under the Guid id, which
        // UnpatchSelf in OnDestroy uses to remove exactly these patches.
        _harmony.PatchAll(typeof(Plugin).Assembly);
        Log.LogInfo($"{Name} {Version} loaded");
    }

    // One-time cleanup: the settings page used to write a "3 - Quiver panel" section with its own copies of the layout; the layout
    // now lives under "3 - Panel layout".
    private void RemoveOldSettings()
    {
        try
        {
            // OrphanedEntries isn't public, so it is read through reflection; if the property is
            // missing or has another type, the method leaves the file alone.
            PropertyInfo orphaned = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries");
            if (orphaned?.GetValue(Config, null) is not Dictionary<ConfigDefinition, string> entries) return;
            List<ConfigDefinition> old = new List<ConfigDefinition>();
            foreach (ConfigDefinition definition in entries.Keys) if (definition.Section == "3 - Quiver panel") old.Add(definition);
            // The file is saved only when an old entry was actually removed.
            if (old.Count == 0) return;
            foreach (ConfigDefinition definition in old) entries.Remove(definition);
            Config.Save();
            Log.LogInfo("Removed old \"3 - Quiver panel\" settings (use QuiverX/QuiverY under \"3 - Panel layout\")");
        }
        catch (Exception e) { Log.LogWarning("Couldn't remove old settings: " + e.Message); }
    }

    // Edits made in the config file while the game runs apply by themselves: the watcher flags a change and Update reloads the
    // file half a second later, so a write still in progress isn't read.
    private void WatchConfigFile()
    {
        try
        {
            // Only the config file's own name is watched, not the rest of the folder.
            _configWatcher = new FileSystemWatcher(Path.GetDirectoryName(Config.ConfigFilePath), Path.GetFileName(Config.ConfigFilePath));
            _configWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
            _configWatcher.Changed += OnConfigFileChanged;
            _configWatcher.Created += OnConfigFileChanged;
            // Created and Renamed are handled too, so a save that replaces the file is caught as
            // well as one that writes into it.
            _configWatcher.Renamed += OnConfigFileChanged;
            _configWatcher.EnableRaisingEvents = true;
        }
        catch (Exception e) { Log.LogWarning("Can't watch the config file, edits apply after a restart: " + e.Message); }
    }

    /// <summary>
    /// Runs on the watcher's thread, so it only sets the flag and touches no game state.
    /// </summary>
    private void OnConfigFileChanged(object sender, FileSystemEventArgs e) => _configChanged = true;

    private void ReloadConfigIfChanged()
    {
        // Each new change pushes the deadline back: flags seen at 10.0 s and 10.3 s move the
        // reload to 10.8 s, so a burst of writes gives one reload. Unscaled time keeps this
        // working while the game's time scale is zero.
        if (_configChanged)
        {
            _configChanged = false;
            _configReloadAt = Time.unscaledTime + 0.5f;
        }
        if (_configReloadAt < 0f || Time.unscaledTime < _configReloadAt) return;
        // The deadline is cleared before reloading, so a failing reload is logged once and not
        // retried every frame.
        _configReloadAt = -1f;
        try
        {
            Config.Reload();
            Log.LogInfo("Config reloaded from file");
        }
        catch (Exception e) { Log.LogWarning("Config reload failed: " + e.Message); }
    }

    private void Update()
    {
        ReloadConfigIfChanged();
        // This runs before the master switch check, so it still runs while the mod is disabled.
        ExtraPanel.LateLayout();
        if (!ModEnabled.Value) return;
        Player player = Player.m_localPlayer;
        // m_localPlayer is null outside a world; HandleKeys returns early through CanUse's null
        // check.
        GearStore.Sync(player);
        PouchHud.HandleKeys(player);                 // quick food/mead keys, only while actually playing (chat/menu guarded)
    }

    private void OnDestroy()
    {
        // The watcher is disposed first, so no new change flag is set while the patches are being
        // removed.
        _configWatcher?.Dispose();
        _harmony?.UnpatchSelf();
    }

    // The mod's keys shouldn't act while the player is typing somewhere (chat, console, text input, map pin, text viewer).
    internal static bool IsTyping()
    {
        // Chat and TextViewer may have no instance yet, so both are null-checked before they are
        // asked.
        return (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() || TextInput.IsVisible() || Minimap.InTextInput() || (TextViewer.instance != null && TextViewer.instance.IsVisible());
    }
}
}
