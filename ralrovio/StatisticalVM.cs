/*
 * Drives the statistics screen by owning four chart view models, of which the Show methods leave
 * exactly one visible. Period navigation and selection are relayed to the shared AppState, which
 * holds the current period and loads its data. Incoming data arrive through
 * UpdateStatisticalDatas, which hands the same array to all four charts, while UpdateGUI and
 * UpdateGUI_Period raise change notifications for the properties derived from AppState so bindings
 * read them again. A separate wait-bar state (visibility, two optional messages and a cancel
 * callback) is set by ShowWaitBar and UpdateWaitBar and consumed by CancelClicked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using LTest;
using ralrovio.Utils;

namespace ralrovio
{
    public class StatisticalVM : BaseViewModel
    {
        const string TAG = "StatisticalVM";

        public ICommand TensionClickedCommand { get; set; }
        public ICommand CurrentClickedCommand { get; set; }
        public ICommand PowerClickedCommand { get; set; }
        public ICommand TemperatureClickedCommand { get; set; }
        public TensionChartVM TensionChartVM { get; set; }
        public CurrentChartVM CurrentChartVM { get; set; }
        public PowerChartVM PowerChartVM { get; set; }
        public TemperatureChartVM TemperatureChartVM { get; set; }

        /// <summary>
        /// Each Is...Visible property is null-safe and mirrors the IsVisible flag of one chart; all
        /// four are notified together by UpdateGUI_InternalNavBar.
        /// </summary>
        public bool IsTensionVisible
        {
            get
            {
                return TensionChartVM != null && TensionChartVM.IsVisible;
            }
        }
        
        public bool IsCurrentVisible
        {
            get
            {
                return CurrentChartVM != null && CurrentChartVM.IsVisible;
            }
        }
        
        public bool IsPowerVisible
        {
            get
            {
                return PowerChartVM != null && PowerChartVM.IsVisible;
            }
        }
        
        public bool IsTemperatureVisible
        {
            get
            {
                return TemperatureChartVM != null && TemperatureChartVM.IsVisible;
            }
        }

        /// <summary>
        /// Only an SPB20 device gets more than one day in UpdateAvailablePeriod.
        /// </summary>
        public bool IsDataIntervalSelectable
        {
            get
            {
                return AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB20;
            }
        }

        public bool IsPreviousArrowEnabled
        {
            get { return AppState.State.CanLoadPreviousStatPeriod(); }
        }

        public bool IsNextArrowEnabled
        {
            get { return AppState.State.CanLoadNextStatPeriod(); }
        }

        /// <summary>
        /// Integer forms of the two arrow flags: 1 when the move is possible, 0 otherwise.
        /// </summary>
        public int PreviousArrowState
        {
            get { return AppState.State.CanLoadPreviousStatPeriod() ? 1 : 0; }
        }

        public int NextArrowState
        {
            get { return AppState.State.CanLoadNextStatPeriod() ? 1 : 0; }
        }

        /// <summary>
        /// Turns the current period, a day offset from now, into a spaced date label; the selector
        /// items use the same offsets with an unspaced format.
        /// </summary>
        public string CurrentPeriod
        {
            get
            {
                int period = AppState.State.GetStatCurrPeriod();
                return AppState.State.GetDayFromNow(period, "dd - MM - yy");
            }
        }

        /// <summary>
        /// Filled in place by UpdateAvailablePeriod; the property raises no change notification,
        /// and this same list instance is handed to the selector view.
        /// </summary>
        public List<SelectorItem> Periods { get; set; }
        


        SelectorItem _selPeriod;
        public SelectorItem SelPeriod
        {
            get { return _selPeriod; }
            set
            {
                SetValue(ref _selPeriod, value);
            }
        }

        public ICommand PeriodTappedCommand { get; set; }

        /// <summary>
        /// Both actions are assigned in the constructor and passed to the selector view, which
        /// calls back with the chosen item or on cancel.
        /// </summary>
        public Action<SelectorItem> OnPeriodSelectedAction { get; set; }

        public Action OnSelectionCancelledAction { get; set; }

        bool _wv_isVisible;

        public bool WVIsVisible
        {
            get
            {
                return _wv_isVisible;
            }
            set
            {
                _wv_isVisible = value;

                OnPropertyChanged("WVIsVisible");
            }
        }

        string _wv_totalText;

        public string WVTotalText
        {
            get
            {
                return _wv_totalText;
            }
            set
            {
                _wv_totalText = value;

                OnPropertyChanged("WVTotalText");
                // The visibility flag derives from the text, so both names are raised; setting
                // null hides the total line.
                OnPropertyChanged("WVIsTotalVisible");
            }
        }

        public bool WVIsTotalVisible
        {
            get
            {
                return (WVTotalText != null);
            }
        }

        string _wv_partialText;

        public string WVPartialText
        {
            get
            {
                return _wv_partialText;
            }
            set
            {
                _wv_partialText = value;

                OnPropertyChanged("WVPartialText");
                OnPropertyChanged("WVIsPartialVisible");
            }
        }

        public bool WVIsPartialVisible
        {
            get
            {
                return (_wv_partialText != null);
            }
        }

        /// <summary>
        /// Replaced on every ShowWaitBar call and stays null when no callback is given.
        /// </summary>
        Action WVCancelAction;

        /// <summary>
        /// Commands and chart view models are created before ShowTension runs, because it
        /// dereferences all four charts. The screen therefore opens on the tension chart with
        /// Periods empty and no selected period.
        /// </summary>
        public StatisticalVM()
        {
            TensionClickedCommand = new Command(ShowTension);
            CurrentClickedCommand = new Command(ShowCurrent);
            PowerClickedCommand = new Command(ShowPower);
            TemperatureClickedCommand = new Command(ShowTemperature);
            PeriodTappedCommand = new Command<Layout>(OnPeriodTapped);
            OnPeriodSelectedAction = OnPeriodSelected;
            OnSelectionCancelledAction = OnSelectionCancelled;

            TensionChartVM = new TensionChartVM();
            CurrentChartVM = new CurrentChartVM();
            PowerChartVM = new PowerChartVM();
            TemperatureChartVM = new TemperatureChartVM();
            _selPeriod = null;
            Periods = new List<SelectorItem>();

            WVIsVisible = false;
            WVTotalText = null;
            WVPartialText = null;

            ShowTension();
        }
        
        /// <summary>
        /// Each Show method sets one chart visible and the other three hidden, redraws only the
        /// chart being shown, then raises the four visibility flags again.
        /// </summary>
        private void ShowTension()
        {
            TensionChartVM.IsVisible = true;
            CurrentChartVM.IsVisible = false;
            PowerChartVM.IsVisible = false;
            TemperatureChartVM.IsVisible = false;

            TensionChartVM.UpdateGUI();
            UpdateGUI_InternalNavBar();
        }

        private void ShowCurrent()
        {
            TensionChartVM.IsVisible = false;
            CurrentChartVM.IsVisible = true;
            PowerChartVM.IsVisible = false;
            TemperatureChartVM.IsVisible = false;

            CurrentChartVM.UpdateGUI();
            UpdateGUI_InternalNavBar();
        }

        private void ShowPower()
        {
            TensionChartVM.IsVisible = false;
            CurrentChartVM.IsVisible = false;
            PowerChartVM.IsVisible = true;
            TemperatureChartVM.IsVisible = false;

            PowerChartVM.UpdateGUI();
            UpdateGUI_InternalNavBar();
        }

        private void ShowTemperature()
        {
            TensionChartVM.IsVisible = false;
            CurrentChartVM.IsVisible = false;
            PowerChartVM.IsVisible = false;
            TemperatureChartVM.IsVisible = true;

            TemperatureChartVM.UpdateGUI();
            UpdateGUI_InternalNavBar();
        }

        /// <summary>
        /// Rebuilds the list from scratch. An SPB20 gets one item per day offset from 0 up to
        /// AppDef.STATISTICAL_DATA_MAX_PERIOD_WLAMP minus one, and any other device gets only
        /// offset 0. The first entry becomes SelPeriod, and item Ids equal their day offsets, which
        /// OnPeriodSelected later passes to AppState.
        /// </summary>
        public void UpdateAvailablePeriod()
        {
            Periods.Clear();

            if (AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB20)
            {
                for (int i = 0; i < AppDef.STATISTICAL_DATA_MAX_PERIOD_WLAMP; ++i)
                {
                    string day_str = AppState.State.GetDayFromNow(i, "dd-MM-yy");
                    Periods.Add(new StatisticalSelectorItem(i, day_str));
                }
                // Assumes the limit is at least 1; with a limit of 0 the list stays empty and
                // indexing it throws ArgumentOutOfRangeException.
                SelPeriod = Periods[0];
            }
            else
            {
                string day_str = AppState.State.GetDayFromNow(0, "dd-MM-yy");
                Periods.Add(new StatisticalSelectorItem(0, day_str));
                SelPeriod = Periods[0];
            }
        }
        
        /// <summary>
        /// The left and right arrows only ask AppState for the previous or next period; neither
        /// raises any property change itself.
        /// </summary>
        public void OnIntervalLeftUpInside()
        {
            AppState.State.LoadPreviousStatPeriod();
        }

        public void OnIntervalRightUpInside()
        {
            AppState.State.LoadNextStatPeriod();
        }
        
        /// <summary>
        /// A null item is ignored; otherwise the item Id, a day offset, selects the period to load.
        /// </summary>
        private void OnPeriodSelected(SelectorItem item)
        {
            LOGUtils.Log(TAG, "OnPeriodSelected", AppDef.VerbD, true);
            if (item == null)
            {
                return;
            }

            AppState.State.LoadStatPeriod(item.Id);
        }

        private void OnSelectionCancelled()
        {
            LOGUtils.Log(TAG, "OnSelectionCancelled", AppDef.VerbD, true);
        }
        
        /// <summary>
        /// Points SelPeriod at the item whose Id equals AppState's current period; if none matches,
        /// the previous selection is kept.
        /// </summary>
        private void UpdateSelPeriod()
        {
            if (Periods == null)
            {
                return;
            }

            int period = AppState.State.GetStatCurrPeriod();

            foreach (SelectorItem item in Periods)
            {
                if (item.Id == period)
                {
                    SelPeriod = item;
                    break;
                }
            }
        }

        /// <summary>
        /// The selector opens at the layout's screen position, as reported by the platform
        /// INativeUtils service. Point.IsEmpty is true when both coordinates are zero, and in that
        /// case nothing opens.
        /// </summary>
        private void OnPeriodTapped(Layout layout)
        {
            Point coord = DependencyService.Get<INativeUtils>().GetCoordinates(layout);
            if (coord.IsEmpty)
            {
                return;
            }
            
            LOGUtils.Log(TAG, "OnPeriodTapped", AppDef.VerbD, true);
            AppState.State.ShowStatisticalSelectorView(null,
                Periods,
                SelPeriod,
                OnPeriodSelectedAction,
                OnSelectionCancelledAction,
                (float) coord.X,
                (float) coord.Y,
                (float) layout.Width,
                (float) layout.Height);
            
        }
        
        /// <summary>
        /// Returns the index of the visible chart: 0 tension, 1 current, 2 power, 3 temperature, or
        /// -1 when none is visible. The checks run in that order, so the first visible one wins.
        /// </summary>
        public int GetCurrentChart()
        {
            if (TensionChartVM.IsVisible)
            {
                return 0;
            }
            if (CurrentChartVM.IsVisible)
            {
                return 1;
            }
            if (PowerChartVM.IsVisible)
            {
                return 2;
            }
            if (TemperatureChartVM.IsVisible)
            {
                return 3;
            }
            return -1;
        }

        /// <summary>
        /// Redraws all four charts, not only the visible one, then refreshes the device-dependent
        /// flag, the navigation bar and the period controls.
        /// </summary>
        public void UpdateGUI()
        {
            TensionChartVM.UpdateGUI();
            CurrentChartVM.UpdateGUI();
            PowerChartVM.UpdateGUI();
            TemperatureChartVM.UpdateGUI();
            
            OnPropertyChanged("IsDataIntervalSelectable");

            UpdateGUI_InternalNavBar();

            UpdateGUI_Period();
        }

        private void UpdateGUI_InternalNavBar()
        {
            OnPropertyChanged("IsTensionVisible");
            OnPropertyChanged("IsCurrentVisible");
            OnPropertyChanged("IsPowerVisible");
            OnPropertyChanged("IsTemperatureVisible");
        }
        
        /// <summary>
        /// UpdateSelPeriod runs first so SelPeriod already matches the current period when the
        /// arrow and date notifications are raised.
        /// </summary>
        public void UpdateGUI_Period()
        {
            UpdateSelPeriod();
            
            OnPropertyChanged("IsPreviousArrowEnabled");
            OnPropertyChanged("IsNextArrowEnabled");
            OnPropertyChanged("PreviousArrowState");
            OnPropertyChanged("NextArrowState");
            OnPropertyChanged("CurrentPeriod");
        }

        // CALLED TO UPDATE GUI
        public void UpdateStatisticalDatas(StatisticalData[] datas)
        {
            // A null array is only logged as a warning. It is still passed to each chart, and the
            // temperature chart then returns early, keeping its previous data.
            if (datas == null)
            {
                LOGUtils.Log(TAG, "UpdateStatisticalData NULL datas!", AppDef.VerbW, AppDef.LogStatisticalValue);
            }
            else
            {
                LOGUtils.Log(TAG, "UpdateStatisticalData got datas!", AppDef.VerbD, AppDef.LogStatisticalValue);
            }

            TensionChartVM.UpdateTensionChartVM(datas);
            CurrentChartVM.UpdateCurrentChartVM(datas);
            PowerChartVM.UpdatePowerChartVM(datas);
            TemperatureChartVM.UpdateTemperatureChartVM(datas);
        }

        // CALLED ON CONNECTION AND DEVICE TYPE UPDATE
        public void LoadEmptyDatas()
        {
            // Each chart clears its data and sets the axes of an empty plot; for temperature that
            // is 0 to 144 on X and 0 to 10 on Y.
            TensionChartVM.LoadEmptyChartVM();
            CurrentChartVM.LoadEmptyChartVM();
            PowerChartVM.LoadEmptyChartVM();
            TemperatureChartVM.LoadEmptyChartVM();
        }

        // CALLED TO CLEAR DATA ON DISCONNECTION
        public void ResetDatas()
        {
            // Only the plotted series are cleared; axis ranges and label formatters stay as they
            // were.
            TensionChartVM.Datas = null;
            CurrentChartVM.Datas = null;
            PowerChartVM.Datas = null;
            TemperatureChartVM.Datas = null;
        }
        
        public void ShowWaitBar(bool bVis, string total_msg, string partial_msg, Action cancel_callback = null)
        {
            // Both texts are set even when hiding, and passing null for either hides its line
            // through WVIsTotalVisible or WVIsPartialVisible.
            WVIsVisible = bVis;
            WVTotalText = total_msg;
            WVPartialText = partial_msg;
            // Omitting the callback clears any earlier one, so CancelClicked then does nothing.
            WVCancelAction = cancel_callback;
        }

        /// <summary>
        /// Changes only the two messages; visibility and the cancel callback stay as ShowWaitBar
        /// left them.
        /// </summary>
        public void UpdateWaitBar(string total_msg, string partial_msg)
        {
            WVTotalText = total_msg;
            WVPartialText = partial_msg;
        }

        public void CancelClicked()
        {
            WVCancelAction?.Invoke();
        }
    }
}
