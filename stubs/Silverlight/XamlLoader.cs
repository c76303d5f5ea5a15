// Stand-in for Silverlight's XAML parser: builds a page's element tree from its .xaml at run time.
// Attributes and property elements the stand-in has no member for (grid rows, margins, alignment,
// items panels) are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;

namespace Silverlight
{
    internal static class XamlLoader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static Dictionary<string, Type> _types = typeof(XamlLoader).Assembly.GetExportedTypes()
            .Where(t => t.Namespace.StartsWith("System.Windows")).ToDictionary(t => t.Name);

        public static void Load(object root, string path)
        {
            Dictionary<string, object> names = new Dictionary<string, object>();
            Fill(root, XElement.Load(path), root, names);
            if (root is FrameworkElement)
                ((FrameworkElement)root).Names = names;
        }

        private static object Create(XElement xml, object root, Dictionary<string, object> names)
        {
            Type type;
            // An element whose name matches none of this assembly's exported System.Windows types,
            // or whose type is abstract or has no public parameterless constructor, gives null. It
            // is dropped together with everything inside it, where Silverlight's parser throws a
            // XamlParseException.
            if (!_types.TryGetValue(xml.Name.LocalName, out type) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                return null;
            object created = Activator.CreateInstance(type);
            Fill(created, xml, root, names);
            return created;
        }

        private static void Fill(object target, XElement xml, object root, Dictionary<string, object> names)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in xml.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlNamespace && name == "Name")
                    names[attribute.Value] = target;
                if (attribute.Name.NamespaceName != "")
                    continue;
                int dot = name.IndexOf('.');
                Type owner;
                if (dot > 0)
                {
                    MethodInfo setter = _types.TryGetValue(name.Substring(0, dot), out owner) ? owner.GetMethod("Set" + name.Substring(dot + 1)) : null;
                    if (setter != null)
                        setter.Invoke(null, new[] { target, Convert(attribute.Value, setter.GetParameters()[1].ParameterType) });
                    continue;
                }
                EventInfo ev = type.GetEvent(name);
                PropertyInfo property = type.GetProperty(name);
                if (ev != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
                }
                else if (property != null && property.CanWrite)
                {
                    object value = Convert(attribute.Value, property.PropertyType);
                    // A value that Convert cannot produce leaves the property unset without any
                    // error.
                    if (value != null)
                        property.SetValue(target, value);
                }
            }
            foreach (XElement child in xml.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    PropertyInfo property = type.GetProperty(child.Name.LocalName.Substring(dot + 1));
                    object value = property != null && child.HasElements ? Create(child.Elements().First(), root, names) : null;
                    if (value != null)
                        property.SetValue(target, value);
                    continue;
                }
                object element = Create(child, root, names);
                if (element == null)
                    continue;
                // Content goes to a panel's Children, a selector's Items, or a Child or Content
                // property. In any other target it is dropped silently, with no parse error.
                if (target is Panel)
                    ((Panel)target).Children.Add((UIElement)element);
                else if (target is Selector)
                    ((Selector)target).Items.Add(element);
                else if (type.GetProperty("Child") != null)
                    type.GetProperty("Child").SetValue(target, element);
                else if (type.GetProperty("Content") != null)
                    type.GetProperty("Content").SetValue(target, element);
            }
        }

        private static object Convert(string text, Type type)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type == typeof(double))
                return text == "Auto" ? double.NaN : double.Parse(text, invariant);
            if (type == typeof(int))
                return int.Parse(text, invariant);
            if (type == typeof(bool) || type == typeof(bool?))
                return bool.Parse(text);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Point))
                return new Point(double.Parse(text.Split(',')[0], invariant), double.Parse(text.Split(',')[1], invariant));
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Brush))
                return new SolidColorBrush(ParseColor(text));
            return null;
        }

        private static Color ParseColor(string text)
        {
            if (!text.StartsWith("#"))
                return (Color)typeof(Colors).GetProperty(text).GetValue(null);
            uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
            if (text.Length == 7)
                argb |= 0xFF000000;
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
