/*
 * A settings row whose value is picked from a list. Tapping the row works out where its
 * DropDownLabel sits on screen and asks AppState.State to show a selector there, passing the
 * select and cancel callbacks. The row turns light gray while the selector is shown and returns to
 * white on selection or cancel. A selection sets SelItem, which also notifies Value (the item
 * name, or empty when nothing is selected), and then runs OnValueChanged with the item. The tap
 * handler returns without showing anything when the nav bar height is -1, the row has no
 * coordinates, no DropDownLabel is found, or the items measure to zero size.
 */
using LTest;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using ralrovio;
using ralrovio.Interfaces;
using ralrovio.Utils;

namespace ralrovio
{
    public class DropDownSettingVM : SettingVM
    {

        private const string TAG = "DropDownSettingVM";

        public List<SelectorItem> Items { get; set; }

        SelectorItem selItem;
        /// <summary>
        /// Value is derived from SelItem, so its change is raised here as well.
        /// </summary>
        public SelectorItem SelItem
        {
            get => selItem;
            set {
                SetValue(ref selItem, value);
                OnPropertyChanged("Value");
            }
        }

        public ICommand OnRowClickedCommand { get; set; }

        public Action<SelectorItem> OnItemSelectedAction { get; set; }
        public Action OnSelectionCancelledAction { get; set; }

        public string Value
        {
            get
            {
                if(SelItem == null)
                {
                    return string.Empty;
                }
                return SelItem.Name;
            }
        }

        /// <summary>
        /// Assigned by the owner; when it is null, a selection only updates the row.
        /// </summary>
        public ICommand OnValueChanged { get; set; }

        public DropDownSettingVM(string title, int id, List<SelectorItem> items, SelectorItem selected) : base(title, id)
        {
            Items = items;
            SelItem = selected;

            OnItemSelectedAction = new Action<SelectorItem>(OnItemSelected);
            OnSelectionCancelledAction = new Action(OnSelectionCancelled);
            OnRowClickedCommand = new Command<Layout>(OnRowClicked);
        }

        private void OnItemSelected(SelectorItem item)
        {
            LOGUtils.Log(TAG, "OnItemSelected", AppDef.VerbD);
            SelItem = item;
            BackgroundColor = Xamarin.Forms.Color.White;
            OnValueChanged?.Execute(SelItem);
        }

        private void OnSelectionCancelled()
        {
            LOGUtils.Log(TAG, "OnSelectionCancelled", AppDef.VerbD);
            BackgroundColor = Xamarin.Forms.Color.White;
        }

        private void OnRowClicked(Layout layout)
        {
            // A nav bar height of -1 aborts the tap before any layout work.
            if(DependencyService.Get<INavBarUtils>().GetNavigationBarHeight() == -1)
            {
                return;
            }
            INativeUtils native = DependencyService.Get<INativeUtils>();
            // parentCoords stays zero when the row is not inside a ListView, so y below is not
            // offset.
            Point parentCoords = Point.Zero;
            var _listView = GetListViewFromCell(layout);
            if (_listView != null)
            {
                parentCoords = native.GetCoordinates(_listView);
            }
            Point layout_coord = native.GetCoordinates(layout);
            if (layout_coord.IsEmpty)
            {
                return;
            }

            (bool success, Point pos) = GetDDMPosInLayout(layout);
            if (!success)
            {
                return;
            }

            (bool success2, Size size) = GetDDMSizeInLayout(layout);
            if (!success2)
            {
                return;
            }
            Size max_item_size = GetItemMaxSize(Items);
            if ((max_item_size.Height <= 0) || (max_item_size.Width <= 0))
            {
                return;
            }

            LOGUtils.Log(TAG, "OnRowClicked", AppDef.VerbD);

            float w = (float)layout.Width;
            // The selector height is the larger of the label height and the tallest measured item.
            float h = size.Height < max_item_size.Height ? (float)max_item_size.Height : (float)size.Height;
            // x is the row's screen X plus its own X plus half its width, and the selector gets
            // half the row width. Screen X 0, X 10 and width 200 give x 110 and selector width
            // 100.
            double x = layout_coord.X + layout.X + w / 2.0; // px
            // y is the row's screen Y plus the label's accumulated offset, minus the ListView's
            // screen Y.
            double y = layout_coord.Y + pos.Y - parentCoords.Y; // px
            AppState.State.ShowSettingsSelectorView(null, Items, SelItem, OnItemSelectedAction, OnSelectionCancelledAction, (float)x, (float)y, w / 2.0f, h);
            BackgroundColor = Xamarin.Forms.Color.LightGray;
        }

        /// <summary>
        /// Starting from the element's parent, checks each ancestor's parent, so the first ListView
        /// is found two levels up or higher.
        /// </summary>
        private ListView GetListViewFromCell(Element element)
        {
            if (element == null || element.Parent == null)
            {
                return null;
            }
            var parent = element.Parent;
            while (parent != null)
            {
                if (parent.Parent is ListView list)
                {
                    return list;
                }
                parent = parent.Parent;
            }
            return null;
        }

        /// <summary>
        /// Depth-first search for the first DropDownLabel under the layout. Its position is built
        /// by adding the X, Y and padding thickness of each enclosing Layout, up to the topmost
        /// one.
        /// </summary>
        private (bool, Point) GetDDMPosInLayout(Layout layout)
        {
            if (layout == null)
            {
                return (false, Point.Zero);
            }
            (bool, Point) res = (false, Point.Zero);
            foreach (Element ch in layout.Children)
            {
                var w = (View)ch;
                if (w is DropDownLabel label)
                {
                    var par_l = label.Parent as Layout;
                    double x = label.X;
                    double y = label.Y;
                    while (par_l != null)
                    {
                        x += par_l.X + par_l.Padding.HorizontalThickness;
                        y += par_l.Y + par_l.Padding.VerticalThickness;
                        par_l = par_l.Parent as Layout;
                    }
                    res = (true, new Point(x, y));
                }
                else if (w is Layout l){
                    res = GetDDMPosInLayout(l);
                }        
                // The search stops at the first match, including one found in a nested layout.
                if (res.Item1)
                {
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Same search as the position lookup, but it returns the label's width and height.
        /// </summary>
        private (bool, Size) GetDDMSizeInLayout(Layout layout)
        {
            if (layout == null)
            {
                return (false, Size.Zero);
            }
            (bool, Size) res = (false, Size.Zero);
            foreach (Element ch in layout.Children)
            {
                var w = (View)ch;
                if (w is DropDownLabel label)
                {
                    res = (true,new Size(label.Width,label.Height));
                }
                else if (w is Layout l)
                {
                    res = GetDDMSizeInLayout(l);
                }
                if (res.Item1)
                {
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Measures each item's Name at 16 scaled by the larger device scale factor, or at the
        /// FontSize of a SettingsSelectorItem. Null items are skipped. The widest and tallest
        /// results are doubled, so 40x12 gives 80x24. An empty list gives 0x0, which stops the tap
        /// handler.
        /// </summary>
        private Size GetItemMaxSize(List<SelectorItem> items)
        {
            float max_w = 0;
            float max_h = 0;
            foreach(SelectorItem item in items)
            {
                if(item != null)
                {
                    float fontSize = 16 * Math.Max(DeviceSpecificDef.ScaleH, DeviceSpecificDef.ScaleW);
                    if (item is SettingsSelectorItem setItem)
                    {
                        fontSize = setItem.FontSize;
                    }
                    Rect t_size = TextSizeUtil.GetTextBounds(item.Name, fontSize);
                    if (t_size.Width > max_w)
                    {
                        max_w = (float)t_size.Width;
                    }
                    if (t_size.Height > max_h)
                    {
                        max_h = (float)t_size.Height;
                    }
                }
            }
            max_w *= 2;
            max_h *= 2;
            return new Size(max_w, max_h);
        }
    }
}
