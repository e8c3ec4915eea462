/*
 * Describes and shows a row of multistate images. MultistateVM holds one image's key, state count,
 * current state and enabled flag. MultistatesGrid rebuilds its children whenever ItemsSource is
 * assigned: it makes one equal-width column per item and one MultiState control per item, copying
 * the item's values into it. It also subscribes to each item's PropertyChanged, so later changes
 * to an item's CurrState reach the MultiState whose RefId matches. MultistatesViewCell only loads
 * its XAML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LTest;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    public class MultistateVM : BaseViewModel
    {
        /// <summary>
        /// MltDesc_PropertyChanged uses this value to find the control built from this item, so
        /// items sharing a RefId update each other's controls.
        /// </summary>
        public int RefId;
        private string imageKey;
        public string ImageKey
        {
            get => imageKey;
            set => SetValue(ref imageKey, value);
        }

        private int states;
        public int States
        {
            get => states;
            set => SetValue(ref states, value);
        }

        private int currState;
        public int CurrState
        {
            get => currState;
            set => SetValue(ref currState, value, nameof(CurrState), true);
        }

        private bool isEnabled;
        public bool IsEnabled
        {
            get => isEnabled;
            set => SetValue(ref isEnabled, value);
        }

        public StretchMode StretchMode { get; set; }

        public MultistateVM(int refId, 
            string imgKey, 
            int nStates, 
            int curr, 
            StretchMode stretch, 
            bool en = false)
        {
            RefId = refId;
            ImageKey = imgKey;
            States = nStates;
            CurrState = curr;
            StretchMode = stretch;
            IsEnabled = en;
        }
    }

    /// <summary>
    /// This is the grid with which we will create all the multistate images stacked together
    /// </summary>
    public class MultistatesGrid : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource",
            typeof(List<MultistateVM>), typeof(MultistatesGrid));

        public List<MultistateVM> ItemsSource
        {
            get => (List<MultistateVM>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Only assigning ItemsSource causes a rebuild; adding to or removing from the list already
        /// assigned goes through no setter and leaves the children as they are.
        /// </summary>
        protected override void OnPropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.CompareTo("ItemsSource") == 0)
                UpdateChildren();
        }

        private void UpdateChildren()
        {
            // Clear possible children
            this.Children.Clear();

            // Add the new ones
            if (ItemsSource != null)
            {
                // Each item gets one star-sized column, so all images share the width equally; for
                // example, three items give three columns of a third each.
                ColumnDefinitionCollection colDef = new ColumnDefinitionCollection();
                // The columns
                for (int i = 0; i < ItemsSource.Count; ++i)
                {
                    colDef.Add(new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });
                }
                // Assigning fresh collections drops the columns and rows from any earlier rebuild
                // instead of adding to them.
                this.ColumnDefinitions = colDef;

                RowDefinitionCollection rowDef = new RowDefinitionCollection();
                // Only one row
                rowDef.Add(new RowDefinition()
                {
                    Height = GridLength.Star
                });
                this.RowDefinitions = rowDef;

                // This is the column index: item i goes to column i of row 0, matching the columns
                // made above.
                int pos = 0;

                foreach (MultistateVM mltDesc in ItemsSource)
                {
                    MultiState multi = new MultiState();

                    multi.RefId = mltDesc.RefId;
                    multi.StretchMode = mltDesc.StretchMode;
                    multi.ImageKey = mltDesc.ImageKey;
                    multi.States = mltDesc.States;
                    multi.CurrState = mltDesc.CurrState;
                    multi.IsEnabled = mltDesc.IsEnabled;

                    multi.BackColor = Color.White;

                    // Removing the handler before adding it keeps one subscription per item when
                    // the same item appears in a later rebuild, so the handler does not run more
                    // than once for a single change.
                    mltDesc.PropertyChanged -= MltDesc_PropertyChanged;
                    mltDesc.PropertyChanged += MltDesc_PropertyChanged;

                    multi.VerticalOptions = LayoutOptions.CenterAndExpand;
                    multi.HorizontalOptions = LayoutOptions.FillAndExpand;
                    this.Children.Add(multi, pos, 0);
                    pos += 1;
                }
            }
        }

        /// <summary>
        /// Any property change on an item, not only CurrState, copies that item's CurrState to each
        /// matching child. Later changes to ImageKey, States or IsEnabled are not copied after the
        /// control is created.
        /// </summary>
        private void MltDesc_PropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            if (Children != null)
            {
                MultistateVM mltDesc = sender as MultistateVM;
                if (mltDesc != null)
                {
                    // The cast to MultiState holds because UpdateChildren adds no other kind of
                    // child.
                    foreach (MultiState child in Children)
                    {
                        if (child.RefId == mltDesc.RefId)
                            child.CurrState = mltDesc.CurrState;
                    }
                }
            }
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultistatesViewCell : ViewCell
    {
        public MultistatesViewCell()
        {
            InitializeComponent();
        }
    }
}
