/*
 * Pairs a scene or map name with its menu label.
 */
namespace QuickScene
{
    public class SceneShortcut
    {
        public string SceneName;
        public string DisplayName;
    }
}
