/*
 * Captures device and app details from Xamarin.Essentials into plain fields at construction time
 * and writes them to the log through LOGUtils. LDeviceInfo snapshots model, idiom, manufacturer,
 * platform, OS and main display metrics. LAppInfo snapshots VersionTracking flags, the current,
 * previous and first-installed versions and builds, and both histories, and also builds a combined
 * version string. Each Log call writes several formatted lines under one tag at the AppDef.VerbI
 * level.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using ralrovio.Utils;

namespace ralrovio
{
    public class LDeviceInfo
    {
        private string model;
        private DeviceIdiom idiom;
        private string manufacturer;
        private DevicePlatform platform;
        private Version os;
        private string os_version;
        /// <summary>
        /// These zero defaults never survive, because the constructor always overwrites them from
        /// the main display.
        /// </summary>
        private double width = 0;
        private double height = 0;
        private double density = 0;

        /// <summary>
        /// All values are read once here, so a later change such as a rotation changing the display
        /// width shows only in a new instance.
        /// </summary>
        public LDeviceInfo()
        {
            model = DeviceInfo.Model;
            idiom = DeviceInfo.Idiom;
            manufacturer = DeviceInfo.Manufacturer;
            platform = DeviceInfo.Platform;
            os = DeviceInfo.Version;
            os_version = DeviceInfo.VersionString;

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            width = mainDisplayInfo.Width;
            height = mainDisplayInfo.Height;
            density = mainDisplayInfo.Density;
        }

        public void Log()
        {
            // Writes three formatted lines and then two scale lines, all under the "DeviceInfo"
            // tag.
            string text = string.Format("Model : {0}. Idiom : {1}. Manufact. : {2}.",
                                        this.model,
                                        this.idiom,
                                        this.manufacturer);
            LOGUtils.Log("DeviceInfo", text, AppDef.VerbI, true);

            text = string.Format("Platform : {0}. OS : {1}.",
                                        this.platform,
                                        this.os_version);
            LOGUtils.Log("DeviceInfo", text, AppDef.VerbI, true);

            text = string.Format("Display Width : {0}. Display Height : {1}. Display Density : {2}.",
                                        this.width,
                                        this.height,
                                        this.density);
            LOGUtils.Log("DeviceInfo", text, AppDef.VerbI, true);

            // The scale values come from DeviceSpecificDef when Log runs, not from the constructor
            // snapshot.
            LOGUtils.Log("DeviceInfo", "Scale W : " + DeviceSpecificDef.ScaleW, AppDef.VerbI, true);
            LOGUtils.Log("DeviceInfo", "Scale H : " + DeviceSpecificDef.ScaleH, AppDef.VerbI, true);
        }

    }
    
    public class LAppInfo
    {
        private bool firstLaunchEver;
        private bool firstLaunchCurrentVersion;
        private bool firstLaunchCurrentBuild;
        private string version;
        private string build;
        private string prevVersion;
        private string prevBuild;
        private string firstInstalledVersion;
        private string firstInstalledBuild;
        private IEnumerable<string> versionHistory;
        private IEnumerable<string> buildHistory;

        /// <summary>
        /// Copies VersionTracking once, so repeated Log calls on the same instance print the same
        /// values.
        /// </summary>
        public LAppInfo()
        {
            firstLaunchEver = VersionTracking.IsFirstLaunchEver;
            firstLaunchCurrentVersion = VersionTracking.IsFirstLaunchForCurrentVersion;
            firstLaunchCurrentBuild = VersionTracking.IsFirstLaunchForCurrentBuild;
            version = VersionTracking.CurrentVersion;
            build = VersionTracking.CurrentBuild;
            prevVersion = VersionTracking.PreviousVersion;
            prevBuild = VersionTracking.PreviousBuild;
            firstInstalledBuild = VersionTracking.FirstInstalledBuild;
            firstInstalledVersion = VersionTracking.FirstInstalledVersion;
            versionHistory = VersionTracking.VersionHistory;
            buildHistory = VersionTracking.BuildHistory;
        }

        public string GetAppVersion()
        {
            // Joins version and build with a dot; for example, version "1.2" and build "34" give
            // "1.2.34".
            return version + "." + build;
        }

        public void Log()
        {
            string text = string.Format("FirstLaunchEver : {0}. FirstLaunchCurrentVersion : {1}. FirstLaunchCurrentBuild. : {2}.",
                                        this.firstLaunchEver,
                                        this.firstLaunchCurrentVersion,
                                        this.firstLaunchCurrentBuild);
            LOGUtils.Log("AppInfo", text, AppDef.VerbI, true);

            text = string.Format("Version : {0}. Build : {1}.",
                                        this.version,
                                        this.build);
            LOGUtils.Log("AppInfo", text, AppDef.VerbI, true);

            text = string.Format("Previous Version : {0}. Previous Build : {1}.",
                                        this.prevVersion,
                                        this.prevBuild);
            LOGUtils.Log("AppInfo", text, AppDef.VerbI, true);

            text = string.Format("First Installed Version : {0}. First Installed Build : {1}.",
                                        this.firstInstalledVersion,
                                        this.firstInstalledBuild);
            LOGUtils.Log("AppInfo", text, AppDef.VerbI, true);

            // A null history skips both the heading and the loop, while an empty one logs only the
            // heading.
            if (this.versionHistory != null)
            {
                LOGUtils.Log("AppInfo", "Version History:", AppDef.VerbI, true);
                foreach (string vh in this.versionHistory)
                {
                    LOGUtils.Log("AppInfo", vh, AppDef.VerbI, true);
                }
            }

            if (this.buildHistory != null)
            {
                LOGUtils.Log("AppInfo", "Build History:", AppDef.VerbI, true);
                // Each build entry is logged on its own line under the same "AppInfo" tag.
                foreach (string vh in this.buildHistory)
                {
                    LOGUtils.Log("AppInfo", vh, AppDef.VerbI, true);
                }
            }
        }

    }

}
