// Stand-in for the Silverlight 5 runtime's System.Windows core: only the members the project uses.
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Silverlight;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class DependencyProperty
    {
        internal object DefaultValue;

        internal DependencyProperty(object defaultValue)
        {
            DefaultValue = defaultValue;
        }
    }

    public class DependencyObject
    {
        private Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public void SetValue(DependencyProperty dp, object value)
        {
            _values[dp] = value;
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Projection Projection { get; set; }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;

        internal virtual IEnumerable<UIElement> Kids
        {
            get { yield break; }
        }

        internal virtual Size DrawSize()
        {
            return new Size();
        }

        // Plain 2-D drawing into a bitmap at (x, y); projections and rotations are not drawn.
        internal virtual void Draw(WriteableBitmap target, double x, double y)
        {
        }

        internal void RaiseMouseClick()
        {
            if (MouseLeftButtonDown != null)
                MouseLeftButtonDown(this, new MouseButtonEventArgs());
            if (MouseLeftButtonUp != null)
                MouseLeftButtonUp(this, new MouseButtonEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> Names;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        /// <summary>
        /// Only an element whose Names the loader filled finds anything, and the loader fills them
        /// only on a loaded root such as a page or child window. Any other element returns null
        /// here, where Silverlight searches the whole name scope the element belongs to.
        /// </summary>
        public object FindName(string name)
        {
            object found = null;
            if (Names != null)
                Names.TryGetValue(name, out found);
            return found;
        }

        internal override Size DrawSize()
        {
            return new Size(Width, Height);
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
            if (SizeChanged != null)
                SizeChanged(this, new SizeChangedEventArgs { NewSize = new Size(Width, Height) });
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }

        public bool IsRunningOutOfBrowser
        {
            // Fixed false, so the stub always acts as an in-browser app, where Silverlight reports
            // true for an installed out-of-browser one.
            get { return false; }
        }

        public event StartupEventHandler Startup;

        internal void RaiseStartup()
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs());
        }

        // Resources and .xaml files are copied beside the application's assembly.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // A missing file throws here, where Silverlight returns null for a resource it cannot
            // find.
            return new StreamResourceInfo(File.OpenRead(BesideAssembly(Current, uriResource)));
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, BesideAssembly(component, resourceLocator));
        }

        private static string BesideAssembly(object owner, Uri uri)
        {
            return Path.Combine(Path.GetDirectoryName(owner.GetType().Assembly.Location), uri.OriginalString);
        }
    }

    public static class MessageBox
    {
        public static void Show(string messageText)
        {
            // Prints a line and returns at once, where Silverlight shows a modal dialog and waits
            // for it to be closed.
            Console.WriteLine("MessageBox: " + messageText);
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        internal StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static HtmlWindow _window = new HtmlWindow();

        public static HtmlWindow Window
        {
            get { return _window; }
        }
    }

    public sealed class HtmlWindow
    {
        internal HtmlWindow()
        {
        }

        public void Navigate(Uri navigateToUri, string target)
        {
            Console.WriteLine("navigate: " + navigateToUri + " " + target);
        }
    }
}

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            // Due is checked only when Plugin.RunOnce runs, so the timer ticks only while a caller
            // turns the loop, with no dispatcher of its own.
            Due = DateTime.Now + Interval;
            if (!Plugin.Timers.Contains(this))
                Plugin.Timers.Add(this);
        }

        public void Stop()
        {
            Plugin.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            Due = DateTime.Now + Interval;
            if (Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }
}

// The project's files import these namespaces without using a type of theirs.
namespace System.Windows.Documents
{
    public class Run
    {
    }
}

namespace System.Windows.Ink
{
    public class StrokeCollection
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}
