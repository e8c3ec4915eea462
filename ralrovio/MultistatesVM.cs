/*
 * List-item view model exposing MultistateVM entries as a bindable ItemsSource. It is set from the
 * constructor and can be replaced later with change notification.
 */
using System.Collections.Generic;

namespace ralrovio
{
    public class MultistatesVM : ItemVM
    {
        private List<MultistateVM> itemsSource;
        public List<MultistateVM> ItemsSource
        {
            get
            {
                return itemsSource;
            }
            set
            {
                SetValue(ref itemsSource, value);
            }
        }

        public MultistatesVM(List<MultistateVM> items)
        {
            ItemsSource = items;
        }

    }
}
