using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quiver.Tests
{
    // Each test starts the example host in a folder of its own and runs its commands; the stores are static, so
    // tests run one at a time.
    public abstract class HostRun : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "quiver-test-" + Guid.NewGuid().ToString("N"));
        protected readonly StringWriter Out = new StringWriter();
        private readonly TextWriter _console = System.Console.Out;

        protected string ConfigPath => Path.Combine(Folder, "brilara.quiver.cfg");
        protected static Player P => Player.m_localPlayer;

        protected void Start(params string[] config)
        {
            Directory.CreateDirectory(Folder);
            if (config.Length > 0) File.WriteAllLines(ConfigPath, config);
            System.Console.SetOut(Out);
            Host.Start(Folder);
        }

        protected void Run(params string[] lines) { foreach (var line in lines) Host.Run(line); }

        // "Name xN" for each item, in grid order.
        protected static string Items(Inventory inventory) => string.Join(", ", inventory.GetAllItems()
            .OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).Select(i => $"{i.m_shared.m_name} x{i.m_stack}"));

        protected static string LastMessage => MessageHud.s_messages.LastOrDefault();

        // Sets a config value in the file, as a player's edit would.
        protected void SetConfig(string key, string value) =>
            File.WriteAllLines(ConfigPath, File.ReadAllLines(ConfigPath).Select(l => l.StartsWith(key + " =") ? $"{key} = {value}" : l));

        public void Dispose()
        {
            EngineLoop.Quit();
            System.Console.SetOut(_console);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
