/*
 * One entry of the selector list: an Id, a display Name and Selected and Enabled flags, each
 * raising change notification through the base view model.
 */
namespace LTest
{
    public class SelectorItem : BaseViewModel
    {
        string _name;
        bool _selected;
        bool _enabled;
        public int Id { set; get; }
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

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // SetValue is called only on a real change, so setting the same flag again does
                // not notify.
                if (value != _selected)
                {
                    SetValue(ref _selected, value);
                }
            }
        }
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
        /// New items start unselected and enabled.
        /// </summary>
        public SelectorItem(int _id, string _name)
        {
            this.Id = _id;
            this.Name = _name;
            this.Selected = false;
            this.Enabled = true;
        }

        /// <summary>
        /// Copies all four values from another item into a new one.
        /// </summary>
        public SelectorItem(SelectorItem src)
        {
            this.Id = src.Id;
            this.Name = src.Name;
            this.Selected = src.Selected;
            this.Enabled = src.Enabled;
        }
    }
}
