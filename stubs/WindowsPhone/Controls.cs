/*
 * Stand-in for the phone runtime: the controls, templates and media types that the views and the
 * code use. An items control shows its items in a ScrollViewer whose viewport is 800 high and each
 * item 100; a template is kept as XAML and copied for each item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public ControlTemplate Template { get; set; }

        /// <summary>
        /// Always returns true and moves no focus, unlike Silverlight, whose Focus sets focus and
        /// returns false when the control cannot take it.
        /// </summary>
        public bool Focus() => true;
    }

    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get => content;
            set
            {
                content = value;
                if (value is FrameworkElement child) child.Parent = this;
            }
        }

        internal override IEnumerable<FrameworkElement> Kids() => new[] { content }.OfType<FrameworkElement>();
    }

    public class UserControl : ContentControl { }

    public class ListBoxItem : ContentControl { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Panel : FrameworkElement
    {
        readonly ObservableCollection<FrameworkElement> children = new ObservableCollection<FrameworkElement>();

        public Panel() => children.CollectionChanged += (s, e) => e.NewItems?.OfType<FrameworkElement>().ToList().ForEach(c => c.Parent = this);
        public IList Children => children;
        internal override IEnumerable<FrameworkElement> Kids() => children;
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class ScrollViewer : FrameworkElement
    {
        internal readonly List<FrameworkElement> items = new List<FrameworkElement>();

        public double VerticalOffset { get; private set; }
        /// <summary>
        /// In this stub, the height is fixed at 100 per item against an 800 viewport, so 10 items
        /// give 200 and 8 or fewer give 0; Silverlight measures the real content.
        /// </summary>
        public double ScrollableHeight => Math.Max(0, 100 * items.Count - 800);

        /// <summary>
        /// Stores any offset as given, unlike Silverlight, which keeps VerticalOffset between 0 and
        /// ScrollableHeight.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) => VerticalOffset = offset;
        internal override IEnumerable<FrameworkElement> Kids() => items;
    }

    public class ItemsControl : Control
    {
        internal readonly ScrollViewer viewer = new ScrollViewer();
        IEnumerable source;
        DataTemplate template;

        public ItemsControl()
        {
            viewer.Parent = this;
            Items.CollectionChanged += (s, e) => Generate();
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        public ItemContainerGenerator ItemContainerGenerator { get; }

        public DataTemplate ItemTemplate
        {
            get => template;
            set { template = value; Generate(); }
        }

        /// <summary>
        /// An ObservableCollection is followed as it changes.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => source;
            set
            {
                if (source is INotifyCollectionChanged old) old.CollectionChanged -= Sync;
                source = value;
                if (source is INotifyCollectionChanged followed) followed.CollectionChanged += Sync;
                Sync(null, null);
            }
        }

        void Sync(object sender, NotifyCollectionChangedEventArgs e)
        {
            Items.Clear();
            foreach (object item in source ?? new object[0]) Items.Add(item);
        }

        void Generate()
        {
            viewer.items.Clear();
            foreach (object item in Items)
            {
                FrameworkElement container = item as FrameworkElement;
                if (container == null)
                {
                    container = new ListBoxItem { Content = template?.LoadContent() ?? new TextBlock { Text = item.ToString() } };
                    container.DataContext = item;
                }
                container.Parent = viewer;
                viewer.items.Add(container);
            }
        }

        internal override IEnumerable<FrameworkElement> Kids() => new[] { viewer };
    }

    public class ItemContainerGenerator
    {
        readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner) => this.owner = owner;
        public DependencyObject ContainerFromItem(object item) => owner.viewer.items.ElementAtOrDefault(owner.Items.IndexOf(item));
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class Selector : ItemsControl
    {
        internal int selected = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get => selected;
            set
            {
                if (selected == value) return;
                selected = value;
                // The event args here carry no added or removed items, unlike Silverlight's
                // SelectionChangedEventArgs, which list them.
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem => Items.ElementAtOrDefault(selected);
    }

    public class ListBox : Selector { }

    /// <summary>
    /// A template's XAML, with the loader of the view it came from, so that events reach that view.
    /// A ControlTemplate is kept and never applied, since nothing is drawn.
    /// </summary>
    public class FrameworkTemplate
    {
        internal XElement xaml;
        internal XamlLoader loader;
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() => (DependencyObject)loader.Copy(xaml);
    }

    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
    }

    public class ImageSource : DependencyObject { }

    public class Transform : DependencyObject { }

    public class TranslateTransform : Transform
    {
        public double Y { get; set; }
    }

    public class Projection : DependencyObject { }

    public class PlaneProjection : Projection
    {
        public double RotationY { get; set; }
        public double LocalOffsetY { get; set; }
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => (reference as FrameworkElement)?.Kids().Count() ?? 0;
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((FrameworkElement)reference).Kids().ElementAt(childIndex);
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        /// <summary>
        /// Only keeps the URI and loads nothing, unlike Silverlight's BitmapImage, which downloads
        /// and decodes the image.
        /// </summary>
        public BitmapImage(Uri uriSource) => UriSource = uriSource;
        public Uri UriSource { get; set; }
    }
}
