/*
 * Stand-in for the phone runtime: System.Windows, the element tree and the application. Nothing is
 * drawn; the members are those that the project's code and views use. Emulator is the stand-in's
 * own part: the device's proxy setting and the list of what dialogs and tasks were given.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: InternalsVisibleTo("Phone")]
[assembly: InternalsVisibleTo("Tests")]

namespace System.Windows
{
    internal static class Emulator
    {
        public static readonly List<string> Records = new List<string>();

        public static void Record(string what, string text) => Records.Add(what + ": " + text);

        /// <summary>
        /// The device's HTTP goes through the proxy that PHONE_SERVER names, never to the hosts in the code.
        /// </summary>
        public static void Proxy() => WebRequest.DefaultWebProxy = new WebProxy(Environment.GetEnvironmentVariable("PHONE_SERVER") ?? "http://127.0.0.1:8087");
    }

    public class DependencyProperty
    {
        internal DependencyProperty() { }
    }

    public class DependencyObject
    {
        internal readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public void SetValue(DependencyProperty dp, object value) => values[dp] = value;
        public object GetValue(DependencyProperty dp) => values.TryGetValue(dp, out object value) ? value : null;
    }

    public enum Visibility { Visible, Collapsed }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs { }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        public Projection Projection { get; set; }
        public event EventHandler<GestureEventArgs> Tap;

        public void UpdateLayout() { }
        internal void RaiseTap() => Tap?.Invoke(this, new GestureEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        readonly List<(PropertyInfo Property, string Path)> bindings = new List<(PropertyInfo, string)>();
        internal Dictionary<string, object> names;

        public string Name { get; set; }
        public object Tag { get; set; }
        public Style Style { get; set; }
        public double Height { get; set; } = double.NaN;
        public double ActualHeight => double.IsNaN(Height) ? 0 : Height;
        public FrameworkElement Parent { get; internal set; }
        public event RoutedEventHandler Loaded;
        public event EventHandler LayoutUpdated;

        /// <summary>
        /// Inherited from the ancestors; setting it evaluates the bindings of this element and below again.
        /// </summary>
        public object DataContext
        {
            get => dataContext ?? Parent?.DataContext;
            set { dataContext = value; Refresh(this); }
        }

        public object FindName(string name) => names != null && names.TryGetValue(name, out object found) ? found : null;

        internal virtual IEnumerable<FrameworkElement> Kids() => Enumerable.Empty<FrameworkElement>();
        internal IEnumerable<FrameworkElement> KidsAndAttached() => Kids().Concat(values.Values.OfType<FrameworkElement>()).ToList();
        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());

        internal void Bind(PropertyInfo property, string path)
        {
            bindings.Add((property, path));
            Apply(property, path);
        }

        void Apply(PropertyInfo property, string path)
        {
            object source = DataContext;
            if (source != null) property.SetValue(this, XamlLoader.Convert(path == null ? source : source.GetType().GetProperty(path).GetValue(source), property.PropertyType, null));
        }

        static void Refresh(FrameworkElement element)
        {
            foreach (var b in element.bindings) element.Apply(b.Property, b.Path);
            foreach (FrameworkElement kid in element.KidsAndAttached()) Refresh(kid);
        }

        /// <summary>
        /// The layout stand-in: after each UI operation every listening element raises LayoutUpdated.
        /// </summary>
        internal static void LayoutPass(FrameworkElement element)
        {
            if (element == null) return;
            element.LayoutUpdated?.Invoke(element, EventArgs.Empty);
            foreach (FrameworkElement kid in element.KidsAndAttached()) LayoutPass(kid);
        }
    }

    public class Style
    {
        public Type TargetType { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// A new application gets a new UI thread, the proxy setting and an empty record.
        /// </summary>
        public Application()
        {
            Emulator.Proxy();
            Emulator.Records.Clear();
            Dispatcher.UI = new Dispatcher();
            Current = this;
        }

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);

        /// <summary>
        /// What a UI callback throws goes to UnhandledException; true when a handler handled it.
        /// </summary>
        internal static bool Handle()
        {
            var e = new ApplicationUnhandledExceptionEventArgs();
            Current?.UnhandledException?.Invoke(Current, e);
            return e.Handled;
        }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public static class MessageBox
    {
        public static void Show(string messageBoxText) => Emulator.Record("MessageBox", messageBoxText);
    }

    public static class Clipboard
    {
        public static void SetText(string text) => Emulator.Record("Clipboard", text);
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
}

// Namespaces that the project's files name in a using and never use.
namespace System.Windows.Documents { public sealed class Run { } }
namespace System.Windows.Ink { public sealed class Stroke { } }
namespace System.Windows.Resources { public sealed class StreamResourceInfo { } }

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string str) => System.Web.HttpUtility.UrlEncode(str);
    }
}
