// Stand-in for BepInEx, the mod loader that hosts the plug-in. It holds only what InstantDoorsPlugin
// uses: the BepInPlugin attribute, BaseUnityPlugin's Logger and a ManualLogSource that writes each
// line to the console.
using System;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
        }

        /// <summary>
        /// The plug-in's log, named after its BepInPlugin Name.
        /// </summary>
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data)
        {
            Console.WriteLine("[" + level.PadRight(7) + ":" + sourceName + "] " + data);
        }
    }
}
