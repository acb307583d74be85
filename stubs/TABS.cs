// Stand-in for Totally Accurate Battle Simulator (Landfall), the game QuickScene runs in: the members
// that QuickScene calls. Its services, maps and scenes are all given by the host.
using Landfall.TABS;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ServiceLocator : MonoBehaviour
{
    // Not in the game: the services the host registers.
    public List<object> Services = new List<object>();

    public static T GetService<T>() where T : class
    {
        var locator = FindObjectOfType<ServiceLocator>();
        return locator == null ? null : locator.Services.OfType<T>().FirstOrDefault();
    }
}

public interface ISaveLoaderService
{
}

public static class CampaignPlayerDataHolder
{
    public static void StartedPlayingSandbox()
    {
        Console.WriteLine("Started playing sandbox.");
    }
}

public static class TABSSceneManager
{
    public static void LoadMap(MapAsset map, bool showLoadingScreen)
    {
        Console.WriteLine("Loading map: " + map.Entity.Name);
        SceneManager.LoadScene(map.MapName);
    }

    public static void LoadScene(string sceneName, bool showLoadingScreen)
    {
        SceneManager.LoadScene(sceneName);
    }
}

namespace DM
{
    public class ContentDatabase : MonoBehaviour
    {
        public List<MapAsset> Maps = new List<MapAsset>();

        public static ContentDatabase Instance()
        {
            return FindObjectOfType<ContentDatabase>();
        }

        public IEnumerable<MapAsset> GetAllMapAssetsOrdered()
        {
            return Maps;
        }
    }
}

namespace Landfall.TABS
{
    public class MapAsset
    {
        public string MapName;
        public DatabaseEntity Entity;
    }

    public class DatabaseEntity
    {
        public string Name;
    }
}

namespace Landfall.TABS.GameMode
{
    public class GameModeService
    {
        public Type CurrentMode;

        public void SetGameMode<T>()
        {
            CurrentMode = typeof(T);
        }
    }

    public class SandboxGameMode
    {
    }
}

namespace Landfall.TABS.Workshop
{
    public enum WorkshopContentType
    {
        Map
    }

    public class CustomContentLoaderModIO
    {
        public void QuickRefresh(WorkshopContentType type, Action callback)
        {
            Console.WriteLine("Workshop: refreshed " + type + " content.");
            callback?.Invoke();
        }
    }
}
