/*
 * Runs as a BepInEx plugin that reads scene shortcuts and config flags from text files in a
 * QuickScene folder beside the game's data folder. It loads a chosen entry either as a sandbox map
 * or as a plain scene. Awake sets the paths, writes default files if they are missing, reads the
 * config before the shortcut list, applies Harmony patches and starts a coroutine. The coroutine
 * waits for the game's services and content database before it creates the persistent menu object.
 * All shortcut and config state is static and shared with the menu.
 */
using BepInEx;
using HarmonyLib;
using QuickSceneFunctions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuickScene
{
    [BepInPlugin("CaltaRia.QuickScene", "QuickScene", "1.0.1")]
    internal class Loader : BaseUnityPlugin
    {
        public static Loader Instance;

        public static string QuickSceneFolder;
        public static string SceneFilePath;

        public GameObject quickSceneUI;

        /// <summary>
        /// The menu reads this list on every GUI pass. ReloadScenes rebuilds the same list in place
        /// and never replaces the reference.
        /// </summary>
        public static List<SceneShortcut> SceneShortcuts = new List<SceneShortcut>();
        public static string ConfigFilePath;

        public static bool InstantLoadEnabled;
        public static string InstantLoadScene;
        public static bool DebugEnabled;

        public void Awake()
        {
            // A setup failure is reported through LogError, which always prints. The LogWarning
            // that follows shows only if DebugEnabled was already true when the failure happened.
            try
            {
                Instance = this;

                // Application.dataPath plus "../" places the folder one level up, next to the
                // game's data folder.
                QuickSceneFolder =
                    Path.Combine(
                        Application.dataPath,
                        "../QuickScene"
                    );

                SceneFilePath =
                    Path.Combine(
                        QuickSceneFolder,
                        "shortcutScene.txt"
                    );

                ConfigFilePath =
                    Path.Combine(
                        QuickSceneFolder,
                        "config.txt"
                    );

                // Creating the defaults first means both files exist for the reads that follow.
                // LoadConfig must run before ReloadScenes, because every Log call checks
                // DebugEnabled.
                CreateConfig();

                LoadConfig();

                ReloadScenes();

                ApplyHarmony();

                // Awake cannot wait on the game's services itself, so the rest of the setup runs
                // in a coroutine that is polled each frame.
                StartCoroutine(MountWhenGameReady());
            }
            catch (Exception e)
            {
                LogError($"Fatal error, mod loading failed: {e}");
                LogWarning(
                    "Please contact CaltaRia or try reloading the game for proper installation..."
                );
            }
        }

        /// <summary>
        /// Writes only the files that are missing, so an existing file is never overwritten. The
        /// default shortcut lines use the scene=label format that ReloadScenes parses.
        /// </summary>
        public static void CreateConfig()
        {
            if (!Directory.Exists(QuickSceneFolder))
                Directory.CreateDirectory(QuickSceneFolder);

            if (!File.Exists(SceneFilePath))
            {
                File.WriteAllText(
                    SceneFilePath,

                    "00_Simulation_Day_VC=Simulation\r\n" +
                    "UnitCreator_GamepadUI=Unit Creator\r\n" +
                    "Editor Scene=Map Editor"
                );
            }

            if (!File.Exists(ConfigFilePath))
            {
                File.WriteAllText(
                    ConfigFilePath,

                    "InstantLoadEnabled=false\r\n" +
                    "InstantLoadScene=00_Simulation_Day_VC\r\n" +
                    "DebugEnabled=false"
                );
            }
        }

        public static void ReloadScenes()
        {
            try
            {
                // The list is cleared before the read, so if the file cannot be read the list
                // stays empty and the menu shows "Loaded: 0".
                SceneShortcuts.Clear();

                string[] lines =
                    File.ReadAllLines(SceneFilePath);

                foreach (string rawLine in lines)
                {
                    string line =
                        rawLine.Trim();

                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    // Splits at the first '=' only, so "A=B=C" gives scene "A" and label "B=C". A
                    // line without '=' becomes both scene and label, and "=X" yields an empty
                    // scene name.
                    string[] split =
                        line.Split(
                            new[] { '=' },
                            2
                        );

                    string scene;
                    string display;

                    if (split.Length == 2)
                    {
                        scene = split[0].Trim();
                        display = split[1].Trim();
                    }
                    else
                    {
                        scene = line;
                        display = line;
                    }

                    SceneShortcuts.Add(
                        new SceneShortcut
                        {
                            SceneName = scene,
                            DisplayName = display
                        }
                    );
                }

                Log(
                    $"Loaded {SceneShortcuts.Count} scene shortcuts."
                );

                foreach (var s in SceneShortcuts)
                {
                    Log(
                        $"{s.SceneName} => {s.DisplayName}"
                    );
                }
            }
            catch (Exception e)
            {
                LogError(
                    $"Failed loading scene list.\n{e}"
                );
            }
        }

        /// <summary>
        /// Any exception from Unity's check is returned as false instead of being thrown.
        /// </summary>
        public static bool SceneExists(string sceneName)
        {
            try
            {
                return Application.CanStreamedLevelBeLoaded(
                    sceneName
                );
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Hooked to SceneManager.sceneLoaded once the menu is mounted. It only logs the scene
        /// name, so it prints nothing unless DebugEnabled is true.
        /// </summary>
        public void SceneLoaded(
            Scene scene,
            LoadSceneMode loadSceneMode
        )
        {
            try
            {
                Log(
                    $"Loading scene: {scene.name}"
                );
            }
            catch (Exception e)
            {
                LogError(
                    $"SceneLoaded failed: {e}"
                );
            }
        }

        public void ApplyHarmony()
        {
            try
            {
                // PatchAll applies the Harmony-attributed patch classes of this assembly under the
                // id "QuickScene".
                var harmony =
                    new HarmonyLib.Harmony(
                        "QuickScene"
                    );

                harmony.PatchAll(
                    Assembly.GetExecutingAssembly()
                );

                Log(
                    "Harmony patched successfully!"
                );
            }
            catch (Exception e)
            {
                LogError(
                    $"Harmony patch failed: {e}"
                );
                LogWarning(
                    "Please contact CaltaRia or try reloading the game for proper installation..."
                );
            }
        }

        /// <summary>
        /// Each WaitUntil is checked once per frame, and the next one starts only after the
        /// previous one succeeds. Mounting therefore waits until the service locator, save loader,
        /// game mode service and content database all exist.
        /// </summary>
        public IEnumerator MountWhenGameReady()
        {
            yield return new WaitUntil(() =>
                FindObjectOfType<ServiceLocator>()
                != null
            );

            yield return new WaitUntil(() =>
                ServiceLocator.GetService<ISaveLoaderService>()
                != null
            );

            yield return new WaitUntil(() =>
                ServiceLocator.GetService<
                    Landfall.TABS.GameMode.GameModeService
                >() != null
            );

            yield return new WaitUntil(() =>
                DM.ContentDatabase.Instance()
                != null
            );

            Debug.Log(
                "Loading QuickScene!"
            );

            quickSceneUI =
                new GameObject(
                    "QuickSceneUI"
                );

            // Keeps the menu object alive across scene loads, including the loads the menu
            // triggers itself.
            DontDestroyOnLoad(
                quickSceneUI
            );

            quickSceneUI.AddComponent<
                QuickSceneUI
            >();

            // Subscribing here instead of in Awake means scene loads before the services are ready
            // are not logged. OnDestroy removes the handler.
            SceneManager.sceneLoaded +=
                SceneLoaded;

            // Asks the workshop content loader service to refresh map content before any instant
            // load runs.
            ServiceLocator.GetService<
                Landfall.TABS.Workshop.
                CustomContentLoaderModIO
            >().QuickRefresh(

                Landfall.TABS.Workshop.
                WorkshopContentType.Map,

                null
            );

            Debug.Log(
                "QuickScene Successfully loaded!"
            );

            // Instant load needs both the flag and a non-empty scene name. With the default config
            // the flag is false, so nothing loads.
            if (InstantLoadEnabled
                && !string.IsNullOrEmpty(
                    InstantLoadScene
                ))
            {
                Log(
                    "Instant load enabled."
                );

                LoadSceneOrMap(
                    InstantLoadScene
                );
            }
            else
            {
                Log(
                    "Instant load disabled."
                );
            }
        }

        /// <summary>
        /// Removing the handler also works if the coroutine never subscribed it, because removing
        /// an absent delegate does nothing.
        /// </summary>
        public void OnDestroy()
        {
            SceneManager.sceneLoaded -=
                SceneLoaded;
        }

        public static void LoadConfig()
        {
            // The defaults are reset on every call, so a key missing from the file falls back to
            // false or empty instead of keeping an earlier value.
            InstantLoadEnabled = false;
            DebugEnabled = false;
            InstantLoadScene = "";

            try
            {
                string[] lines =
                    File.ReadAllLines(
                        ConfigFilePath
                    );

                foreach (string rawLine in lines)
                {
                    string line =
                        rawLine.Trim();

                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    string[] split =
                        line.Split(
                            new[] { '=' },
                            2
                        );

                    // Config lines without '=' are skipped, unlike the shortcut file, where such
                    // lines become entries.
                    if (split.Length != 2)
                        continue;

                    string key =
                        split[0].Trim();

                    string value =
                        split[1].Trim();

                    // Unknown keys are ignored, and a repeated key keeps its last value.
                    // bool.TryParse ignores case and writes false for text it cannot parse, so
                    // "yes" turns a flag off.
                    switch (key)
                    {
                        case "InstantLoadEnabled":
                            bool.TryParse(
                                value,
                                out InstantLoadEnabled
                            );
                            break;

                        case "InstantLoadScene":
                            InstantLoadScene = value;
                            break;

                        case "DebugEnabled":
                            bool.TryParse(
                                value,
                                out DebugEnabled
                            );
                            break;
                    }
                }

                Log(
                    $"InstantLoadEnabled=" +
                    $"{InstantLoadEnabled}"
                );

                Log(
                    $"DebugEnabled=" +
                    $"{DebugEnabled}"
                );

                Log(
                    $"InstantLoadScene=" +
                    $"{InstantLoadScene}"
                );
            }
            catch (Exception e)
            {
                LogError(
                    $"Failed loading config:\n" +
                    $"{e}"
                );
            }
        }

        /// <summary>
        /// A name equal to some map asset's MapName (exact, case-sensitive) is loaded as a sandbox
        /// map. Any other name goes to the plain scene loader.
        /// </summary>
        public static void LoadSceneOrMap(
            string sceneName
        )
        {
            Log(
                "Selected: " +
                sceneName
            );

            try
            {
                Landfall.TABS.MapAsset map = null;

                // A failed map search is logged and leaves map null, so the call falls back to
                // loading sceneName as a plain scene.
                try
                {
                    map =
                        DM.ContentDatabase
                            .Instance()
                            .GetAllMapAssetsOrdered()
                            .FirstOrDefault(m =>
                                m != null &&
                                m.MapName == sceneName
                            );
                }
                catch (Exception inner)
                {
                    LogWarning(
                        "Failed to search MapAssets"
                    );

                    Debug.LogException(inner);
                }

                if (map != null)
                {
                    // The game mode switches to sandbox only if the service is found. The sandbox
                    // bookkeeping call and the map load run either way.
                    var gameModeService =
                        ServiceLocator
                            .GetService<
                                Landfall.TABS.GameMode
                                .GameModeService
                            >();

                    if (gameModeService != null)
                    {
                        gameModeService
                            .SetGameMode<
                                Landfall.TABS.GameMode
                                .SandboxGameMode
                            >();
                    }

                    CampaignPlayerDataHolder
                        .StartedPlayingSandbox();

                    Log(
                        "Loading sandbox map: " +
                        map.MapName
                    );

                    TABSSceneManager.LoadMap(
                        map,
                        true
                    );
                }
                else
                {
                    Log(
                        "Loading normal scene: " +
                        sceneName
                    );

                    TABSSceneManager.LoadScene(
                        sceneName,
                        false
                    );
                }
            }
            catch (Exception e)
            {
                // LogError always prints, and Debug.LogException writes the exception details
                // ungated as well.
                LogError(
                    "Failed to load:"
                );

                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Log and LogWarning print only when DebugEnabled is true, while LogError always prints.
        /// All three prefix the message with "[QuickScene]".
        /// </summary>
        public static void Log(string message)
        {
            if (DebugEnabled)
            {
                Debug.Log(
                    "[QuickScene] " +
                    message
                );
            }
        }

        public static void LogWarning(string message)
        {
            if (DebugEnabled)
            {
                Debug.LogWarning(
                    "[QuickScene] " +
                    message
                );
            }
        }

        public static void LogError(string message)
        {
            Debug.LogError(
                "[QuickScene] " +
                message
            );
        }

        /// <summary>
        /// Returns null when no embedded resource has exactly this manifest name or its stream
        /// cannot be read. Otherwise the bundle is loaded from that stream.
        /// </summary>
        public AssetBundle LoadBundle(
            string assetBundleName
        )
        {
            Stream s =
                Assembly
                    .GetExecutingAssembly()
                    .GetManifestResourceStream(
                        assetBundleName
                    );

            if (s == null)
                return null;

            if (!s.CanRead)
                return null;

            return AssetBundle
                .LoadFromStream(s);
        }
    }
}
