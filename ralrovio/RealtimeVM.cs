/*
 * Presents live readings from the shared AppState.State to a realtime screen as bindable numbers,
 * formatted strings, visibility flags and colors. Every getter reads AppState afresh and nothing
 * is cached, so a bound view only changes after UpdateGUI or UpdateGUI_DeviceType raises the
 * property's name. UpdateListViewItems rebuilds CurrentValueList for the connected device type and
 * creates the emoticon and warning state objects, which UpdateGUI then fills on each refresh, so
 * it must run with a device connected before UpdateGUI. A one-shot 3000 ms timer opens an SPB20
 * test-mode panel, and its lamp level, test mode and aux port values are written back through
 * SaveTestModeSetup.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows.Input;
using LTest;
using ralrovio.Utils;
using Xamarin.Forms;

namespace ralrovio
{
    public class RealtimeVM : BaseViewModel
    {

        /// <summary>
        /// Null while no press is pending; StopConsumptionLongPressTimer clears it, and the elapsed
        /// handler compares its sender with this field so that a tick from a discarded timer is
        /// ignored.
        /// </summary>
        private Timer ConsLP_Timer;    // used to show Test Mode when in SPB20

        /// <summary>
        /// Each getter in this class reads AppState on every access, so the value shown in the view
        /// is only as fresh as the last change notification raised for its name.
        /// </summary>
        public float ProductionValue
        {
            get { return AppState.State.GetProductionPowerPercentValue(); }
        }

        public float ConsumptionValue
        {
            get { return AppState.State.GetConsumptionPowerPercentValue(); }
        }

        public float Battery1Value
        {
            get { return AppState.State.GetBattery1PowerPercentValue(); }
        }

        public float Battery2Value
        {
            get { return AppState.State.GetBattery2PowerPercentValue(); }
        }

        //// PRODUCTION

        public string ProductionPowerValueTxt
        {
            // F0 rounds to whole watts, e.g. 123.6 becomes "123.6" → "124 W"; the number uses the
            // current culture.
            get { return $"{AppState.State.GetProductionPowerValue():F0} W"; }
        }
        public string ProductionVoltageValueTxt
        {
            get { return $"{AppState.State.GetProductionVoltageValue():F0} V"; }
        }

        //// CONSUMPTION

        // show/hide consumption-view according to device type
        public bool IsConsumptionVisible
        {
            // True for SPB20, Unknown and SPB_LS; false for WDualB_E and for any other type. The
            // flow flags below also depend on this.
            get { return AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB20
                           || AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.Unknown
                           || AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB_LS; }
        }

        public string ConsumptionPowerValueTxt
        {
            get { return $"{AppState.State.GetConsumptionPowerValue():F0} W"; }
        }

        public string ConsumptionCurrentValueTxt
        {
            // F1 keeps one decimal, e.g. 2.34 shows as "2.3 A".
            get { return $"{AppState.State.GetConsumptionCurrentValue():F1} A"; }
        }

        // show/hide Aux Label according to device type
        public bool IsAuxLabelVisible
        {
            // Only SPB20 shows the aux label; every other type hides it.
            get { return AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB20; }
        }

        // background color for Aux Label according to the AUX port state
        public Color AuxBackgroundColor
        {
            get
            {
                // Light gray while the aux port is disabled; otherwise the fixed hex color below.
                if (AppState.State.IsAuxPortEnabled() == false)
                    return Color.LightGray;

                return Color.FromHex("#4267b2");
            }
        }

        //// BATTERY

        public string Battery1PowerValueTxt
        {
            get { return $"{AppState.State.GetBattery1PowerValue():F0} W"; }
        }

        public string Battery1VoltageValueTxt
        {
            // Battery voltages keep two decimals, e.g. 12.5 shows as "12.50 V".
            get { return $"{AppState.State.GetBattery1VoltageValue():F2} V"; }
        }

        public string Battery1TempValueTxt
        {
            get { return AppState.State.GetBattery1TemperatureTxt(); }
        }

        public string Battery1Name
        {
            get
            {

                // SPB family devices show a single "Battery"; any other device shows "Battery 1".
                if (AppState.State.IsConnectedToSPBFamily() == false)
                    return "Battery 1";
                else
                    return "Battery";
            }
        }

        public int Batter1Type
        {
            // The battery type enum is cast to int for binding. UpdateGUI raises the same spelling
            // "Batter1Type", so a rename must change both places.
            get { return (int)AppState.State.GetBattery1Type(); }

        }

        public string Battery2PowerValueTxt
        {
            get { return $"{AppState.State.GetBattery2PowerValue():F0} W"; }
        }

        public string Battery2VoltageValueTxt
        {
            get { return $"{AppState.State.GetBattery2VoltageValue():F2} V"; }
        }

        //// FLOW

        // show/hide flows according to device type
        public bool IsProdToBatt1ProgressVisible
        {
            get { return AppState.State.IsProductionFeedBattery1(); }
        }
        public bool IsBatt1ToConsProgressVisible
        {
            // Flows into the load also require IsConsumptionVisible, so on WDualB_E they stay
            // hidden even when AppState reports the flow.
            get { return AppState.State.IsBattery1FeedLoad() && IsConsumptionVisible; }
        }

        public bool IsProdToConsProgressVisible
        {
            // Same gating as above: production-to-load only shows when the consumption view is
            // shown.
            get { return AppState.State.IsProductionFeedLoad() && IsConsumptionVisible; }
        }

        public bool IsProdToBatt2ProgressVisible
        {
            get { return AppState.State.IsProductionFeedBattery2(); }
        }

        public string ProdToConsCurrentValueTxt
        {
            get { return $"{AppState.State.GetProdToConsCurrentValue():F1} A"; }
        }

        public string ProdToBatt2CurrentValueTxt
        {
            get { return $"{AppState.State.GetProdToBatt2CurrentValue():F1} A"; }
        }

        public string ProdToBatt1CurrentValueTxt
        {
            get { return $"{AppState.State.GetProdToBatt1CurrentValue():F1} A"; }
        }

        public string Batt1ToConsCurrentValueTxt
        {
            get { return $"{AppState.State.GetBatt1ToConsCurrentValue():F1} A"; }
        }

        //// EMOTICON

        // used to determine the current state for emoticons:
        // it helps to define also shadow-color
        public int ConsumptionState
        {
            get { return AppState.State.GetConsumptionState(); }
        }

        // color according to CS_STATE field
        public Color ConsumptionColor
        {
            get
            {
                // State 1 gives blue; any other value, including 0, gives gray.
                if (ConsumptionState == 1)
                {
                    return Color.Blue;
                }
                else
                    return Color.Gray;
            }
        }

        //// BATTERY 2

        // show/hide battery2-view according to device type
        public bool IsBattery2Visible
        {
            get { return AppState.State.IsBattery2Present(); }
        }

        // used to determine the current state for emoticons:
        // it helps to define also shadow-color
        public int Battery2State
        {
            get { return AppState.State.GetBattery2State(); }
        }

        public bool IsBattery2_Ok
        {
            // Same test as Battery2Color: true only when Battery2State equals 1.
            get { return Battery2State == 1; }
        }

        // used to define shadow-color
        public Color Battery2Color
        {
            get
            {
                if (Battery2State == 1)
                {
                    // State 1 selects this fixed hex color; any other state uses light gray.
                    return Color.FromHex("#D4AA00");
                }              
                else
                {
                    return Color.LightGray;
                }
            }
        }

        //// TEST MODE

        private bool _isTestModeViewVisible;

        // SPB20 TEST MODE: show Lamp and Aux states label only when device is SPB20 (and TestMode is Active)
        public bool IsTestModeViewVisible
        {
            // The stored flag is ANDed with an SPB20 check, so setting it true on any other device
            // type still reads false.
            get { return _isTestModeViewVisible && AppState.State.GetConnectedDeviceType() == PELSALIADeviceType.SPB20; }
            set { SetValue(ref _isTestModeViewVisible, value); }
        }

        // SPB20 TEST MODE VIEW: implement here all interaction buttons' logics 
        public ICommand LampLevel_ToucUpInsideCommand { get; set; }
        public ICommand LampLevel_DragCompletedCommand { get; set; }
        public ICommand TestMode_DoneCommand { get; set; }

        /// <summary>
        /// Local copies of the device's test setup, filled by UpdateTestMode; every save sends
        /// these three together.
        /// </summary>
        private byte _lampLevel;
        private bool _testModeToggled;
        private bool _auxPortToggled;

        public byte LampLevel
        {
            get { return _lampLevel; }
            set { SetValue(ref _lampLevel, value); }
        }

         public bool TestModeToggled
        {
            get { return _testModeToggled; }
            set { SetValue(ref _testModeToggled, value); }
        }

        public bool AuxPortToggled
        {
            get { return _auxPortToggled; }
            set { SetValue(ref _auxPortToggled, value); }
        }

        // Emoticon Multistates VM

        public MultistateVM EmoticonVM;
        /// <summary>
        /// Public fields, not properties. Each UpdateListViewItems call replaces them with new
        /// instances, and the list rows hold those new ones, so a reference kept from an earlier
        /// call no longer reaches the screen.
        /// </summary>
        public MultistateVM LowBatteryWarningVM;
        public MultistateVM OverTempWarningVM;
        public MultistateVM OverVoltWarningVM;
        public MultistateVM OverLoadWarningVM;

        //// WARNING 

        private string _warningText;

        public string WarningTxt
        {
            get { return _warningText; }
            set
            {
                SetValue(ref _warningText, value);
                // IsWarningVisible is derived from the same field, so it needs its own
                // notification whenever the text changes.
                OnPropertyChanged("IsWarningVisible");
            }
        }

        public bool IsWarningVisible
        {
            get
            {
                // Only null hides the warning, so SetWarning(null) is how a warning is cleared.
                return (_warningText != null);
            }
        }

        /// <summary>
        /// Rows are ImgLblValUMVM value items plus one MultistatesVM row; GetValueVM finds value
        /// rows by Id. This class only clears and refills the collection.
        /// </summary>
        public ObservableCollection<ItemVM> CurrentValueList { get; set; }

        /// <summary>
        /// The list starts empty and stays empty until UpdateListViewItems runs for a connected
        /// device.
        /// </summary>
        public RealtimeVM()
        {
            // Created once here and afterwards only cleared and refilled, so a view bound to this
            // collection keeps the same instance.
            CurrentValueList = new ObservableCollection<ItemVM>();

            // interactions for SPB20 TestMode actions
            LampLevel_ToucUpInsideCommand = new Command(OnLampLevelTouchUpInside);
            LampLevel_DragCompletedCommand = new Command(OnLampLevelDragCompleted);
            TestMode_DoneCommand = new Command(OnTestModeDoneClicked);
        }

        public void UpdateListViewItems()
        {
            // Clearing happens before the device check, so a disconnected device ends with an
            // empty list.
            CurrentValueList.Clear();

            PELSALIADeviceType type = AppState.State.GetConnectedDeviceType();
            // With no device the list is left empty. A connected device of the base type Unknown
            // gets the base rows below.
            if (AppState.State.ConnectedDevice == null)
                return;

            // New state objects on every call, so any state set earlier is back at its initial
            // value until UpdateGUI sets it again.
            EmoticonVM = new MultistateVM(0, "smiles_4.png", 4, 0, StretchMode.None, false);
            LowBatteryWarningVM = new MultistateVM(1, "warning_lowbatt_2.png", 2, 0, StretchMode.None, false);
            OverTempWarningVM = new MultistateVM(2, "warning_overtemp_2.png", 2, 0, StretchMode.None, false);
            OverLoadWarningVM = new MultistateVM(3, "warning_overload_2.png", 2, 0, StretchMode.None, false);
            OverVoltWarningVM = new MultistateVM(4, "warning_overvolt_2.png", 2, 0, StretchMode.None, false);

            // The row sets differ by type. Unknown gets the base rows. SPB20 gets the same rows
            // plus sensor activity. WDualB_E gets only the emoticon and over-temp states and three
            // value rows. SPB_LS adds the over-volt state, battery 1 and load hours. Any other
            // type adds no rows. Rows left out are skipped by UpdateGUI, because GetValueVM
            // returns null for them.
            switch (type)
            {
                // Base / SPB2
                case PELSALIADeviceType.Unknown:
                    {
                        // The first row groups the emoticon and warning states; it is not an
                        // ImgLblValUMVM, so GetValueVM never returns it.
                        CurrentValueList.Add(new MultistatesVM(
                            new List<MultistateVM>() { EmoticonVM, LowBatteryWarningVM, OverTempWarningVM,
                                                       OverLoadWarningVM }));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.PRODUCTION_ID, "list_production.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.CONSUMPTION_ID, "list_consumption.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_OVERLOAD_COUNT_ID, "list_overload.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_LOWBATTCOUNT_ID, "list_lowbattery.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_CYCLESCOUNT_ID, "list_cycles.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_OVERTEMP_COUNT_ID, "list_overtemp.png"));
                    }
                    break;
                // WDualB_E
                case PELSALIADeviceType.WDualB_E:
                    {
                        CurrentValueList.Add(new MultistatesVM(
                            new List<MultistateVM>() { EmoticonVM, OverTempWarningVM }));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.PRODUCTION_ID, "list_production.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_CYCLESCOUNT_ID, "list_cycles.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_OVERTEMP_COUNT_ID, "list_overtemp.png"));
                    }
                    break;
                // SPB20
                case PELSALIADeviceType.SPB20:
                    {
                        CurrentValueList.Add(new MultistatesVM(
                            new List<MultistateVM>() { EmoticonVM, LowBatteryWarningVM, OverTempWarningVM,
                                                       OverLoadWarningVM }));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.PRODUCTION_ID, "list_production.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.CONSUMPTION_ID, "list_consumption.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.SENSOR_ACTIVITY_ID, "list_sensoractivity.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_OVERLOAD_COUNT_ID, "list_overload.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_LOWBATTCOUNT_ID, "list_lowbattery.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_CYCLESCOUNT_ID, "list_cycles.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_OVERTEMP_COUNT_ID, "list_overtemp.png"));
                    }
                    break;
                // SPB_LS
                case PELSALIADeviceType.SPB_LS:
                    {
                        CurrentValueList.Add(new MultistatesVM(
                            new List<MultistateVM>() { EmoticonVM, LowBatteryWarningVM, OverVoltWarningVM, OverTempWarningVM,
                                                       OverLoadWarningVM }));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.PRODUCTION_ID, "list_production.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.CONSUMPTION_ID, "list_consumption.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY1_ID, "list_battery.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.LOAD_HOUR_METER, "list_consumption.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_CYCLESCOUNT_ID, "list_cycles.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_OVERLOAD_COUNT_ID, "list_overload.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_LOWBATTCOUNT_ID, "list_lowbattery.png"));
                        CurrentValueList.Add(new ImgLblValUMVM(ListItemId.BATTERY_OVERTEMP_COUNT_ID, "list_overtemp.png"));
                    }
                    break;
               
            }
        }

        // this is called in order to update the GUI only if PELSALIADeviceType is changed
        public void UpdateGUI_DeviceType()
        {
            // Only these three getters depend on device type alone, so a type change can refresh
            // them without a full update.
            OnPropertyChanged("IsAuxLabelVisible");
            OnPropertyChanged("IsConsumptionVisible");
            OnPropertyChanged("IsBattery2Visible");
        }

        public void UpdateGUI()
        {
            // Each string must match a property name exactly; a misspelt name leaves that binding
            // without a refresh.
            OnPropertyChanged("ProductionValue");
            OnPropertyChanged("ConsumptionValue");
            OnPropertyChanged("Battery1Value");
            OnPropertyChanged("Battery2Value");

            OnPropertyChanged("ProductionPowerValueTxt");
            OnPropertyChanged("ProductionVoltageValueTxt");
            OnPropertyChanged("IsConsumptionVisible");
            OnPropertyChanged("ConsumptionPowerValueTxt");
            OnPropertyChanged("ConsumptionCurrentValueTxt");
            OnPropertyChanged("IsAuxLabelVisible");
            OnPropertyChanged("AuxBackgroundColor");
            OnPropertyChanged("Battery1PowerValueTxt");
            OnPropertyChanged("Battery1VoltageValueTxt");
            OnPropertyChanged("Battery1TempValueTxt");
            OnPropertyChanged("Battery1Name");
            OnPropertyChanged("Batter1Type");
            OnPropertyChanged("Battery2PowerValueTxt");
            OnPropertyChanged("Battery2VoltageValueTxt");

            OnPropertyChanged("IsProdToBatt1ProgressVisible");
            OnPropertyChanged("IsBatt1ToConsProgressVisible");
            OnPropertyChanged("IsProdToConsProgressVisible");
            OnPropertyChanged("IsProdToBatt2ProgressVisible");

            OnPropertyChanged("ProdToConsCurrentValueTxt");
            OnPropertyChanged("ProdToBatt2CurrentValueTxt");
            OnPropertyChanged("ProdToBatt1CurrentValueTxt");
            OnPropertyChanged("Batt1ToConsCurrentValueTxt");

            // Each lookup is null when the current device type has no such row, so that row is
            // skipped.
            ImgLblValUMVM item = GetValueVM(ListItemId.PRODUCTION_ID);
            if (item != null)
            {
                float prod_wh = AppState.State.GetProductionWH();
                // Below 1000 the value shows as whole Wh, e.g. 999 → "999" Wh. From 1000 it shows
                // as kWh with three decimals, e.g. 1500 → 1.5 → "1.500" kWh.
                if (prod_wh < 1000)
                {
                    item.Value = $"{prod_wh:F0}";
                    item.ValueUM = "Wh";
                }
                else
                {
                    item.Value = $"{(float)prod_wh / 1000:F3}";
                    item.ValueUM = "kWh";
 
                }
            }

            item = GetValueVM(ListItemId.CONSUMPTION_ID);
            if (item != null)
            {
                float cons_wh = AppState.State.GetConsumptionWH();
                if (cons_wh < 1000)
                {
                    item.Value = $"{cons_wh:F0}";
                    item.ValueUM = "Wh";
 
                }
                else
                {
                    item.Value = $"{(float)cons_wh / 1000:F3}";
                    item.ValueUM = "kWh";
 
                }
            }

            item = GetValueVM(ListItemId.BATTERY1_ID);
            if (item != null)
            {
                float batt_wh = AppState.State.GetBattery1Wh();
                if (batt_wh < 1000)
                {
                    item.Value = $"{batt_wh:F0}";
                    item.ValueUM = "Wh";
 
                }
                else
                {
                    item.Value = $"{(float)batt_wh / 1000:F3}";
                    item.ValueUM = "kWh";

                }

              
                // Seal maps to "Pb" and every other type maps to "Li".
                BatteryType batt_type = AppState.State.GetBattery1Type();

                string name = ListItem.GetItemName(ListItemId.BATTERY1_ID);
                // The name is rebuilt from ListItem.GetItemName on every call, so the suffix is
                // replaced each time rather than appended again, e.g. "<name> (Pb)".
                item.Name = name + " (" + (batt_type == BatteryType.Seal ? "Pb" : "Li") + ")";
            }

            item = GetValueVM(ListItemId.LOAD_HOUR_METER);
            if (item != null)
            {
                float cons_hours = AppState.State.GetContaOre();
                // Whole hours with F0, e.g. 12.7 becomes "13" h.
                item.Value = $"{cons_hours:F0}";
                item.ValueUM = "h";
            }

            item = GetValueVM(ListItemId.SENSOR_ACTIVITY_ID);
            if (item != null)
            {
                item.Value = $"{AppState.State.GetSensorActivityMin():F0}";
                item.ValueUM = "min";
            }

            item = GetValueVM(ListItemId.BATTERY_CYCLESCOUNT_ID);
            if (item != null)
            {
                int cycles = AppState.State.GetBatteryCyclesCount();
                // Counter rows get only a value in D format; their unit is not set here.
                item.Value = $"{cycles:D}";
            }

            item = GetValueVM(ListItemId.BATTERY_LOWBATTCOUNT_ID);
            if (item != null)
            {
                int value = AppState.State.GetBatteryLowBattCount();
                item.Value = $"{value:D}";
            }

            item = GetValueVM(ListItemId.BATTERY_OVERLOAD_COUNT_ID);
            if (item != null)
            {
                int value = AppState.State.GetBatteryOverLoadCount();
                item.Value = $"{value:D}";
            }

            item = GetValueVM(ListItemId.BATTERY_OVERTEMP_COUNT_ID);
            if (item != null)
            {
                int value = AppState.State.GetBatteryOverTempCount();
                item.Value = $"{value:D}";
            }

            // EMOTICONS STATES

            EmoticonVM.CurrState = AppState.State.GetEmoticonState();

 
            // The two low-battery results are summed, and any nonzero total turns the warning on,
            // e.g. 0 + 1 = 1 → state 1.
            int low_batt = AppState.State.IsInLowBattery() + AppState.State.IsInLowLowBattery();
            LowBatteryWarningVM.CurrState = (low_batt != 0) ? 1 : 0;

            // These results go straight into CurrState without being mapped.
            OverTempWarningVM.CurrState = AppState.State.IsInOverTemp();
            OverLoadWarningVM.CurrState = AppState.State.IsInOverLoad();

            // The over-volt state is updated for every device type, even though only SPB_LS lists
            // it in its row.
            OverVoltWarningVM.CurrState = AppState.State.IsInOverVolt();

            
            OnPropertyChanged("ConsumptionState");
            OnPropertyChanged("ConsumptionColor");
            OnPropertyChanged("IsBattery2Visible");
            OnPropertyChanged("Battery2State");
            OnPropertyChanged("Battery2Color");
            OnPropertyChanged("IsBattery2_Ok");

            OnPropertyChanged("EmoticonState");

            // The test-mode bindings are refreshed on every tick, so a device type change also
            // updates the panel's visibility.
            UpdateGUI_TestMode();
        }

        public void SetWarning(string txt)
        {
            // A null text hides the warning row through IsWarningVisible.
            WarningTxt = txt;
        }

        /// <summary>
        /// Called with the device's current test setup; it updates all three local values, then
        /// refreshes the panel.
        /// </summary>
        public void UpdateTestMode(byte lamp_level, bool test_mode, bool aux_port)
        {
            LampLevel = lamp_level;
            TestModeToggled = test_mode;
            AuxPortToggled = aux_port;

            UpdateGUI_TestMode();
        }

        private void UpdateGUI_TestMode()
        {
            // IsTestModeViewVisible is raised here too, because its getter also depends on the
            // connected device type.
            OnPropertyChanged("IsTestModeViewVisible");
            OnPropertyChanged("LampLevel");
            OnPropertyChanged("TestModeToggled");
            OnPropertyChanged("AuxPortToggled");
        }


        /// <summary>
        /// Empties the rows and sets every existing state object back to 0. The objects themselves
        /// are kept, and the null checks cover the case where UpdateListViewItems never created
        /// them.
        /// </summary>
        public void ResetDatas()
        {
            CurrentValueList.Clear();
            
            if (EmoticonVM != null)
                EmoticonVM.CurrState = 0;
 
            if (LowBatteryWarningVM != null)
                LowBatteryWarningVM.CurrState = 0;

            if (OverTempWarningVM != null)
                OverTempWarningVM.CurrState = 0;

            if (OverLoadWarningVM != null)
                OverLoadWarningVM.CurrState = 0;

            if (OverVoltWarningVM != null)
                OverVoltWarningVM.CurrState = 0;
        }

        /// <summary>
        /// Linear scan that returns the first ImgLblValUMVM whose Id matches, or null when there is
        /// none or the list is empty.
        /// </summary>
        ImgLblValUMVM GetValueVM(ListItemId id)
        {
            if (CurrentValueList.Count > 0)
            {
                for (int n = 0; n < CurrentValueList.Count; n++)
                {
                    if (CurrentValueList[n] is ImgLblValUMVM item)
                    {
                        if (item.Id == id)
                        {
                            return item;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The timer is created on first use. With AutoReset false it fires once, 3000 ms after
        /// Start.
        /// </summary>
        public void StartConsumptionLongPressTimer()
        {
            if (ConsLP_Timer == null)
            {
                ConsLP_Timer = new System.Timers.Timer();
                ConsLP_Timer.AutoReset = false;
                ConsLP_Timer.Interval = 3000;
                ConsLP_Timer.Elapsed += ConsLP_Timer_Elapsed;
            }
            if (ConsLP_Timer != null)
            {
                LOGUtils.Log("Realtime VM", "StartConsumptionLongPressTimer", AppDef.VerbD, AppDef.LogBLE_State);
               ConsLP_Timer.Start();
            }
        }

        /// <summary>
        /// This fires on a thread-pool thread, because System.Timers.Timer raises Elapsed there, so
        /// the panel is opened on the UI thread, unless a release has discarded this timer first.
        /// It sets the visible flag first, so the getter's SPB20 check still decides whether the
        /// panel actually shows.
        /// </summary>
        private void ConsLP_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ConsLP_Timer != sender)
                    return;
                IsTestModeViewVisible = true;
                UpdateTestMode(AppState.State.GetTestLampLevel(),
                     AppState.State.IsTestModeEnabled(),
                     AppState.State.IsAuxPortEnabled());
                // The timer reference is dropped here, so the next StartConsumptionLongPressTimer
                // builds a fresh one.
                StopConsumptionLongPressTimer();
            });
        }

        /// <summary>
        /// Cancels a pending press. Because the field is set to null, a tick already queued to the
        /// UI thread fails the sender check and does nothing.
        /// </summary>
        public void StopConsumptionLongPressTimer()
        {
            if (ConsLP_Timer != null)
            {
                LOGUtils.Log("Realtime VM", "StopConsumptionLongPressTimer", AppDef.VerbD, AppDef.LogBLE_State);
                ConsLP_Timer.Stop();
            }
            // This runs even when no timer exists, so a call without a timer just leaves the field
            // null.
            ConsLP_Timer = null;
            
        }

        private void OnLampLevelTouchUpInside()
        {
            // Every interaction sends the full current setup (lamp level, test mode, aux port),
            // not just the value that changed.
            AppState.State.SaveTestModeSetup(LampLevel, TestModeToggled, AuxPortToggled);
        }

       
        private void OnLampLevelDragCompleted()
        {
            AppState.State.SaveTestModeSetup(LampLevel, TestModeToggled, AuxPortToggled);
        }

        /// <summary>
        /// The current properties are sent, just as the other handlers do.
        /// </summary>
        public void OnTestModeToggled(bool toggled)
        {
            AppState.State.SaveTestModeSetup(LampLevel, TestModeToggled, AuxPortToggled);
        }

        public void OnAuxPortToggled(bool toggled)
        {
            AppState.State.SaveTestModeSetup(LampLevel, TestModeToggled, AuxPortToggled);
        }

        private void OnTestModeDoneClicked()
        {
            // Test mode is switched off on the device only when it is on; the panel is hidden in
            // either case.
            if (TestModeToggled == true)
            {
                AppState.State.SaveTestModeSetup(LampLevel, false, AuxPortToggled);
            }

            ExitTestMode();
        }

        public void ExitTestMode()
        {
            // Only hides the panel; the device's test setup is not changed here.
            IsTestModeViewVisible = false;
        }
    }
}
