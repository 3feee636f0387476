/*
 * Runs the plug-in from text commands instead of a live game. Start points Paths.ConfigPath at the
 * given folder before attaching every type marked with BepInPlugin, because each plug-in builds
 * its .cfg path from it in its constructor. It then sets up the singletons, GUI, game and chest,
 * and spawns the player from the save file. Run takes the first word of a line as the command and
 * prints bad input as "? message". After every command, failed or not, it advances exactly one
 * frame of its own. Show prints the backpack, the mod's stores, the panels and the player's state
 * as labelled rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using Quiver;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The start: loads the plug-in as the loader does, creates the game's objects and the local player, then runs one
// command a line from standard input, each a player's or the game's action, and a frame after it.
public static class Host
{
    public static InventoryGui Gui;
    public static Container Chest;
    /// <summary>
    /// Read afresh on every use, so after "die" spawns a new player, the following commands act on
    /// the new one.
    /// </summary>
    private static Player P => Player.m_localPlayer;

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "quiver-data");
        // Stops at end of input or at a line that trims to "quit".
        for (string line; (line = System.Console.ReadLine()) != null && line.Trim() != "quit";) Run(line);
        EngineLoop.Quit();
    }

    public static void Start(string folder)
    {
        EngineLoop.Quit();
        MessageHud.s_messages.Clear();
        Directory.CreateDirectory(folder);
        // Must come before AddComponent below, since BaseUnityPlugin's constructor combines this
        // path with the plug-in's GUID.
        Paths.ConfigPath = folder;
        var manager = new GameObject("BepInEx_Manager");
        // Every type in the plug-in's assembly that carries BepInPlugin becomes a component on one
        // shared manager object.
        foreach (var type in typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null)) manager.AddComponent(type);
        // Created before the player, whose Update reads Chat.instance to ignore input while chat
        // has focus.
        ZInput.instance = new ZInput();
        Chat.instance = new Chat();
        Hud.instance = new Hud();
        // Sized to the screen and centred on it: a 1920 by 1080 screen gives a canvas of that size
        // at (960, 540).
        var canvas = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        ((RectTransform)canvas.transform).anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Gui = canvas.AddComponent<InventoryGui>();
        // Game's Awake sets Game.instance, and m_saveFile is set before SpawnPlayer reads it; a
        // missing file gives a fresh player.
        var game = new GameObject("Game").AddComponent<Game>();
        game.m_saveFile = Path.Combine(folder, "character.save");
        Chest = new GameObject("Chest").AddComponent<Container>();
        game.SpawnPlayer();
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// Case-insensitive match on the shared name; the first match in list order wins, and null
    /// becomes an error in the callers.
    /// </summary>
    private static ItemDrop.ItemData Find(Inventory inventory, string name) =>
        inventory.GetAllItems().FirstOrDefault(i => i.m_shared.m_name.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Ignores case, so "leftshift" works; an unknown name throws ArgumentException, which Run
    /// prints.
    /// </summary>
    private static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    /// <summary>
    /// "chest" and "grave" share the one container grid, which shows whatever "open" chose; other
    /// names are panel ids.
    /// </summary>
    private static InventoryGrid Grid(string name) => name switch
    {
        "backpack" => Gui.m_playerGrid,
        "chest" or "grave" => Gui.m_containerGrid,
        _ => Panel(name).Grid,
    };

    /// <summary>
    /// First throws InvalidOperationException when no panel has the id, and Run prints it.
    /// </summary>
    private static ExtraPanel Panel(string name) => ExtraPanel.All.First(p => p.Id.Equals(name, StringComparison.OrdinalIgnoreCase));

    public static void Run(string line)
    {
        var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are skipped without running a frame.
        if (a.Length == 0 || a[0].StartsWith("#")) return;
        // Argument i as an integer, or the fallback when the line is shorter; a non-number throws
        // FormatException, which is caught below.
        int N(int i, int fallback) => a.Length > i ? int.Parse(a[i]) : fallback;
        // Only the exception types in the filter are printed; IndexOutOfRangeException covers a
        // missing argument, as in a bare "give". Any other exception leaves Run and ends the
        // program.
        try
        {
            switch (a[0])
            {
                case "give":
                    // Count defaults to 1; "give WoodArrow 150" makes one item of 150, which
                    // AddItem splits into stacks of at most 100.
                    var item = ObjectDB.CreateItem(a[1], N(2, 1)) ?? throw new ArgumentException("no such item: " + a[1]);
                    if (!P.GetInventory().AddItem(item)) P.Message(MessageHud.MessageType.Center, "Inventory full");
                    break;
                case "equip": P.EquipItem(Find(P.GetInventory(), a[1]) ?? throw new ArgumentException("not in the backpack: " + a[1])); break;
                // Stops at the first failed shot, such as when ammo runs out; each shot gets a
                // frame, plus Run's closing one.
                case "shoot": for (int i = N(1, 1); i > 0 && P.StartAttack(); i--) EngineLoop.RunFrame(); break;
                case "hit": P.Damage(40f); break;
                case "press": Input.SetKey(Key(a[1]), true); EngineLoop.RunFrame(); Input.SetKey(Key(a[1]), false); break;
                case "hold": Input.SetKey(Key(a[1]), true); break;
                case "release": Input.SetKey(Key(a[1]), false); break;
                case "mouse": Input.MoveMouse(new Vector2(N(1, 0), N(2, 0))); break;
                // Counts down to 2, so "frames 3" runs two frames here and Run's closing frame
                // makes three.
                case "frames": for (int i = N(1, 1); i > 1; i--) EngineLoop.RunFrame(); break;
                case "wait":
                    // Seconds are parsed in the invariant culture, so "0.5" means half a second in
                    // any locale; frames run with 20 ms sleeps until that much unscaled time has
                    // passed.
                    for (var end = Time.unscaledTime + float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture); Time.unscaledTime < end; Thread.Sleep(20)) EngineLoop.RunFrame();
                    break;
                // No argument opens no container. "grave" opens the last death's tombstone, which
                // is null before any death. Any other word opens the chest.
                case "open": Gui.Show(a.Length < 2 ? null : a[1] == "grave" ? Game.instance.m_tombstone : Chest); break;
                case "close": Gui.Hide(); break;
                case "click":
                    if (!InventoryGui.IsVisible()) throw new InvalidOperationException("the inventory is closed");
                    // The cell's column and row default to 0. A fifth word "right" right-clicks,
                    // "ctrl" uses the Move modifier, and anything else selects.
                    var pos = new Vector2i(N(2, 0), N(3, 0));
                    if (a.Length > 4 && a[4] == "right") Grid(a[1]).OnRightClick(pos);
                    else Grid(a[1]).OnLeftClick(pos, a.Length > 4 && a[4] == "ctrl" ? InventoryGrid.Modifier.Move : InventoryGrid.Modifier.Select);
                    break;
                case "drag": Drag(Panel(a[1]), new Vector2(N(2, 0), N(3, 0)), a.Length > 4 && a[4] == "shift"); break;
                case "doubleclick": Panel(a[1]).Root.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData { clickCount = 2 }); break;
                case "upgrade":
                    // Refreshed first so m_upgradeItems reflects the current inventory before the
                    // name is searched.
                    Gui.UpdateRecipeList();
                    Gui.m_craftUpgradeItem = Gui.m_upgradeItems.FirstOrDefault(i => i.m_shared.m_name.Equals(a[1], StringComparison.OrdinalIgnoreCase));
                    if (Gui.m_craftUpgradeItem == null) throw new ArgumentException("nothing to upgrade: " + a[1]);
                    Gui.DoCrafting(P);
                    break;
                case "repair": Gui.RepairOneItem(); break;
                case "chat": Chat.instance.m_focus = !Chat.instance.m_focus; break;
                case "die": P.OnDeath(); break;
                case "save": Game.instance.SavePlayer(P); break;
                case "show": Show(); break;
                default: throw new ArgumentException("unknown command: " + a[0]);
            }
        }
        catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException)
        {
            System.Console.WriteLine("? " + e.Message);
        }
        // Runs after failed commands too, so each processed line advances exactly one more frame.
        EngineLoop.RunFrame();
    }

    // Grabs the panel by its lid, as the mouse would; art that is transparent there takes no drag.
    private static void Drag(ExtraPanel panel, Vector2 delta, bool shift)
    {
        var corners = new Vector3[4];
        panel.Root.GetWorldCorners(corners);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so this is 5 units
        // below the middle of the top edge. For example, corners at (100, 500) and (300, 500) give
        // (200, 495).
        var lid = new Vector2((corners[1].x + corners[2].x) / 2f, corners[1].y - 5f);
        // A hidden panel, or an image that rejects the raycast there, throws instead of dragging.
        if (!panel.Visible || !panel.Root.GetComponent<Image>().IsRaycastLocationValid(lid, null)) throw new InvalidOperationException("nothing to grab there");
        Input.SetKey(KeyCode.LeftShift, shift);
        var data = new PointerEventData { position = lid };
        var handle = panel.Root.gameObject;
        handle.GetComponent<IBeginDragHandler>().OnBeginDrag(data);
        data.dragging = true;
        // Four equal steps with a frame after each: a delta of (40, -20) arrives as four moves of
        // (10, -5).
        for (int step = 0; step < 4; step++)
        {
            data.delta = delta / 4f;
            handle.GetComponent<IDragHandler>().OnDrag(data);
            EngineLoop.RunFrame();
        }
        handle.GetComponent<IEndDragHandler>().OnEndDrag(data);
        Input.SetKey(KeyCode.LeftShift, false);
    }

    private static void Show()
    {
        void Print(string label, object value) => System.Console.WriteLine($"{label,-12}{value}");
        // Listed row by row, left to right, each item with its grid position.
        string Items(Inventory inv) => string.Join(", ", inv.GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).Select(i => $"{i.m_gridPos} {i}"));
        Print("backpack", Items(P.GetInventory()));
        Print("quiver", Items(QuiverStore.Inventory));
        Print("gear", $"{GearStore.Inventory.GetWidth()}x{GearStore.Inventory.GetHeight()} " + Items(GearStore.Inventory));
        Print("quickslots", Items(PouchStore.Inventory));
        // Only while a container is open; labelled by its object's name in lower case, "chest" or
        // "tombstone".
        if (Gui.m_currentContainer != null) Print(Gui.m_currentContainer.gameObject.name.ToLower(), Items(Gui.m_currentContainer.GetInventory()));
        Print("worn", string.Join(", ", P.WornItems().Select(i => i.m_shared.m_name).Concat(GearStore.ExtraUtilities.Select(i => i.m_shared.m_name + " (extra)"))));
        Print("weight", $"{P.GetInventory().GetTotalWeight():0.##} of {P.GetMaxCarryWeight():0}, equipment {P.GetEquipmentWeight():0.##}");
        Print("effects", string.Join(", ", P.m_statusEffects.Select(e => e.m_name)) + "; foods: " + string.Join(", ", P.m_foods));
        Print("modifiers", string.Join(", ", Player.s_equipmentModifierSourceFields.Select((f, i) => $"{f.Name} {P.m_equipmentModifierValues[i]:0.##}")));
        // A panel docked to nothing prints empty quotes; the side follows a colon only when
        // DockTarget reports one.
        foreach (var panel in ExtraPanel.All)
            Print("panel", $"{panel.Id} {(panel.Visible ? "shown" : "hidden")} at {panel.TopLeft()} size {panel.Size}, connected to '{panel.DockTarget(out var side)?.Id}{(side == null ? "" : ":" + side)}'");
        Print("player", $"look {P.m_lookYaw}, hand items hidden {P.m_handItemsHidden}, sitting {P.m_sitting}, walking {P.m_walking}, auto pickup {P.m_autoPickup}");
        Print("messages", string.Join(" | ", MessageHud.s_messages.TakeLast(5)));
        // A label drawn with its shadow right before it is printed once.
        foreach (var call in GUI.Drawn.Where((c, i) => i + 1 == GUI.Drawn.Count || c.Kind != "label" || GUI.Drawn[i + 1].Text != c.Text)) Print("drawn", call);
    }
}
