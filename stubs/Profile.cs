// Stand-in for Windows.System.Profile.AnalyticsInfo: the device family and version of the machine this runs on.
using System;
using System.Runtime.InteropServices;

namespace Windows.System.Profile
{
    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get; } = new AnalyticsVersionInfo();
    }

    public sealed class AnalyticsVersionInfo
    {
        public string DeviceFamily => RuntimeInformation.OSDescription;
        public string DeviceFamilyVersion => Environment.OSVersion.Version.ToString();
    }
}
