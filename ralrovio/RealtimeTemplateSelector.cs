/*
 * Picks a list cell's template from the item's runtime type: ImgLblValUMVM gets ImgLblValTemplate,
 * MultistatesVM gets MultistatesTemplate, and any other item gets null.
 */
using Xamarin.Forms;

namespace ralrovio
{
    public class RealtimeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImgLblValTemplate { get; set; }
        public DataTemplate MultistatesTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ImgLblValUMVM)
                return ImgLblValTemplate;
            else if (item is MultistatesVM)
                return MultistatesTemplate;
            else
                return null;
        }
    }
}
