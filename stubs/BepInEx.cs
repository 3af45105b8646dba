// Stand-in for BepInEx, the mod loader: the plugin attributes and the base class with its logger,
// which writes to the console.
using System;

namespace BepInEx {
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags) : Attribute {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour {
        protected Logging.ManualLogSource Logger { get; }
        protected BaseUnityPlugin() => Logger = new(GetType().Name);
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource(string sourceName) {
        public void LogInfo(object data) => Console.WriteLine($"[Info:{sourceName}] {data}");
        public void LogError(object data) => Console.Error.WriteLine($"[Error:{sourceName}] {data}");
    }
}
