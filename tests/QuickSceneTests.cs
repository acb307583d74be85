/*
 * Runs the QuickScene plug-in through the example host in its own temporary game folder, and
 * checks the files, log output and drawn GUI that result. The constructor sends Console output to
 * a StringWriter so assertions can read every log line, and Dispose puts the console back. Most
 * tests use the same order: Write the config and shortcut files, then Host.Start, then Host.Boot,
 * then click "<" to open the panel. Dispose calls Engine.Quit, which sends OnDestroy to every
 * behaviour and empties the static behaviour and coroutine lists, so the next test starts from an
 * empty engine.
 */
using DM;
using Landfall.TABS.GameMode;
using Landfall.TABS.Workshop;
using QuickSceneExample;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuickSceneTests
{
    // The plug-in is started as the example host starts it, in a new game folder a test.
    // Its fields are static: the tests are in one class, so they run one at a time.
    public class QuickSceneTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh GUID folder, and no
        /// files carry over between tests.
        /// </summary>
        private readonly string game = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string folder;
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// This is captured before SetOut replaces Console.Out, so Dispose can restore the real
        /// console.
        /// </summary>
        private readonly TextWriter console = Console.Out;

        public QuickSceneTests()
        {
            folder = Path.Combine(game, "QuickScene");
            // The plug-in, Debug and SceneManager all print through Console, so Output holds
            // everything they log from here on.
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Engine.Quit();
            Console.SetOut(console);
            Directory.Delete(game, true);
        }

        private string Output => output.ToString();

        /// <summary>
        /// These files are written before Host.Start, so the plug-in reads them as they are instead
        /// of creating its defaults.
        /// </summary>
        private void Write(string config, string shortcuts)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "config.txt"), config);
            File.WriteAllText(Path.Combine(folder, "shortcutScene.txt"), shortcuts);
        }

        // Starts the plug-in and the game, then opens the panel.
        private void Run(string config, string shortcuts, params string[] scenes)
        {
            Write(config, shortcuts);
            Host.Start(game);
            Host.Boot(scenes);
            // Click runs one frame with "<" clicked and then one plain frame, so afterwards
            // GUI.Drawn holds the open panel.
            Host.Click("<");
        }

        [Fact]
        public void StartCreatesTheDefaultFilesAndKeepsEditedOnes()
        {
            // Nothing is written first, so the plug-in starts with an empty folder and must create
            // both files.
            Host.Start(game);

            Assert.Equal(
                "00_Simulation_Day_VC=Simulation\r\nUnitCreator_GamepadUI=Unit Creator\r\nEditor Scene=Map Editor",
                File.ReadAllText(Path.Combine(folder, "shortcutScene.txt")));
            Assert.Contains("InstantLoadEnabled=false", File.ReadAllText(Path.Combine(folder, "config.txt")));

            // Quit removes the first plug-in instance from Engine.Behaviours, so the second Start
            // runs on its own.
            Engine.Quit();
            Write("DebugEnabled=true", "Town");
            Host.Start(game);

            Assert.Equal("Town", File.ReadAllText(Path.Combine(folder, "shortcutScene.txt")));
            Assert.Contains("[QuickScene] Harmony patched successfully!", Output);
        }

        [Fact]
        public void StartThatFailsIsLoggedAsFatal()
        {
            Directory.CreateDirectory(game);
            // A file sits where the QuickScene folder should be, so setting up the folder fails
            // and the fatal path runs.
            File.WriteAllText(folder, "");

            Host.Start(game);

            Assert.Contains("Error: [QuickScene] Fatal error, mod loading failed", Output);
        }

        [Fact]
        public void ConfigSkipsBadLinesAndKeepsAFlagThatIsNotTrueOrFalseOff()
        {
            // Spaces around keys and values are trimmed. The blank line, the line without '=' and
            // the unknown key "Colour" are skipped. "yes" is neither true nor false, so
            // InstantLoadEnabled stays False. The last line sets InstantLoadScene to Town.
            Run(" DebugEnabled = true \r\n\r\nInstantLoadEnabled=yes\r\nInstantLoadScene\r\nColour=red\r\nInstantLoadScene = Town ",
                "Town", "Town");

            Assert.Contains("[QuickScene] InstantLoadEnabled=False\n[QuickScene] DebugEnabled=True\n[QuickScene] InstantLoadScene=Town\n", Output);
            Assert.Contains("[QuickScene] Instant load disabled.", Output);
            Assert.DoesNotContain("Scene loaded", Output);
        }

        [Fact]
        public void InstantLoadLoadsTheSceneAtMountAndEachLoadIsLoggedUntilDestroyed()
        {
            Write("InstantLoadEnabled=true\r\nInstantLoadScene=Town\r\nDebugEnabled=true", "Town");
            Host.Start(game);
            Host.Boot(new[] { "Town" });

            Assert.Contains("QuickScene Successfully loaded!\n[QuickScene] Instant load enabled.", Output);
            Assert.Contains("Scene loaded: Town\n[QuickScene] Loading scene: Town\n", Output);

            Engine.Quit();
            // The plug-in's OnDestroy has run, so this load prints only the scene line and no
            // "[QuickScene] Loading scene".
            TABSSceneManager.LoadScene("Town", false);

            Assert.EndsWith("Scene loaded: Town\n", Output);
        }

        [Fact]
        public void PanelShowsAButtonPerShortcutLineAndCloses()
        {
            // The blank line is skipped, and "Bare" is trimmed and used as both scene and label.
            // "C = Display=With equals" splits at the first '=' only, which gives 3 shortcuts. No
            // scenes are given to Boot.
            Run("DebugEnabled=true", "A=Alpha\r\n\r\n  Bare  \r\nC = Display=With equals\r\n");

            Assert.Equal(
                new[] { "Quick Scenes", "[X]", "Loaded: 3", "[Alpha]", "[Bare]", "[Display=With equals]", "[Reload]", "[Dump MapAssets]" },
                GUI.Drawn);
            Assert.Contains("[QuickScene] Loaded 3 scene shortcuts.", Output);
            Assert.Contains("[QuickScene] C => Display=With equals", Output);

            Host.Click("X");

            Assert.Equal(new[] { "[<]" }, GUI.Drawn);
        }

        [Fact]
        public void PanelMountsOnlyOnceTheGameIsUp()
        {
            Host.Start(game);
            // The game's objects are built by hand without a save loader service, so the plug-in's
            // wait for the game is never met.
            var locator = new GameObject("ServiceLocator").AddComponent<ServiceLocator>();
            locator.Services.Add(new GameModeService());
            locator.Services.Add(new CustomContentLoaderModIO());
            new GameObject("ContentDatabase").AddComponent<ContentDatabase>();

            for (int frame = 0; frame < 10; frame++)
                Engine.Frame();

            Assert.Empty(GUI.Drawn);
            Assert.DoesNotContain("Loading QuickScene!", Output);

            // Adding the missing save loader service is the only change, and it lets the panel
            // mount within the next frames.
            locator.Services.Add(new Host.SaveLoaderService());

            for (int frame = 0; frame < 10; frame++)
                Engine.Frame();

            // The plug-in logs "Loading QuickScene!", then the workshop map refresh runs its
            // callback, and only then does the plug-in report success.
            Assert.Contains("Loading QuickScene!\nWorkshop: refreshed Map content.\nQuickScene Successfully loaded!", Output);
            Assert.Equal(new[] { "[<]" }, GUI.Drawn);
        }

        [Fact]
        public void ShortcutLoadsAMapInSandboxModeAndAnyOtherNameAsAScene()
        {
            // Arena is both a game scene and a MapAsset named "Arena Map"; Town is only a scene.
            Run("", "Arena=Battle Arena\r\nTown=Old Town", "Arena=Arena Map", "Town");
            var gameModes = ServiceLocator.GetService<GameModeService>();

            // No MapAsset has MapName Town, so it loads as a plain scene and the game mode stays
            // unset.
            Host.Click("Old Town");

            Assert.Contains("Scene loaded: Town", Output);
            Assert.DoesNotContain("Loading map", Output);
            Assert.Null(gameModes.CurrentMode);

            Host.Click("Battle Arena");

            // Arena matches a MapAsset, so sandbox play starts, SandboxGameMode is set, and
            // LoadMap loads the scene "Arena".
            Assert.Contains("Started playing sandbox.\nLoading map: Arena Map\nScene loaded: Arena\n", Output);
            Assert.Equal(typeof(SandboxGameMode), gameModes.CurrentMode);
        }

        [Fact]
        public void ReloadRereadsTheListAndLogsOnlyErrorsWithDebugOff()
        {
            // The config is empty, so DebugEnabled is off.
            Run("", "Town");
            File.WriteAllText(Path.Combine(folder, "shortcutScene.txt"), "Arena=Battle Arena\r\nTown");

            Host.Click("Reload");

            // Skip(2) passes over the title and the [X] button.
            Assert.Equal(new[] { "Loaded: 2", "[Battle Arena]", "[Town]" }, GUI.Drawn.Skip(2).Take(3));

            File.Delete(Path.Combine(folder, "shortcutScene.txt"));
            Host.Click("Reload");

            Assert.Contains("Error: [QuickScene] Failed loading scene list.", Output);
            Assert.Contains("Loaded: 0", GUI.Drawn);
            // With debug off, every line that mentions QuickScene must be an error.
            Assert.All(Output.Split('\n').Where(line => line.Contains("[QuickScene]")), line => Assert.StartsWith("Error: ", line));
        }

        [Fact]
        public void DumpListsTheMapAssetsInTheDatabaseOrder()
        {
            Run("", "Town", "Zed=Zed Map", "Alp=Alp Map");

            Host.Click("Dump MapAssets");

            // Zed comes before Alp, so the dump follows the order in which Boot added maps, not
            // the names.
            Assert.Contains("[MapAsset] Zed | Zed Map\n[MapAsset] Alp | Alp Map\n", Output);
        }
    }
}
