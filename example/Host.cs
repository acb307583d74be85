using BepInEx;
using DM;
using Landfall.TABS;
using Landfall.TABS.GameMode;
using Landfall.TABS.Workshop;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace QuickSceneExample
{
    // Plays QuickScene's hosts on the stand-ins of stubs/: BepInEx, which loads the plug-in, and
    // the game, which starts up around it. Each line of input is the text of a button to click.
    public static class Host
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: GAME [SCENE | MAPNAME=Map name]...");
                return;
            }

            Start(args[0]);
            Console.WriteLine("The game is starting...");
            Boot(args.Skip(1).ToArray());
            Console.WriteLine(ScreenText());

            string line;

            while ((line = Console.ReadLine()) != null)
            {
                Click(line.Trim());
                Console.WriteLine(ScreenText());
            }

            Engine.Quit();
        }

        // BepInEx's part: each [BepInPlugin] class of QuickScene.dll goes on a new GameObject.
        public static void Start(string game)
        {
            // Set before any plug-in is created, because AddComponent sends Awake at once and the
            // plug-in's files sit beside this game folder.
            Application.dataPath = Path.Combine(game, "TotallyAccurateBattleSimulator_Data");

            // Looked up next to the running host, not in the game folder given as the argument.
            var plugins = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "QuickScene.dll"));

            foreach (var type in plugins.GetTypes())
            {
                if (type.GetCustomAttribute<BepInPlugin>() != null)
                    new GameObject(type.Name).AddComponent(type);
            }

            // One frame, so the plug-in's coroutines step and its OnGUI runs once before the
            // game's objects exist.
            Engine.Frame();
        }

        // The game's part: its scenes and maps (MAPNAME=Map name), its content database and
        // services; then frames until the plug-in shows.
        public static void Boot(string[] scenes)
        {
            var database = new GameObject("ContentDatabase").AddComponent<ContentDatabase>();
            // Cleared because Start and Boot may run again in the same process, as the tests do,
            // and scenes from an earlier run must not stay loadable.
            Application.Scenes.Clear();

            foreach (var scene in scenes)
            {
                // At most two parts: "Town" is a scene only, and "Arena=Arena Map" is scene Arena
                // with a map named "Arena Map"; any later '=' stays in the name.
                var split = scene.Split('=', 2);
                Application.Scenes.Add(split[0]);

                if (split.Length == 2)
                    database.Maps.Add(new MapAsset { MapName = split[0], Entity = new DatabaseEntity { Name = split[1] } });
            }

            var locator = new GameObject("ServiceLocator").AddComponent<ServiceLocator>();
            locator.Services.Add(new SaveLoaderService());
            locator.Services.Add(new GameModeService());
            locator.Services.Add(new CustomContentLoaderModIO());

            // Stops at the first frame that draws anything, or after 100 frames if the plug-in
            // never draws.
            for (int frame = 0; frame < 100 && GUI.Drawn.Count == 0; frame++)
                Engine.Frame();
        }

        // A click on the buttons with that text, then a frame that shows what it did.
        public static void Click(string text)
        {
            // This frame answers the click while drawing the old screen; the second frame draws
            // the screen that the click leads to, since each frame clears Drawn first.
            Engine.Frame(text);
            Engine.Frame();
        }

        public static string ScreenText()
        {
            return "screen: " + string.Join(" | ", GUI.Drawn);
        }

        /// <summary>
        /// No members are needed: the plug-in only waits for a service of this type to be
        /// registered.
        /// </summary>
        public class SaveLoaderService : ISaveLoaderService
        {
        }
    }
}
