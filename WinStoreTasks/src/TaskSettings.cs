/*
 * Keeps task values as strings in a "TaskSettings" container under the app's local settings. The
 * container is created the first time it is needed and reused after that. Long values pass through
 * invariant-culture text: SetLongValue formats the number and GetLongValue parses it, returning 0
 * when the stored text cannot be read as a number.
 */
using System.Globalization;
using Windows.Storage;

namespace WinStoreTasks
{
    internal static class TaskSettings
    {
        /// <summary>
        /// Created lazily by GetContainer and never reset, so every accessor shares one instance.
        /// </summary>
        private static ApplicationDataContainer _TaskSettingsContainer;
        private static object _Lock = new object();

        private static ApplicationDataContainer GetContainer()
        {
            // The lock makes sure only one caller creates the container when several first calls
            // race.
            lock (_Lock)
            {
                if (null == _TaskSettingsContainer)
                {
                    // The Always disposition opens the container if it already exists, so stored
                    // values carry over from earlier runs.
                    _TaskSettingsContainer = ApplicationData.Current.LocalSettings.CreateContainer("TaskSettings", ApplicationDataCreateDisposition.Always);
                }
            }
            return _TaskSettingsContainer;
        }

        public static bool ValueExists(string key)
        {
            return GetContainer().Values.ContainsKey(key);
        }

        public static string GetStringValue(string key)
        {
            return GetContainer().Values[key] as string;
        }

        public static void SetStringValue(string key, string value)
        {
            GetContainer().Values[key] = value;
        }

        public static long GetLongValue(string key)
        {
            string longRep = GetStringValue(key);
            long result = 0;

            // The return value is ignored: a null from a non-string entry, or text such as "abc",
            // makes TryParse fail and leaves result at 0.
            long.TryParse(longRep, out result);

            return result;
        }

        public static void SetLongValue(string key, long value)
        {
            // Invariant formatting keeps the stored text independent of the current culture, so
            // 1234 is always written as "1234".
            string longRep = value.ToString(CultureInfo.InvariantCulture);

            SetStringValue(key, longRep);
        }
    }
}
