/*
 * Stand-in for the phone runtime: the phone's pages and frame, the toolkit's controls, the shell's
 * tray and app bar, the device and its tasks. The frame navigates by a view's URI; the tasks record
 * what they were given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Imitates the phone's pages, frame, pivot, context menu, shell tray, app bar, lifecycle
    /// service, device properties and tasks, with nothing drawn. Navigate and GoBack run later on
    /// Dispatcher.UI. Go finds the page class from the view's x:Class through XamlLoader.ClassOf,
    /// fills the page's QueryString from the URI's query and shows the page. GoBack drops the last
    /// history entry and shows the earlier page instance again.
    /// </summary>
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public ApplicationBar ApplicationBar { get; set; }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
    }

    /// <summary>
    /// Navigates on the UI thread after the caller returns, as the phone does. GoBack returns to the
    /// earlier page instance.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        internal readonly List<(Uri Uri, PhoneApplicationPage Page)> history = new List<(Uri, PhoneApplicationPage)>();
        readonly NavigationService service;

        public PhoneApplicationFrame() => service = new NavigationService(this);

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack => history.Count > 1;

        public bool Navigate(Uri source)
        {
            Dispatcher.UI.BeginInvoke(() => Go(source));
            return true;
        }

        public void GoBack()
        {
            Dispatcher.UI.BeginInvoke(() =>
            {
                history.RemoveAt(history.Count - 1);
                Show(history.Last());
            });
        }

        void Go(Uri source)
        {
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            Type type = XamlLoader.ClassOf(new Uri(parts[0], UriKind.Relative));
            if (type == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            page.NavigationService = service;
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                page.NavigationContext.QueryString[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
            history.Add((source, page));
            Show(history.Last());
        }

        void Show((Uri Uri, PhoneApplicationPage Page) to)
        {
            var e = new NavigationEventArgs();
            (Content as PhoneApplicationPage)?.NavigatedFrom(e);
            Content = to.Page;
            Navigated?.Invoke(this, e);
            to.Page.RaiseLoaded();
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }

    public static class TiltEffect
    {
        public static readonly DependencyProperty IsTiltEnabledProperty = new DependencyProperty();
    }

    public class Pivot : Selector
    {
        public Pivot() => selected = 0;
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public static class ContextMenuService
    {
        static readonly DependencyProperty ContextMenuProperty = new DependencyProperty();

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
            value.Parent = element as FrameworkElement;
        }

        public static ContextMenu GetContextMenu(DependencyObject element) => (ContextMenu)element.GetValue(ContextMenuProperty);
    }

    public class ContextMenu : ItemsControl { }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs());
    }
}

namespace System.Windows.Navigation
{
    using Microsoft.Phone.Controls;

    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame) => this.frame = frame;
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
    }
}

namespace Microsoft.Phone.Shell
{
    public class ProgressIndicator
    {
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty OpacityProperty = new DependencyProperty();
        public static readonly DependencyProperty ForegroundColorProperty = new DependencyProperty();

        public static ProgressIndicator ProgressIndicator { get; set; }

        public static void SetForegroundColor(DependencyObject element, Color color) => element.SetValue(ForegroundColorProperty, color);
    }

    public enum IdleDetectionMode { Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() => Current = this;

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void Close() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        static DeviceExtendedProperties() => Emulator.Proxy();

        /// <summary>
        /// Fixed values for DeviceName and DeviceUniqueId and null for any other name, unlike the
        /// phone, which reports the device's own.
        /// </summary>
        public static object GetValue(string propertyName) => propertyName == "DeviceName" ? (object)"StandInPhone"
            : propertyName == "DeviceUniqueId" ? new byte[] { 7, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19 } : null;
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        /// <summary>
        /// Adds a line to the emulator's record instead of opening the browser as the phone does;
        /// MarketplaceDetailTask.Show does the same and ignores ContentType.
        /// </summary>
        public void Show() => Emulator.Record("WebBrowserTask", Uri.OriginalString);
    }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show() => Emulator.Record("MarketplaceDetailTask", ContentIdentifier);
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation { }
}
