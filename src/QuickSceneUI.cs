/*
 * Draws the scene menu with Unity's immediate-mode GUI: a small toggle button at the top-right, or
 * an expanded panel that lists Loader.SceneShortcuts. Clicking an entry passes its scene name to
 * Loader.LoadSceneOrMap. The bottom buttons rebuild the list from disk or log every map asset's
 * names. Styles are built once, on the first GUI pass, and then reused.
 */
using QuickScene;
using UnityEngine;

namespace QuickSceneFunctions
{
    public class QuickSceneUI : MonoBehaviour
    {
        private Vector2 scrollPos;
        private bool showMenu;

        private GUIStyle windowStyle;
        private GUIStyle buttonStyle;

        private void OnGUI()
        {
            EnsureStyles();

            // Collapsed button
            if (!showMenu)
            {
                if (GUI.Button(new Rect(Screen.width - 40, 10, 30, 30), "<"))
                    showMenu = true;

                return;
            }

            // The panel is 250x500 and sits 10 pixels from the right edge, so at a screen width of
            // 1920 its left edge is at 1920 - 250 - 10 = 1660.
            float width = 250f;
            float height = 500f;

            // Outer box
            GUILayout.BeginArea(
                new Rect(Screen.width - width - 10, 10, width, height),
                windowStyle
            );

            GUILayout.BeginHorizontal();

            GUILayout.Label("Quick Scenes");

            if (GUILayout.Button("X", buttonStyle, GUILayout.Width(30)))
                showMenu = false;

            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            // Scene count
            GUILayout.Label($"Loaded: {Loader.SceneShortcuts.Count}");

            // Scroll area
            scrollPos = GUILayout.BeginScrollView(scrollPos);

            foreach (var shortcut in Loader.SceneShortcuts)
            {
                if (GUILayout.Button(shortcut.DisplayName, buttonStyle))
                {
                    Loader.LoadSceneOrMap(shortcut.SceneName);
                }
            }

            GUILayout.EndScrollView();

            // The Reload button is handled after the scroll loop has ended, so SceneShortcuts is
            // never cleared while it is being enumerated.
            GUILayout.Space(10);

            // Bottom buttons

            if (GUILayout.Button("Reload", buttonStyle))
                Loader.ReloadScenes();

            if (GUILayout.Button("Dump MapAssets", buttonStyle))
            {
                foreach (var map in DM.ContentDatabase.Instance().GetAllMapAssetsOrdered())
                {
                    Debug.Log(
                        $"[MapAsset] " +
                        $"{map.MapName} | {map.Entity.Name}"
                    );
                }
            }

            GUILayout.EndArea();
        }
        /// <summary>
        /// GUI.skin can only be read during OnGUI, so the styles are copied from it here on first
        /// use instead of in field initializers.
        /// </summary>
        private void EnsureStyles()
        {
            if (windowStyle == null)
            {
                windowStyle = new GUIStyle(GUI.skin.box);
            }

            if (buttonStyle == null)
            {
                buttonStyle = new GUIStyle(GUI.skin.button);
            }
        }
    }
}
