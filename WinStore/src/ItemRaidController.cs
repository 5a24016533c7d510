using WinStore.Instrumentation;

namespace WinStore.DeviceRaids
{
    public static class ItemRaidController
    {
        /// <summary>
        /// No background task of this controller is in this program: only the logging is set up.
        /// </summary>
        public static void EnsureDependencies(bool enableAsyncLogging)
        {
            Log.EnableAsyncLogging(enableAsyncLogging);
        }
    }
}
