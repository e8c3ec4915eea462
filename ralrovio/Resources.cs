/*
 * Holds the app's fixed English text as public static strings in two classes: Labels for page
 * titles and Messages for dialog titles, buttons, progress text and error prompts. Nothing here is
 * localized or looked up. Because no field is readonly, assigning one changes the text for every
 * later reader.
 */
namespace ralrovio
{
    public class Labels
    {
        public static string DiscoveryPageTitle = "Western Monitor";
        public static string RealtimePagePartialTitle = "Realtime";
        public static string StatisticalPagePartialTitle = "Statistical";
        public static string SettingsPagePartialTitle = "Settings";
        public static string AboutPagePartialTitle = "About";
        public static string AboutPageTotalTitle = "Western Monitor - About";
   }

    public class Messages
    {
        /// <summary>
        /// The message titles use PELSALIA Monitor while the page labels above use Western Monitor,
        /// so the two names live in separate fields and must be edited separately.
        /// </summary>
        public static string Title = "PELSALIA Monitor";
        public static string TitleError = "PELSALIA Monitor - Error";
        public static string TitleWarning = "PELSALIA Monitor - Warning";
        public static string Ok = "Ok";
        public static string Proceed = "Proceed";
        public static string Cancel = "Cancel";

        public static string LOGQuestion = "Do you wan't save or send an email?";
        public static string LOGSave = "Save";
        public static string LOGSaveAndSend = "Send email";

        /// <summary>
        /// Success and failure texts come in pairs: one pair for saving the log, one for sending
        /// it, and one for saving data below.
        /// </summary>
        public static string LOGSaved = "Log Saved";
        public static string LOGSent = "email sent";
        public static string LOGSaveError = "Can't save log file";
        public static string LOGSentError = "Can't send log file. A problem occurred.";

        public static string DataSaved = "Data Saved";
        public static string DataSaveError = "Can't save data file";


        public static string Connecting = "Connecting...";
        public static string LoadingRealtimeInfo = "Loading Realtime Info...";
        public static string CannotSetChargeOnBattery1 = "Can't set charge on battery 1.";
        public static string LoadingStatData  = "Loading Statistical Data...";
        public static string LoadingStatDataError  = "Loading Failed.";
        /// <summary>
        /// Takes one number formatted with no decimals: string.Format with 42.6 gives "Loading
        /// Statistical Data 43 %".
        /// </summary>
        public static string LoadingStatDataPercFormat  = "Loading Statistical Data {0:0} %";


        public static string DeviceNotFound = "Device Not Found";
        public static string DeviceDisconnected = "Device Disconnected";
        public static string ConnectionError = "Connection error. Try Again!";
        public static string UnsupportedDeviceError = "Unsupported device error.";
        public static string InvalidPassphrase = "Invalid Passphrase!";
        public static string NeedPermissions = "You must allow access to the location in order to scan for BLE devices.";
        public static string BluetoothOff = "You must turn on Bluetooth.";
        public static string LocationOff = "You must turn on Location.";


        /// <summary>
        /// SavingSettings and SavingTestMode hold the same text but are separate fields, so each
        /// can be changed without affecting the other.
        /// </summary>
        public static string SavingSettings = "Saving...";
        public static string SavingSettingsError = "An error occurred while saving settings.";

        public static string SavingTestMode = "Saving...";
        public static string SavingTestModeError = "An error occurred while saving test mode setup.";

        public static string BootloaderEnter = "If you proceed the device will enter bootloader mode and will be no longer visible until a Firmware update is performed.";
    }

}
