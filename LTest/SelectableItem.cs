using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// The look of selectable list items, set once by the app for all of them.
    /// </summary>
    public static class SelectableItem
    {
        public static Color DefaultBackgroundColor { get; set; } = Color.Transparent;
        public static Color DisabledBackgroundColor { get; set; } = Color.LightGray;
        public static Color SelectedBackgroundColor { get; set; } = Color.LightGray;
        public static Color DefaultTextColor { get; set; } = Color.Black;
        public static Color DisabledTextColor { get; set; } = Color.Gray;
        public static Color SelectedTextColor { get; set; } = Color.Black;
        public static float DefaultFontSize { get; set; } = 16;
        public static float SelectedFontSize { get; set; } = 18;
    }
}
