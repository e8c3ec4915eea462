// Stand-in for Xamarin.Essentials.VersionTracking (the served 1.8.1 throws on net10.0): the
// versions and builds seen so far, kept in Preferences; the current ones are the entry assembly's.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";
        const string BuildsKey = "VersionTracking.Builds";

        static List<string> versions, builds;

        /// <summary>
        /// Until this method runs, the IsFirstLaunch flags read false, the histories are empty and
        /// the previous and first values are null in this stub, unlike Xamarin.Essentials, which
        /// fills them in a static constructor before any member is used.
        /// </summary>
        public static void Track()
        {
            if (versions != null)
                return;
            versions = Read(VersionsKey);
            builds = Read(BuildsKey);
            IsFirstLaunchEver = versions.Count == 0;
            IsFirstLaunchForCurrentVersion = !versions.Contains(CurrentVersion);
            IsFirstLaunchForCurrentBuild = !builds.Contains(CurrentBuild);
            if (IsFirstLaunchForCurrentVersion)
                versions.Add(CurrentVersion);
            if (IsFirstLaunchForCurrentBuild)
                builds.Add(CurrentBuild);
            Preferences.Set(VersionsKey, string.Join("|", versions));
            Preferences.Set(BuildsKey, string.Join("|", builds));
        }

        static List<string> Read(string key)
        {
            var value = Preferences.Get(key, null);
            return string.IsNullOrEmpty(value) ? new List<string>() : value.Split('|').ToList();
        }

        static System.Version AppVersion => (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version;

        public static bool IsFirstLaunchEver { get; private set; }
        public static bool IsFirstLaunchForCurrentVersion { get; private set; }
        public static bool IsFirstLaunchForCurrentBuild { get; private set; }
        public static string CurrentVersion => AppVersion.ToString(2);
        public static string CurrentBuild => AppVersion.Build.ToString();
        public static string PreviousVersion => Previous(versions);
        public static string PreviousBuild => Previous(builds);
        public static string FirstInstalledVersion => versions?.FirstOrDefault();
        public static string FirstInstalledBuild => builds?.FirstOrDefault();
        public static IEnumerable<string> VersionHistory => versions ?? new List<string>();
        public static IEnumerable<string> BuildHistory => builds ?? new List<string>();

        static string Previous(List<string> list) => list != null && list.Count > 1 ? list[list.Count - 2] : null;
    }
}
