/*
 * Stand-in for the mod loader BepInEx: the plug-in base class and the attribute that names a
 * plug-in. example/ does the loader's part of adding the plug-in to a GameObject.
 */
using System;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }
}
