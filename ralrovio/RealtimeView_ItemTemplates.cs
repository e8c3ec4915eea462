/*
 * Holds the two reusable DataTemplates for RealtimeView's list: one builds value row cells, the
 * other builds emoticon and warning row cells.
 */
using System.Timers;
using LTest;
using ralrovio.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralrovio
{
    public partial class RealtimeView : ContentView
    {
        // list item templates: value rows and emoticon/warning rows
        private readonly DataTemplate ValueItemTemplate = new DataTemplate(typeof(ImageTitleValueUnitViewCell));
        private readonly DataTemplate MultistatesItemTemplate = new DataTemplate(typeof(MultistatesViewCell));
    }

}
