// Stand-in for BepInEx, the mod loader that starts QuickScene in the game: the plug-in's base class
// and attribute. Its loading is done by the host (example/).
using System;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Drops its arguments; BepInEx keeps them as GUID, Name and Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }
}
