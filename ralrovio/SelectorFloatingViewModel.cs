/*
 * Backs a floating pick-list popup. SelectorItem holds one choice's id, name, selected and enabled
 * flags. SelectorFloatingViewModel shows a collection of these items, marks which one is chosen
 * and reports the outcome. A caller passes ShowContent the items, a preselected item, two
 * callbacks and the row geometry, and the view receives the popup rectangle through OnShowContent.
 * A tap on an enabled item goes through OnSelected and a cancel goes through OnCancelClicked, and
 * both close the popup through HideContent, which clears ItemList and raises OnHideContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ralrovio
{
    public class SelectorItem : BaseViewModel
    {
        public int Id { get; set; }
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }

            set 
            {
                SetValue(ref _name, value);
            }
        }

        private bool _selected;
        public bool Selected
        {
            get
            {
                return _selected;
            }

            set
             {
                // An unchanged value returns before SetValue is reached.
                if (value != _selected)
                {
                    SetValue(ref _selected, value);
                }
            } 
        }

        private bool _enabled;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                if (value != _enabled)
                {
                    SetValue(ref _enabled, value);
                }
            }
        }


        /// <summary>
        /// New items start unselected and enabled. Id is a plain auto-property, so only Name,
        /// Selected and Enabled go through SetValue.
        /// </summary>
        public SelectorItem(Int32 _id, string _name)
        {
            Id = _id;
            Name = _name;
            Selected = false;
            Enabled = true;
        }

        /// <summary>
        /// Copies every value field by field, so the copy keeps the source's selection and enabled
        /// state.
        /// </summary>
        public SelectorItem(SelectorItem src)
        {
            Id = src.Id;
            Name = src.Name;           
            Selected = src.Selected;
            Enabled = src.Enabled;
        }
    }

    public class SelectorFloatingViewModel : BaseViewModel
    {
        public event EventHandler<Rectangle> OnShowContent;
        public event EventHandler OnHideContent;

        System.Collections.Generic.ICollection<SelectorItem> _items;
        public System.Collections.Generic.ICollection<SelectorItem> ItemList
        {
            get { return _items; }
            set
            {
                SetValue(ref _items, value);
            }
        }

        double _rowHeight;
        private DataTemplate _viewCellTemplate;
        private string _title;
        private Color _outBackCol;
        private Color _floatingBackCol;

        /// <summary>
        /// Runs only HideContent, so using it closes the popup without calling either stored
        /// callback.
        /// </summary>
        public Command TapCommand;

        private Action<SelectorItem> OnSelected_Action = null;
        private Action OnSelectionCancelled_Action = null;
        
        public DataTemplate ItemTemplate
        {
            get { return _viewCellTemplate; }
            set
            {
                SetValue(ref _viewCellTemplate, value);
            }
        }

        public double RowHeight
        {
            get { return _rowHeight; }
            set
            {
                SetValue(ref _rowHeight, value);
            } 
        }

        public Color OutBackgroundColor
        {
            get { return _outBackCol; }
            set
            {
                SetValue(ref _outBackCol, value);
            }
        }

        public Color FloatingBackgroundColor
        {
            get { return _floatingBackCol; }
            set
            {
                SetValue(ref _floatingBackCol, value);
            }
        }

        public String Title
        {
            get { return _title; }
            set
            {
                SetValue(ref _title, value);
                // IsTitleVisible and LBL_title_height are computed from Title, so their change
                // notices are raised by hand here.
                OnPropertyChanged("IsTitleVisible");
                OnPropertyChanged("LBL_title_height");
            }
        }

        public Boolean IsTitleVisible
        {
            get { return Title != null; }

        }

        public float LBL_title_height
        {
            // A null title gives a height of 0, and any non-null title gives 30.
            get { return Title == null ? 0 : 30; }

        }
        /// <summary>
        /// When true, the selection callback also fires if the tapped item was already the selected
        /// one.
        /// </summary>
        public Boolean NotifyAlways { get; set; }

        public SelectorFloatingViewModel()
        {
            ItemList = null;
            RowHeight = 30;
            ItemTemplate = null;
            OnSelected_Action = null;
            NotifyAlways = false;
            TapCommand = new Command(HideContent);
        }

        public void ShowContent(String title, ICollection<SelectorItem> to_show, SelectorItem selected, Action<SelectorItem> onSelected_Action, Action onSelectionCancelled_Action, double x, double y, double w, double h)
        {
            // A null collection shows nothing, and the callbacks from the previous call stay in
            // place.
            if (to_show == null) return;
            // The rectangle is one row per item. For example, h = 30 with 5 items gives a height
            // of 150 at (x, y) with width w.
            Rectangle rect = new Rectangle(x,y,w, h * to_show.Count);

            OnSelected_Action = onSelected_Action;
            OnSelectionCancelled_Action = onSelectionCancelled_Action;
            Title = title;
            RowHeight = h;
            ItemList = to_show;

            // Items are matched to selected by Id rather than by reference, so a copied item
            // works. When selected is null, every item ends up unselected.
            foreach (var item in ItemList)
            {
                if (selected != null && item.Id == selected.Id)
                {
                    item.Selected = true;
                }
                else
                {
                    item.Selected = false;
                }
            }
            OnShowContent?.Invoke(this, rect);
        }

        public void OnSelected(ItemTappedEventArgs e)
        {
            // Stays -1 when no item in the list is currently selected.
            int prev_id = -1;
            SelectorItem selected = null;

            // If the tapped object is not a SelectorItem, or the item is disabled, the method
            // returns: the popup stays open and no callback runs.
            if (e.Item is SelectorItem) {
                selected = (SelectorItem)e.Item;
            }
           
            if (selected == null || !selected.Enabled) return;

            // Uses the list set by ShowContent. Every selected flag is cleared, and the Id of the
            // last selected item is kept.
            foreach (var item in ItemList)
            {
                if (item.Selected == true)
                {
                    prev_id = item.Id;
                    item.Selected = false;
                }
            }
            selected.Selected = true;

            if (NotifyAlways)
            {
                OnSelected_Action?.Invoke(selected);
            }
            else 
            {
                // Example: item 3 is selected and item 3 is tapped again. prev_id is then 3, so no
                // callback runs, but the popup still hides.
                if (selected.Id != prev_id)
                {
                    OnSelected_Action?.Invoke(selected);
                }
            }

            HideContent();
        }

        public void OnCancelClicked()
        {
            // The popup is hidden first, so the cancel callback runs after ItemList is already
            // null.
            HideContent();
            OnSelectionCancelled_Action?.Invoke();
        }

        public void HideContent()
        {
            // Clears only the list. The stored callbacks stay until the next ShowContent call
            // replaces them.
            ItemList = null;
            OnHideContent?.Invoke(this, EventArgs.Empty);
        }
        
    }
}
