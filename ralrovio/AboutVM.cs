/*
 * Exposes the app, firmware, hardware and bootloader version strings from the shared AppState for
 * binding, plus visibility flags that are true when the matching version is non-null. Every getter
 * reads AppState live and caches nothing, so bound views refresh only when change notifications
 * are raised. Tapping the app version counts toward revealing a bootloader option, and proceeding
 * enters firmware upgrade mode and resets that count.
 */
using ralrovio;

namespace ralrovio
{
    public class AboutVM : BaseViewModel
    {
        /// <summary>
        /// Counts only the taps accepted by OnAppVersionTapped; it is reset only in
        /// OnBootloaderProceed.
        /// </summary>
        private int appversionTappedCount;

        public string AppVersionValue
        {
            get
            {
                return AppState.State.GetAppVersion();                
            }
        }

        public bool IsFWVersionVisible
        {
            get
            {
                // Only null hides the row; an empty string still counts as visible.
                return (FWVersionValue != null)? true : false;
            }
        }

        public string FWVersionValue
        {
            get
            {
                return AppState.State.GetFWVersion();
            }
        }

        public bool IsHWVersionVisible
        {
            get
            {
                return (HWVersionValue != null) ? true : false;
            }
        }

        public string HWVersionValue
        {
            get
            {
                return AppState.State.GetHWVersion();
            }
        }

        public bool IsBLVersionVisible
        {
            get
            {
                return (BLVersionValue != null) ? true : false;
            }
        }

        public string BLVersionValue
        {
            get
            {
                return AppState.State.GetBootloaderVersion();
            }
        }

        public bool IsEnterBootloaderVisible
        {
            get
            {
                // Strictly greater than 5, so counted taps 1 to 5 keep this false and the sixth
                // makes it true.
                return appversionTappedCount > 5 ? true : false;
            }
        }

        public AboutVM()
        {

        }

        /// <summary>
        /// Because the getters hold no state, raising these notifications is how bound views pick
        /// up new AppState values; call it after the state changes.
        /// </summary>
        public void UpdateGUI()
        {
            OnPropertyChanged("AppVersionValue");
            OnPropertyChanged("IsFWVersionVisible");
            OnPropertyChanged("FWVersionValue");
            OnPropertyChanged("IsHWVersionVisible");
            OnPropertyChanged("HWVersionValue");
            OnPropertyChanged("IsBLVersionVisible");
            OnPropertyChanged("BLVersionValue");
            OnPropertyChanged("IsEnterBootloaderVisible");            
            
        }

        public void OnAppVersionTapped()
        {
            // Taps made while upgrade mode is unavailable are dropped and do not count toward the
            // six.
            if (!AppState.State.CanEnterFWUpgradeMode())
            {
                return;
            }

            appversionTappedCount++;
            OnPropertyChanged("IsEnterBootloaderVisible");
        }

        public void OnBootloaderProceed()
        {
            AppState.State.EnterFWUpgradeMode();
            // Resetting before UpdateGUI makes IsEnterBootloaderVisible re-evaluate to false in
            // the same refresh as the version values.
            appversionTappedCount = 0;
            this.UpdateGUI();
        }
    }
}
