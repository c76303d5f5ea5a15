// Stand-in for the Silverlight plug-in's runtime services: one UI thread's queue of callbacks,
// DispatcherTimers in real time, a Rendering event each frame, the start of an application, the open
// child windows, the console's lines, and the user's clicks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Silverlight
{
    public static class Plugin
    {
        // A new start drops the callbacks still owed to the application before it.
        internal static ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
        internal static List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        public static List<ChildWindow> Windows = new List<ChildWindow>();
        public static BlockingCollection<string> Input = new BlockingCollection<string>();

        // Raises Startup and shows the root visual, on a fresh loop.
        public static void Start(Application app)
        {
            Queue = new ConcurrentQueue<Action>();
            Timers.Clear();
            Windows.Clear();
            CompositionTarget.Reset();
            app.RaiseStartup();
            Show(app.RootVisual);
        }

        internal static void Post(Action callback)
        {
            Queue.Enqueue(callback);
        }

        // One turn of the UI loop: queued callbacks, due timers, then one frame.
        public static void RunOnce()
        {
            Action callback;
            for (int n = Queue.Count; n > 0 && Queue.TryDequeue(out callback); n--)
                callback();
            foreach (DispatcherTimer timer in Timers.ToArray())
            {
                if (Timers.Contains(timer) && DateTime.Now >= timer.Due)
                    timer.RaiseTick();
            }
            CompositionTarget.RaiseRendering();
        }

        // Shown roots raise Loaded and SizeChanged on their elements.
        internal static void Show(UIElement root)
        {
            Post(() => Load(root));
        }

        private static void Load(UIElement element)
        {
            if (element is FrameworkElement)
                ((FrameworkElement)element).RaiseLoaded();
            foreach (UIElement kid in element.Kids)
                Load(kid);
        }

        // An x:Name in the newest open child window, else in the page.
        public static object Find(string name)
        {
            object found = Windows.Count > 0 ? Windows[Windows.Count - 1].FindName(name) : null;
            FrameworkElement page = Application.Current.RootVisual as FrameworkElement;
            return found ?? (page != null ? page.FindName(name) : null);
        }

        // What a mouse click raises; false when the button is disabled.
        public static bool Click(object element)
        {
            ButtonBase button = element as ButtonBase;
            if (button != null)
            {
                if (!button.IsEnabled)
                    return false;
                button.PerformClick();
                return true;
            }
            ((UIElement)element).RaiseMouseClick();
            return true;
        }
    }
}
