/*
 * Builds a vertical list of label-and-switch rows from a list of toggle view models, and keeps
 * each switch's on/off state following its model. TogglesStackLayout rebuilds every row when a new
 * ItemsSource is assigned. Each row's switch carries its model's RefId and the model's command.
 * The layout also subscribes to each model's PropertyChanged; when a toggled change arrives, it
 * finds the switches with that RefId and copies the value into them. TogglesViewCell only loads
 * its XAML.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ralrovio
{
    public partial class TogglesViewCell : ViewCell
    {
        public TogglesViewCell()
        {
            InitializeComponent();
        }
    }

    public class ToggleVM : BaseViewModel
    {
        /// <summary>
        /// Links a model to the switch built for it. The change handler matches on this id, so a
        /// repeated id in one list makes one change update several switches.
        /// </summary>
        public int RefId = 0;

        private bool toggled = false;
        private bool isEnabled = false;
        private string lbl = null;

        public bool IsToggled { get { return toggled; } set { SetValue(ref this.toggled, value, "IsToggled", true); } }
        public bool IsEnabled { get { return isEnabled; } set { SetValue(ref this.isEnabled, value, "IsEnabled", false); } }
        public string Label { get { return lbl; } set { SetValue(ref this.lbl, value, "Label", false); } }

        /// <summary>
        /// Read only while rows are built, so assigning it after ItemsSource leaves existing
        /// switches without it until a list is assigned again.
        /// </summary>
        public System.Windows.Input.ICommand OnSwitchToggledCommand = null;

        public ToggleVM(int refId, string lbl, bool toggled, bool en = false)
        {
            RefId = refId;
            Label = lbl;
            IsToggled = toggled;
            IsEnabled = en;
        }
    }

    public class TogglesStackLayout : StackLayout
    {
        /// <summary>
        /// OneWay, so a binding pushes the source list into the layout but nothing is written back.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create("ItemsSource", typeof(List<ToggleVM>), typeof(TogglesStackLayout), null, defaultBindingMode: BindingMode.OneWay);

        public List<ToggleVM> ItemsSource
        {
            get { return (List<ToggleVM>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Fires when a new list is assigned; adding to or removing from the same List raises
            // nothing here, so the rows stay as they were.
            if (propertyName.CompareTo("ItemsSource") == 0)
            {
                UpdateChildren();
            }
        }

        void UpdateChildren()
        {
            // Every assignment discards all rows and builds them afresh from the list.
            Children.Clear();

            if(ItemsSource != null)
            {
                foreach(ToggleVM toggleVM in ItemsSource)
                {
                    // Removing before adding leaves one subscription per model, even when a model
                    // appears twice or in a later list.
                    toggleVM.PropertyChanged -= SwitchVM_PropertyChanged;
                    toggleVM.PropertyChanged += SwitchVM_PropertyChanged;

                    StackLayout stack = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal
                    };

                    // Font size is 20 times the larger scale factor; scales 1.2 and 0.9 give 24.
                    Label lbl = new Label()
                    {
                        BackgroundColor = Color.Transparent,
                        TextColor = Color.Black,
                        FontSize = 20f * Math.Max(DeviceSpecificDef.ScaleW, DeviceSpecificDef.ScaleH),
                        Text = toggleVM.Label,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.EndAndExpand
                    };
                    stack.Children.Add(lbl);

                    // IsToggled and IsEnabled are copied once. Afterwards only IsToggled is kept
                    // in step by the handler, so later Label or IsEnabled changes don't reach the
                    // row.
                    LTest.LSwitch sw = new LTest.LSwitch()
                    {
                        RefId = toggleVM.RefId,
                        IsToggled = toggleVM.IsToggled,
                        IsEnabled = toggleVM.IsEnabled,
                        BackColor = Color.Transparent,
                        SwitchColor = Color.FromHex("#C99C09"),
                        SwitchStrokeWidth = 3f,
                        SwitchEmptySpace = 3f,
                        CheckType = LTest.LCheckType.Circle,
                        SwitchType = LTest.LSwitchType.Switch,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Toggled = toggleVM.OnSwitchToggledCommand
                    };
                    stack.Children.Add(sw);

                    Children.Add(stack);
                }
            }
        }

        private void SwitchVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(Children != null)
            {
                ToggleVM toggleVM = sender as ToggleVM;
                if(toggleVM != null)
                {
                    // Other property changes are ignored.
                    if(e.PropertyName.CompareTo(LTest.LSwitch.IsToggledProperty.PropertyName) == 0)
                    {
                        foreach(View child in Children)
                        {
                            // The cast holds because UpdateChildren adds only row StackLayouts as
                            // direct children; any other child added here would have to be a
                            // Layout too.
                            foreach(Element ci in ((Layout)child).Children)
                            {
                                LTest.LSwitch sw = ci as LTest.LSwitch;
                                if(sw != null && sw.RefId == toggleVM.RefId)
                                {
                                    sw.IsToggled = toggleVM.IsToggled;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
