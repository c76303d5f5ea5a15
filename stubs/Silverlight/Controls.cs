// Stand-in for the Silverlight 5 controls (runtime and SDK): only the members the project uses.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Silverlight;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }

        internal override IEnumerable<UIElement> Kids
        {
            get { return Content is UIElement ? new[] { (UIElement)Content } : new UIElement[0]; }
        }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }

        internal override IEnumerable<UIElement> Kids
        {
            get { return Content != null ? new[] { Content } : new UIElement[0]; }
        }
    }

    public class Panel : FrameworkElement
    {
        private List<UIElement> _children = new List<UIElement>();

        public List<UIElement> Children
        {
            get { return _children; }
        }

        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> Kids
        {
            get { return _children; }
        }

        internal override void Draw(WriteableBitmap target, double x, double y)
        {
            int width = (int)Width;
            int height = (int)Height;
            if (Background is SolidColorBrush)
                target.Fill(x, y, width, height, ((SolidColorBrush)Background).Color.Premultiplied());
            else if (Background is ImageBrush && ((ImageBrush)Background).ImageSource is WriteableBitmap)
                target.DrawBitmap((WriteableBitmap)((ImageBrush)Background).ImageSource, x, y, width, height);
            // Every panel, Grid and StackPanel included, places each visible child at its
            // Canvas.Left and Canvas.Top offsets in ZIndex order, unlike Silverlight, where only a
            // Canvas uses those offsets, a Grid arranges children by rows and columns, and a
            // StackPanel stacks them.
            foreach (UIElement child in _children.OrderBy(Canvas.GetZIndex))
            {
                if (child.Visibility == Visibility.Visible)
                    child.Draw(target, x + Canvas.GetLeft(child), y + Canvas.GetTop(child));
            }
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(0.0);
        private static readonly DependencyProperty ZIndexProperty = new DependencyProperty(0);

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static int GetZIndex(UIElement element)
        {
            return (int)element.GetValue(ZIndexProperty);
        }

        public static void SetZIndex(UIElement element, int value)
        {
            element.SetValue(ZIndexProperty, value);
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> Kids
        {
            get { return Child != null ? new[] { Child } : new UIElement[0]; }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }

        // Without a set size, an image takes its picture's size.
        internal override Size DrawSize()
        {
            WriteableBitmap picture = Source as WriteableBitmap;
            if (picture == null)
                return base.DrawSize();
            return new Size(double.IsNaN(Width) ? picture.PixelWidth : Width, double.IsNaN(Height) ? picture.PixelHeight : Height);
        }

        /// <summary>
        /// The picture is always scaled to fill the drawn size and Stretch is ignored, unlike
        /// Silverlight, which scales by the Stretch mode, Uniform by default, keeping the aspect
        /// ratio.
        /// </summary>
        internal override void Draw(WriteableBitmap target, double x, double y)
        {
            Size size = DrawSize();
            if (Source is WriteableBitmap)
                target.DrawBitmap((WriteableBitmap)Source, x, y, (int)size.Width, (int)size.Height);
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public TextBox()
        {
            Text = "";
        }

        public string Text { get; set; }
    }

    public class PasswordBox : Control
    {
        public PasswordBox()
        {
            Password = "";
        }

        public string Password { get; set; }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ButtonBase
    {
        public CheckBox()
        {
            IsChecked = false;
        }

        public bool? IsChecked { get; set; }

        protected override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        /// <summary>
        /// Only prints the target instead of navigating, unlike Silverlight, where a set
        /// NavigateUri opens that page in the frame named by TargetName.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
                Console.WriteLine("navigate: " + NavigateUri + " " + TargetName);
        }
    }

    public class ComboBox : Selector
    {
    }

    public class ListBox : Selector
    {
    }

    public class ProgressBar : RangeBase
    {
    }

    public class WebBrowser : FrameworkElement
    {
        /// <summary>
        /// Prints the address instead of loading and showing the page as Silverlight's WebBrowser
        /// does.
        /// </summary>
        public void Navigate(Uri uri)
        {
            Console.WriteLine("navigate: " + uri);
        }
    }

    public class ChildWindow : ContentControl
    {
        private bool? _dialogResult;

        public object Title { get; set; }

        public event EventHandler Closed;

        // Setting the result closes the window.
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                if (Plugin.Windows.Remove(this))
                {
                    Console.WriteLine("window closed: " + (Title ?? GetType().Name));
                    if (Closed != null)
                        Closed(this, EventArgs.Empty);
                }
            }
        }

        public void Show()
        {
            Plugin.Windows.Add(this);
            Console.WriteLine("window opened: " + (Title ?? GetType().Name));
            Plugin.Show(this);
        }
    }

    // The dialog reads the file's path from the console; an empty line cancels it.
    public class SaveFileDialog
    {
        private string _path;

        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }

        public bool? ShowDialog()
        {
            Console.WriteLine("save dialog: type the file's path (an empty line cancels)");
            string line;
            if (!Plugin.Input.TryTake(out line, Timeout.Infinite) || line.Trim() == "")
                return false;
            _path = line.Trim();
            if (Path.GetExtension(_path) == "")
                _path += DefaultExt;
            return true;
        }

        public Stream OpenFile()
        {
            return new FileStream(_path, FileMode.Create, FileAccess.ReadWrite);
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    // Removing items keeps the selection on a valid item, or on none.
    public class ItemCollection : Collection<object>
    {
        private Selector _owner;

        internal ItemCollection(Selector owner)
        {
            _owner = owner;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            if (index == _owner.SelectedIndex)
                _owner.SelectedIndex = -1;
            else if (index < _owner.SelectedIndex)
                _owner.SelectedIndex--;
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.SelectedIndex = -1;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }

        internal void PerformClick()
        {
            OnClick();
        }
    }

    public class Selector : Control
    {
        private int _selectedIndex = -1;

        public Selector()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value == _selectedIndex)
                    return;
                _selectedIndex = value;
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex] : null; }
        }
    }

    public class RangeBase : Control
    {
        public RangeBase()
        {
            Maximum = 100;
        }

        public double Maximum { get; set; }
        public double Value { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }

        internal override void Draw(WriteableBitmap target, double x, double y)
        {
            if (Fill is SolidColorBrush)
                target.Fill(x, y, (int)Width, (int)Height, ((SolidColorBrush)Fill).Color.Premultiplied());
            else if (Fill is VideoBrush)
            {
                WriteableBitmap picture = ((VideoBrush)Fill).NextFrame();
                if (picture != null)
                    target.DrawBitmap(picture, x, y, (int)Width, (int)Height);
            }
        }
    }
}
