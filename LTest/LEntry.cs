/*
 * An Entry subclass that adds nothing beyond being a distinct type.
 */
using Xamarin.Forms;

namespace LTest
{
    public class LEntry : Entry
    {
        public LEntry() { }


    }
}
