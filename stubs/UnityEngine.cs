// Stand-in for the Unity engine, which can't run here: the members that QuickScene calls, and
// Engine, with which a host runs frames and clicks buttons. It draws nothing: the GUI only
// records, frame by frame, the labels and buttons it is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.Behaviours.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Does nothing, which is enough only because LoadScene here destroys no objects, unlike
        /// Unity.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// The name is dropped, unlike Unity, which gives it to the object.
        /// </summary>
        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : MonoBehaviour
        {
            return (T)AddComponent(typeof(T));
        }

        public MonoBehaviour AddComponent(Type type)
        {
            var behaviour = (MonoBehaviour)Activator.CreateInstance(type, true);
            Engine.Behaviours.Add(behaviour);
            Engine.Send(behaviour, "Awake");
            return behaviour;
        }
    }

    public class MonoBehaviour : Object
    {
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                Engine.Coroutines.Add(routine);
        }
    }

    // Not in Unity: the host's hold on the engine.
    public static class Engine
    {
        public static List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        public static List<IEnumerator> Coroutines = new List<IEnumerator>();

        // One frame: steps each coroutine that is not waiting, then calls OnGUI;
        // the buttons with the text clicked return true in this frame.
        public static void Frame(string clicked = null)
        {
            foreach (var routine in Coroutines.ToList())
            {
                var wait = routine.Current as WaitUntil;

                if (wait != null && !wait.predicate())
                    continue;

                if (!routine.MoveNext())
                    Coroutines.Remove(routine);
            }

            GUI.Drawn.Clear();
            GUI.Clicked = clicked;

            foreach (var behaviour in Behaviours.ToList())
                Send(behaviour, "OnGUI");

            GUI.Clicked = null;
        }

        public static void Quit()
        {
            foreach (var behaviour in Behaviours.ToList())
                Send(behaviour, "OnDestroy");

            Behaviours.Clear();
            Coroutines.Clear();
        }

        // Calls a behaviour's message by name, private or not; an exception is logged, as Unity does.
        public static void Send(MonoBehaviour behaviour, string message)
        {
            try
            {
                behaviour.GetType()
                    .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class WaitUntil
    {
        public Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public static class Application
    {
        public static string dataPath;

        // Not in Unity: the game's scenes, as the host gives them.
        public static List<string> Scenes = new List<string>();

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return Scenes.Contains(levelName);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public class AssetBundle : Object
    {
        // This engine reads no bundle data: like Unity given a stream without a bundle, it answers null.
        public static AssetBundle LoadFromStream(Stream stream)
        {
            return null;
        }
    }

    public struct Vector2
    {
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed here, while in Unity it is the current window's width.
        /// </summary>
        public static int width = 1920;
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        /// <summary>
        /// Copies nothing from other, unlike Unity's copy constructor.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
        }
    }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();

        // Not in Unity: the labels and buttons ("[text]") of this frame, and the text clicked in it.
        public static List<string> Drawn = new List<string>();
        public static string Clicked;

        public static bool Button(Rect position, string text)
        {
            Drawn.Add("[" + text + "]");
            return text == Clicked;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void Label(string text)
        {
            GUI.Drawn.Add(text);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Button(new Rect(), text);
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static void Space(float pixels)
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode
    {
        Single
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // A scene the game lacks logs an error and loads nothing, as in Unity.
        public static void LoadScene(string sceneName)
        {
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded: it is not in the game.");
                return;
            }

            Console.WriteLine("Scene loaded: " + sceneName);
            sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        }
    }
}
