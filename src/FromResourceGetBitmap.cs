/*
 * Decodes an application resource, named by a relative or absolute URI, into a WriteableBitmap
 * whose 1 by 1 starting size SetSource replaces, then disposes the resource stream.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace GifWebcamEffect
{
    public class FromResourceGetBitmap
    {
        public WriteableBitmap getResourceBitmap(string url)
        {
            StreamResourceInfo sri = Application.GetResourceStream(new Uri(url, UriKind.RelativeOrAbsolute));
            WriteableBitmap bitmap = new WriteableBitmap(1, 1);
            bitmap.SetSource(sri.Stream);
            bitmap.Invalidate();
            sri.Stream.Dispose();
            return bitmap;
        }
    }
}
