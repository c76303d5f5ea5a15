// Stand-in for Silverlight 5's System.Windows.Media: brushes, projections, transforms, the webcam
// and WriteableBitmap, with only the members the project uses.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using StbImageSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        internal int Premultiplied()
        {
            return A << 24 | R * A / 255 << 16 | G * A / 255 << 8 | B * A / 255;
        }
    }

    public static class Colors
    {
        public static Color Transparent
        {
            get { return Color.FromArgb(0, 255, 255, 255); }
        }

        public static Color White
        {
            get { return Color.FromArgb(255, 255, 255, 255); }
        }

        public static Color LightGray
        {
            get { return Color.FromArgb(255, 211, 211, 211); }
        }
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public class VideoBrush : Brush
    {
        private CaptureSource _source;

        public void SetSource(CaptureSource source)
        {
            _source = source;
        }

        internal WriteableBitmap NextFrame()
        {
            return _source != null && _source.State == CaptureState.Started ? _source.NextFrame() : null;
        }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class Projection : DependencyObject
    {
    }

    public class PlaneProjection : Projection
    {
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double CenterOfRotationZ { get; set; }
    }

    public class Transform : DependencyObject
    {
    }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public static class CompositionTarget
    {
        public static event EventHandler Rendering;

        internal static void RaiseRendering()
        {
            if (Rendering != null)
                Rendering(null, EventArgs.Empty);
        }

        internal static void Reset()
        {
            Rendering = null;
        }
    }

    public enum CaptureState
    {
        Stopped,
        Started,
        Failed
    }

    // The webcam stand-in: the pictures of the folder named by WEBCAM_FRAMES, in name order.
    public class VideoCaptureDevice
    {
        internal string[] Files;
    }

    public static class CaptureDeviceConfiguration
    {
        public static ReadOnlyCollection<VideoCaptureDevice> GetAvailableVideoCaptureDevices()
        {
            List<VideoCaptureDevice> devices = new List<VideoCaptureDevice>();
            string folder = Environment.GetEnvironmentVariable("WEBCAM_FRAMES");
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder)
                    .Where(f => new[] { ".jpg", ".jpeg", ".png" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f, StringComparer.Ordinal).ToArray();
                if (files.Length > 0)
                    devices.Add(new VideoCaptureDevice { Files = files });
            }
            return devices.AsReadOnly();
        }

        /// <summary>
        /// Grants access at once with no prompt, unlike Silverlight, which asks the user and
        /// returns false if the user refuses.
        /// </summary>
        public static bool RequestDeviceAccess()
        {
            return true;
        }
    }

    public class CaptureSource
    {
        private int _frame;

        public VideoCaptureDevice VideoCaptureDevice { get; set; }
        public CaptureState State { get; private set; }

        public void Start()
        {
            State = CaptureState.Started;
        }

        public void Stop()
        {
            State = CaptureState.Stopped;
        }

        // Each drawing of the camera's picture gives the next file, round.
        internal WriteableBitmap NextFrame()
        {
            string file = VideoCaptureDevice.Files[_frame++ % VideoCaptureDevice.Files.Length];
            WriteableBitmap picture = new WriteableBitmap(1, 1);
            using (Stream stream = File.OpenRead(file))
                picture.SetSource(stream);
            return picture;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    // Pixels are premultiplied ARGB ints, as in Silverlight.
    public class WriteableBitmap : ImageSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            Resize(pixelWidth, pixelHeight);
        }

        public WriteableBitmap(UIElement element, Transform transform)
        {
            Size size = element.DrawSize();
            Resize((int)size.Width, (int)size.Height);
            Render(element, transform);
        }

        public int[] Pixels { get; private set; }
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>
        /// Empty here, since drawing reads Pixels directly; in Silverlight, Invalidate is needed
        /// for pixel changes to appear on screen.
        /// </summary>
        public void Invalidate()
        {
        }

        public void Render(UIElement element, Transform transform)
        {
            // Only a TranslateTransform is applied, as an offset; any other transform is ignored,
            // unlike Silverlight, which renders through the whole transform.
            TranslateTransform move = transform as TranslateTransform;
            if (element.Visibility == Visibility.Visible)
                element.Draw(this, move == null ? 0 : move.X, move == null ? 0 : move.Y);
        }

        public void SetSource(Stream streamSource)
        {
            ImageResult image = ImageResult.FromStream(streamSource, ColorComponents.RedGreenBlueAlpha);
            Resize(image.Width, image.Height);
            for (int i = 0; i < Pixels.Length; i++)
            {
                byte[] d = image.Data;
                Pixels[i] = Color.FromArgb(d[i * 4 + 3], d[i * 4], d[i * 4 + 1], d[i * 4 + 2]).Premultiplied();
            }
        }

        private void Resize(int width, int height)
        {
            PixelWidth = Math.Max(width, 0);
            PixelHeight = Math.Max(height, 0);
            Pixels = new int[PixelWidth * PixelHeight];
        }

        internal void Fill(double x, double y, int width, int height, int color)
        {
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                    Blend((int)x + i, (int)y + j, color);
            }
        }

        // Nearest-pixel scaling of the source to width x height.
        internal void DrawBitmap(WriteableBitmap source, double x, double y, int width, int height)
        {
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                    Blend((int)x + i, (int)y + j, source.Pixels[j * source.PixelHeight / height * source.PixelWidth + i * source.PixelWidth / width]);
            }
        }

        private void Blend(int x, int y, int color)
        {
            if (x < 0 || y < 0 || x >= PixelWidth || y >= PixelHeight)
                return;
            uint source = (uint)color;
            uint under = (uint)Pixels[y * PixelWidth + x];
            uint keep = 255 - (source >> 24);
            uint result = 0;
            for (int shift = 0; shift < 32; shift += 8)
                result |= ((source >> shift & 255) + (under >> shift & 255) * keep / 255) << shift;
            Pixels[y * PixelWidth + x] = (int)result;
        }
    }
}
