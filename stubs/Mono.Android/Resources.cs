// Stand-in for Android resources and bitmaps: identifiers come from the app's Resource class that
// aapt's table generated, files from the Resources folder copied beside the program; a bitmap is a
// SkiaSharp bitmap decoded from the file.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SkiaSharp;

namespace Android.Content.Res
{
    public class Resources
    {
        static Type ResourceClass(string defType)
        {
            string nested = char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .Select(a => a.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType(nested) != null))
                .FirstOrDefault(t => t != null)?.GetNestedType(nested);
        }

        /// <summary>The id of a resource by name, or 0 when the app has none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var field = ResourceClass(defType)?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        public int GetDimensionPixelSize(int id)
        {
            throw new InvalidOperationException(string.Format("Resource ID #0x{0:x} not found", id));
        }

        internal string GetFilePath(int id, string defType)
        {
            var field = ResourceClass(defType)?.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => (int)f.GetValue(null) == id);
            if (field == null)
                return null;
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", defType);
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), field.Name, StringComparison.OrdinalIgnoreCase))
                : null;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static readonly Color Transparent = new Color(0);

        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static explicit operator int(Color color) => color.argb;
    }

    public class Bitmap
    {
        internal SKBitmap Image { get; set; }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InScaled { get; set; } = true;
        }

        /// <summary>Decodes the drawable file of the id, or gives null.</summary>
        public static Bitmap DecodeResource(Content.Res.Resources res, int id, Options opts)
        {
            var path = res.GetFilePath(id, "drawable");
            var image = path == null ? null : SKBitmap.Decode(path);
            return image == null ? null : new Bitmap { Image = image };
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        public void SetColor(int argb)
        {
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        TextFlagNoSuggestions = 0x80000,
    }
}

namespace SkiaSharp.Views.Android
{
    public static class AndroidExtensions
    {
        public static SKBitmap ToSKBitmap(this global::Android.Graphics.Bitmap bitmap) => bitmap.Image.Copy();
    }
}

namespace System.IO
{
    /// <summary>Xamarin.Android's stream extension.</summary>
    public static class AndroidExtensions
    {
        /// <summary>
        /// Whether a read would return data at once. The stand-in's Bluetooth streams wait a few
        /// milliseconds for it, so that a reader polling in a loop does not spin.
        /// </summary>
        public static bool IsDataAvailable(this Stream stream) =>
            stream is Android.Bluetooth.IDataAvailable available ? available.WaitForData(5) : stream.CanRead;
    }
}
