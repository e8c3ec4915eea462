/*
 * Gathers app-wide settings in one class of public static fields: debug and simulation switches,
 * per-area logging flags, storage folder and file names, timing values and a devices-file key. The
 * only computed member is the property that picks the base special folder for the running
 * platform. None of the fields is const or readonly, so any code can reassign them at runtime, and
 * every reader then sees the new value.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using static System.Environment;
using Xamarin.Essentials;

namespace ralrovio
{
    public class AppDef
    {
        public static bool DEBUG = false ;
        public static bool TITLE_EASTER_EGG_ENABLED = false;

        public static string ROOT_FOLDER_NAME = "PELSALIA";
        /// <summary>
        /// Each sub-folder name repeats the ROOT_FOLDER_NAME text literally rather than building on
        /// that field, so renaming the root means editing these four as well.
        /// </summary>
        public static string LOG_FOLDER_NAME = "PELSALIA/Log";
        public static string STATS_FOLDER_NAME = "PELSALIA/Stats";
        public static string DATA_FOLDER_NAME = "PELSALIA/Data";
        public static string EXPORT_FOLDER_NAME = "PELSALIA/Debug";

        public static SpecialFolder ROOT_SPECIALFOLDER
        {
            get
            {
                // iOS and Android both get LocalApplicationData; any other platform string falls
                // through the switch to MyDocuments.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS: return SpecialFolder.LocalApplicationData;
                    case Device.Android: return SpecialFolder.LocalApplicationData;
                }

                return SpecialFolder.MyDocuments;
            }
        }

        /// <summary>
        /// Takes two string.Format arguments: for example, the arguments "A" and 3 give
        /// "stat_data_A_3.dat".
        /// </summary>
        public static string STATISTICAL_FILENAME_FMT = "stat_data_{0}_{1}.dat";
        public static string STATISTICAL_FILENAME = "statistical_data.dat";
        public static string REALTIME_FILENAME = "realtime_data.dat";
        public static string DEVICES_FILENAME = "devices_data.dat";
        public static string LOG_ENC_KEY = "EncKey";

        /// <summary>
        /// The levels rise from 0 for D to 3 for E.
        /// </summary>
        public static int VerbD = 0;
        public static int VerbI = 1;
        public static int VerbW = 2;
        public static int VerbE = 3;

        public static bool LOG_ALL=false;
        public static bool LogAppState = true;
        public static bool LogBLE_State = true;
        public static bool LogBLE_Char2 = true;
        public static bool LogBLE_Char3 = true;
        public static bool LogBLE_Char4 = true;
        public static bool LogBLE_Char5 = true;
        public static bool LogBLE_CharData0 = true;
        public static bool LogBLE_CharData1 = true;
        public static bool LogBT_WLogger = true;
        public static bool LogRealtimeValues = true;
        public static bool LogStatisticalValue = true;


        public static bool SIMULATED_DEVICE = false;
        public static bool SIMULATE_BLE_CHARGE_TO_LOADANDBATTERY1 = false;
        public static bool SIMULATE_BLE_BATTERY1_TO_LOAD = false;
        public static bool SIMULATE_BLE_ALL_WARNINGS = false;
        public static bool SIMULATE_BLE_STATISTICAL_DATA = false;
        public static bool SIMULATE_BLE_REALTIME_DATA = false;
        public static bool SIMULATE_REALTIME_WARNING = false;
        public static bool SIMULATE_DATA_OUT_OF_RANGES = false;
       
        public static bool SIMULATE_BUG_49 = false;
        public static bool SIMULATE_BUG_53 = false;
        public static bool SIMULATE_BUG_58 = false;


        /// <summary>
        /// Written as a product: 2 * 1000 gives 2000, and 5 * 60 * 1000 below gives 300000, which
        /// is five minutes when read as milliseconds.
        /// </summary>
        public static long REALTIME_DATA_UPDATETIME = 2 * 1000;
        public static long STATISTICAL_DATA_EXPIREDTIME = 5 * 60 * 1000;
        public static int  STATISTICAL_DATA_MAX_PERIOD_WLAMP = 30;

        /// <summary>
        /// Key of the devices file (DES, which takes 8 bytes: the 15 of the old placeholder made
        /// every save throw).
        /// </summary>
        public static String SecretKey = "RalroV10";
    }
}
