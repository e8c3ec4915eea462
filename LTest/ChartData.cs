using Xamarin.Forms;

namespace LTest
{
    /// <summary>
    /// One series of a LineChart: its points in chart units and how its line is drawn.
    /// </summary>
    public class ChartData
    {
        public Color strokeColor = Color.Black;
        public float strokeWidth = 2;
        public Point[] points;
        public bool isVisible = true;
    }
}
