/*
 * A plain data holder pairing an integer step value with the canvas fraction where it is drawn
 * (perc) and the fraction span (range) whose touches select it.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

using Xamarin.Forms.Shapes;

namespace LTest
{
    public class FBChartPoint
    {
        public float perc;//percentage
        public int val;//value
        /// <summary>
        /// FaderBalanceChart only uses range when it has exactly two entries, read as lower and
        /// upper fractions of the canvas size.
        /// </summary>
        public float[] range;

        public FBChartPoint(float perc, int val, float[] range)
        {
            this.perc = perc;
            this.val = val;
            this.range = range;
        }


    }
}
