// Stand-in for the Silverlight plug-in: creates the App, raises Startup, shows its page, runs the UI
// loop and passes on the typed commands: click NAME, type NAME TEXT, select NAME INDEX,
// wait SECONDS, show NAME, quit.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GifWebcamEffect;
using Silverlight;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            new Thread(ReadConsole) { IsBackground = true }.Start();
            Plugin.Start(new App());
            string line;
            while (!Plugin.Input.IsCompleted)
            {
                Plugin.RunOnce();
                if (Plugin.Input.TryTake(out line, 15) && !Run(line.Trim().Split(' ', 3)))
                    break;
            }
        }

        private static void ReadConsole()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                Plugin.Input.Add(line);
            Plugin.Input.CompleteAdding();
        }

        private static bool Run(string[] words)
        {
            if (words[0] == "quit")
                return false;
            if (words[0] == "wait")
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (watch.Elapsed.TotalSeconds < double.Parse(words[1]))
                {
                    Plugin.RunOnce();
                    Thread.Sleep(15);
                }
                return true;
            }
            if (words[0] == "")
                return true;
            object element = words.Length > 1 ? Plugin.Find(words[1]) : null;
            if (element == null)
            {
                Console.WriteLine("unknown name: " + string.Join(" ", words));
                return true;
            }
            string text = words.Length > 2 ? words[2] : "";
            switch (words[0])
            {
                case "click":
                    if (!Plugin.Click(element))
                        Console.WriteLine(words[1] + " is disabled");
                    break;
                case "type":
                    if (element is PasswordBox)
                        ((PasswordBox)element).Password = text;
                    else
                        ((TextBox)element).Text = text;
                    break;
                case "select":
                    ((Selector)element).SelectedIndex = int.Parse(text);
                    break;
                case "show":
                    Console.WriteLine(words[1] + ": " + Describe(element));
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return true;
        }

        private static string Describe(object element)
        {
            string state = element.GetType().Name;
            if (element is UIElement)
                state += ", " + ((UIElement)element).Visibility + " at " + Canvas.GetLeft((UIElement)element) + "," + Canvas.GetTop((UIElement)element);
            if (element is Control)
                state += ((Control)element).IsEnabled ? ", enabled" : ", disabled";
            if (element is TextBox)
                state += ", text \"" + ((TextBox)element).Text + "\"";
            if (element is TextBlock)
                state += ", text \"" + ((TextBlock)element).Text + "\"";
            if (element is PasswordBox)
                state += ", " + ((PasswordBox)element).Password.Length + " characters";
            if (element is CheckBox)
                state += ((CheckBox)element).IsChecked == true ? ", checked" : ", not checked";
            if (element is Selector)
            {
                Selector selector = (Selector)element;
                state += ", items [";
                foreach (object item in selector.Items)
                    state += (item is Image ? Picture(((Image)item).Source) : item) + "; ";
                state += "], selected " + selector.SelectedIndex;
            }
            if (element is RangeBase)
                state += ", value " + ((RangeBase)element).Value + " of " + ((RangeBase)element).Maximum;
            if (element is PlaneProjection)
                state += ", rotation x " + ((PlaneProjection)element).RotationX + ", y " + ((PlaneProjection)element).RotationY;
            if (element is Image)
                state += ", picture " + Picture(((Image)element).Source);
            return state;
        }

        private static string Picture(object source)
        {
            WriteableBitmap bitmap = source as WriteableBitmap;
            return bitmap == null ? "none" : bitmap.PixelWidth + "x" + bitmap.PixelHeight;
        }
    }
}
