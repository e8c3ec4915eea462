/*
 * Holds width and height scale factors, both starting at 1.0 and reassignable at runtime.
 */
using Xamarin.Forms;

namespace ralrovio
{
    public class DeviceSpecificDef
    {
        public static float ScaleW = 1.0f;
        public static float ScaleH = 1.0f;
    }
}
