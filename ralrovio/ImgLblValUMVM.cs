/*
 * View model for a list row with an image key, a name looked up from its ListItemId, a value and a
 * unit string. Setting Value or ValueUM re-raises all three value-related properties. That keeps
 * IsUMPresent, which is true when the unit is non-empty, in step with the unit.
 */
using System;
using Xamarin.Forms;

namespace ralrovio
{
    public class ImgLblValUMVM : ItemVM
    {
        public ListItemId Id { get; private set; }

        private String imageKey;
        public String ImageKey { get => imageKey;
            set
            {
                SetValue(ref imageKey, value);
            }
        }

        private String name;
        public String Name
        {
            get => name;
            set
            {
                SetValue(ref name, value);
            }
        }

        private String value;
        public String Value
        {
            get => value;
            set
            {
                SetValue(ref this.value, value);
                // The notifications run even when SetValue skipped an equal value.
                UpdateGUI_Value();
            }
        }

        private String valueUM;
        public String ValueUM
        {
            get => valueUM;
            set
            {
                SetValue(ref valueUM, value);
                UpdateGUI_Value();
            }
        }

        public bool IsUMPresent { get => !String.IsNullOrEmpty(valueUM); }

        // Public Consructors
        public ImgLblValUMVM(ListItemId id, String imagekey)
        {
            Id = id;
            Name = ListItem.GetItemName(Id);
            ImageKey = imagekey;
        }

        // Private Methods
        private void UpdateGUI_Value()
        {
            OnPropertyChanged("Value");
            OnPropertyChanged("ValueUM");
            OnPropertyChanged("IsUMPresent");
        }
    }
}
