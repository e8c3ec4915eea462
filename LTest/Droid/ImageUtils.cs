/*
 * Serves IImageUtils through the Xamarin.Forms dependency service by finding a drawable in the app
 * package by name and decoding it at its original size into an SKBitmap, returning null if lookup
 * or decoding fails.
 */
using System;

using Xamarin.Forms;

using LTest.Droid;
using SkiaSharp;
using SkiaSharp.Views.Android;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.Graphics;

[assembly: Dependency(typeof(ImageUtils))]
namespace LTest.Droid
{
  public class ImageUtils : IImageUtils
  {
    public SKBitmap GetSKBitmapFromResources(string imgkey)
    {
      Console.WriteLine(imgkey) ; 
      int resID = Android.App.Application.Context.Resources.GetIdentifier(imgkey, "drawable", Android.App.Application.Context.PackageName);
      if (resID <= 0)
      {
        // imageKey에 확장자가 붙어있는 경우 제거 후 다시 체크
        int idx = imgkey.IndexOf(".") ;
        // Example: "logo.png" gives idx 4, so Remove(4) leaves "logo"; a key with no dot (-1) or a
        // leading dot (0) is not retried.
        if (idx > 0 && idx < imgkey.Length)
        {
          string removeExt = imgkey.Remove(idx) ;
          resID = Android.App.Application.Context.Resources.GetIdentifier(removeExt, "drawable", Android.App.Application.Context.PackageName);
        }
      }

      if (resID <= 0)
        return null ;

      var options = new BitmapFactory.Options();
      // InScaled false stops density scaling, so the bitmap keeps the file's pixel size.
      options.InScaled = false;

      var androidBitmap = BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, resID, options);
      if (androidBitmap != null)        
        return androidBitmap.ToSKBitmap();
      else
      {
        Console.WriteLine("bitmap is null") ;
        return null ;
      }
    }
  }
}
