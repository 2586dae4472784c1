using System.Diagnostics;
using System.Reflection;

namespace LANROLIA.MobileClient.Helpers
{
    public static class CommonHelpers
    {
        private static readonly bool s_isDebugMode = IsDebugBuild();

        /// <summary>
        /// True when this assembly was built as a debug build (the compiler marks such an assembly
        /// with a DebuggableAttribute that keeps JIT tracking on).
        /// </summary>
        public static bool IsDebugMode()
        {
            return s_isDebugMode;
        }

        private static bool IsDebugBuild()
        {
            var debuggable = typeof(CommonHelpers).GetTypeInfo().Assembly.GetCustomAttribute<DebuggableAttribute>();
            return debuggable != null && debuggable.IsJITTrackingEnabled;
        }
    }
}
