// Stand-in for Sharpnado.Shadows (not served for net10.0): a content container that holds its
// shades; with no renderer here, the shadows themselves are not drawn.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Sharpnado.Shades
{
    public class Shade : BindableObject
    {
        public double BlurRadius { get; set; }
        public double Opacity { get; set; }
        public Point Offset { get; set; }
        public Color Color { get; set; }
    }

    public class ImmutableShades : List<Shade>
    {
    }

    public class Shadows : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Shadows), 0);
        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public IEnumerable<Shade> Shades { get; set; } = new ImmutableShades();
    }

    public static class Initializer
    {
        public static void Initialize()
        {
        }
    }
}
