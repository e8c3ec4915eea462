/*
 * Shows a list of LightHourVM items as a one-row grid with one equal-width column per item, each
 * holding a MultistateShape above a text label. Assigning ItemsSource through its bindable
 * property reaches OnPropertyChanged, which rebuilds every child from the list. A touch travels
 * from a shape back to the item with the same RefId, whose command runs on an up-inside event.
 * Changes travel the other way: each item's PropertyChanged copies its CurrState onto the shapes
 * with its RefId. RefId is therefore the only link between an item and its shape.
 */
using LTest;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralrovio
{
    public class LightHoursGrid : Grid
    {
        /// <summary>
        /// Values go through ItemsSourceProperty so bindings can set them; only assigning a
        /// different list raises a property change, so adding to or removing from the current list
        /// does not rebuild the grid.
        /// </summary>
        public List<LightHourVM> ItemsSource
        {
            get { return (List<LightHourVM>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Runs for every property change on the grid, including inherited Grid properties, but
        /// only ItemsSource leads to a rebuild.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName.CompareTo("ItemsSource") == 0)
            {
                UpdateChildren();
            }
        }

        private void UpdateChildren()
        {
            // Clearing first keeps old shapes out of the layout, but handlers attached to the
            // previous items are not detached here; an item given again keeps a single handler.
            this.Children.Clear();

            if (ItemsSource != null)
            {
                // creating a grid of single row
                ColumnDefinitionCollection colDefinitions = new ColumnDefinitionCollection();
                // One star column per item, so with four items each gets a quarter of the width;
                // an empty list leaves zero columns and no children.
                for (int i = 0; i < ItemsSource.Count; i++)
                {
                    colDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                }
                this.ColumnDefinitions = colDefinitions;

                RowDefinitionCollection rowDefinitions = new RowDefinitionCollection();
                // A single star row lets each stack take the full height of the grid.
                rowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
                this.RowDefinitions = rowDefinitions;

                int column = 0;
                foreach (LightHourVM mltDesc in ItemsSource)
                {
                    mltDesc.PropertyChanged -= MltDesc_PropertyChanged;
                    mltDesc.PropertyChanged += MltDesc_PropertyChanged;
                    //creating one element
                    StackLayout stk = new StackLayout()
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 5 * Math.Min(DeviceSpecificDef.ScaleW, DeviceSpecificDef.ScaleH)
                    };

                    // Values are copied from the item once; afterwards only CurrState is kept in
                    // step by MltDesc_PropertyChanged, so other item changes show only after
                    // ItemsSource is assigned again.
                    LTest.MultistateShape mlt = new LTest.MultistateShape()
                    {
                        RefId = mltDesc.RefId,
                        ImageKey = mltDesc.ImageKey,
                        States = mltDesc.States,
                        CurrState = mltDesc.CurrState,
                        IsEnabled = mltDesc.IsEnabled,
                        IsSelected = mltDesc.IsSelected,

                        EmptyColor = Color.LightGray,
                        FillColor = Color.FromHex("#C99C09"),
                        SelectedColor = Color.DarkRed,


                        VerticalOptions = LayoutOptions.StartAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                    };
                    // Each shape is new on every rebuild, so it gets exactly one subscription
                    // here.
                    mlt.TouchesHandler += Mlt_TouchesHandler;

                    // Spacing scales with the smaller device scale factor and the label's font
                    // size with the larger, so with factors 0.8 and 1.2 spacing is 4 and font size
                    // is 24.
                    stk.Children.Add(mlt);

                    //creating text
                    Label label = new Label()
                    {
                        BackgroundColor = Color.Transparent,
                        TextColor = Color.Black,
                        FontSize = 20 * Math.Max(DeviceSpecificDef.ScaleW,
                    DeviceSpecificDef.ScaleH),
                        Text = mltDesc.Label,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                    };
                    stk.Children.Add(label);

                    // The child goes into the next column, which must stay in step with the column
                    // definitions created above.
                    this.Children.Add(stk, column, 0);
                    column++;
                }
            }

        }

        /// <summary>
        /// Only UpInside events act; the item is found by comparing its RefId with e.id, and only
        /// the first match has its command executed, with the event args as parameter.
        /// </summary>
        private void Mlt_TouchesHandler(object sender, MultiStateEventArgs e)
        {
            if (e == null)
                return;

            if (e.evt == MultiStateEvent.UpInside)
                foreach (LightHourVM mltDesc in ItemsSource)
                {
                    if (mltDesc.RefId == e.id)
                    {
                        mltDesc.OnLightHourUpInsideCommand.Execute(e);
                        break;
                    }
                }
        }


        /// <summary>
        /// Fires for any property change on the item, not only CurrState; it walks every stack and
        /// sets CurrState on each shape whose RefId matches. The cast to Layout holds because
        /// UpdateChildren adds only StackLayouts.
        /// </summary>
        private void MltDesc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Children != null)
            {
                LightHourVM mltDesc = sender as LightHourVM;
                if (mltDesc != null)
                {
                    foreach (View stack in Children)
                        foreach (var elem in ((Layout)stack).Children)
                        {
                            MultistateShape mlt = elem as LTest.MultistateShape;
                            if (mlt != null && mlt.RefId == mltDesc.RefId)
                            {
                                mlt.CurrState = mltDesc.CurrState;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Has no change callback of its own; rebuilding depends on the OnPropertyChanged override,
        /// and the null default leaves the grid empty until a list is assigned.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty
            = BindableProperty.Create(propertyName: "ItemsSource",
                                  returnType: typeof(List<LightHourVM>),
                                  declaringType: typeof(LightHoursGrid),
                                  defaultValue: default(List<LightHourVM>));
              }
}
