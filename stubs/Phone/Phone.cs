/*
 * The phone shell: starts the stand-in servers in-process on the port of PHONE_SERVER (not with
 * --no-server), then the stand-in phone with the Doctor app on the manifest's start page. It runs one
 * command a line from standard input and prints the screen after each. The tests drive the same
 * phone through this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace StandIn
{
    public class Phone
    {
        public readonly Doctor.App App;
        int shown;

        public Phone()
        {
            App = new Doctor.App();
            PhoneApplicationService.Current.Launch();
            XElement manifest = XElement.Load(typeof(Doctor.App).Assembly.GetManifestResourceStream("Properties/WMAppManifest.xml"));
            App.RootFrame.Navigate(new Uri("/" + manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value, UriKind.Relative));
            Idle(0);
        }

        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            if (!args.Contains("--no-server"))
            {
                new Server(new Uri(Environment.GetEnvironmentVariable("PHONE_SERVER") ?? "http://127.0.0.1:8087").Port);
            }
            var phone = new Phone();
            Console.Write(phone.Screen());
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null)
            {
                try
                {
                    phone.Do(line);
                    Console.Write(phone.Screen());
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        public bool Closed { get; private set; }
        public PhoneApplicationPage Page { get { return (PhoneApplicationPage)App.RootFrame.Content; } }
        public List<string> Records { get { return Emulator.Records; } }

        /// <summary>
        /// Lets seconds pass on the phone's clock, then runs until idle, 10 s at most.
        /// </summary>
        public void Idle(double seconds)
        {
            Dispatcher.UI.Run(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(10));
        }

        public FrameworkElement Find(string name)
        {
            FrameworkElement found = All(Page).FirstOrDefault(e => e.Name == name);
            if (found == null) throw new ArgumentException("no element " + name);
            return found;
        }

        static IEnumerable<FrameworkElement> All(FrameworkElement e)
        {
            return new[] { e }.Concat(e.KidsAndAttached().SelectMany(All));
        }

        /// <summary>
        /// Runs one command of the user's on the UI thread, then runs until idle.
        /// </summary>
        public void Do(string line)
        {
            string[] w = line.Trim().Split(new[] { ' ' }, 3);
            Action act = null;
            double wait = 0;
            switch (w[0])
            {
                case "tap":
                    FrameworkElement e = Find(w[1]);
                    act = e is Button ? ((Button)e).RaiseClick : (Action)e.RaiseTap;
                    break;
                case "select":
                    act = () => ((Selector)Find(w[1])).SelectedIndex = int.Parse(w[2]);
                    break;
                case "type":
                    act = () => ((TextBox)Find(w[1])).Text = w.Length > 2 ? w[2] : "";
                    break;
                case "bar":
                case "menu":
                    var item = (ApplicationBarMenuItem)(w[0] == "bar" ? Page.ApplicationBar.Buttons : Page.ApplicationBar.MenuItems)[int.Parse(w[1])];
                    if (item.IsEnabled) act = item.RaiseClick;
                    break;
                case "hold":
                    string[] n = w[2].Split(' ');
                    FrameworkElement held = ((ItemsControl)Find(w[1])).viewer.items[int.Parse(n[0])];
                    ContextMenu menu = All(held).Select(ContextMenuService.GetContextMenu).First(m => m != null);
                    act = ((MenuItem)menu.Items[int.Parse(n[1])]).RaiseClick;
                    break;
                case "scroll":
                    ScrollViewer viewer = ((ItemsControl)Find(w[1])).viewer;
                    act = () => viewer.ScrollToVerticalOffset(viewer.ScrollableHeight);
                    break;
                case "wait":
                    wait = double.Parse(w[1]);
                    break;
                case "back":
                    act = () =>
                    {
                        if (App.RootFrame.CanGoBack) App.RootFrame.GoBack();
                        else PhoneApplicationService.Current.Close();
                    };
                    Closed = !App.RootFrame.CanGoBack;
                    break;
                case "quit":
                    Closed = true;
                    return;
                default:
                    throw new ArgumentException("unknown command " + w[0]);
            }
            if (act != null) Dispatcher.UI.BeginInvoke(act);
            Idle(wait);
        }

        /// <summary>
        /// The page's URI, the tray, each visible named element and text, the app bar, and what the
        /// dialogs and tasks received since the last screen.
        /// </summary>
        public string Screen()
        {
            var s = new StringBuilder();
            s.AppendLine("== " + App.RootFrame.history.Last().Uri.OriginalString);
            ProgressIndicator tray = SystemTray.ProgressIndicator;
            if (tray != null && tray.IsVisible) s.AppendLine(tray.Text ?? "loading");
            Show(s, Page.Content as FrameworkElement, "");
            if (Page.ApplicationBar != null)
            {
                s.AppendLine("appbar: " + string.Join("  ", Page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Concat(Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>())
                    .Select(b => "[" + b.Text + (b.IsEnabled ? "" : " disabled") + "]")));
            }
            foreach (string r in Records.Skip(shown)) s.AppendLine(r);
            shown = Records.Count;
            return s.ToString();
        }

        static void Show(StringBuilder s, FrameworkElement e, string indent)
        {
            if (e == null || e.Visibility == Visibility.Collapsed) return;
            string text = Text(e);
            if (e.Name != null || text != null) s.AppendLine(indent + (e.Name != null ? e.Name + ": " : "") + text);
            if (e.Name != null) indent += "  ";
            var items = e is ItemsControl ? ((ItemsControl)e).viewer.items : null;
            if (e is Pivot)
            {
                var pivot = (Pivot)e;
                s.AppendLine(indent + string.Join("  ", items.Select((c, i) => (i == pivot.SelectedIndex ? "*" : "") + ((c is PivotItem ? ((PivotItem)c).Header : null) ?? i))));
                if (pivot.SelectedIndex < items.Count) Show(s, items[pivot.SelectedIndex], indent);
            }
            else if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    s.AppendLine(indent + "[" + i + "] " + string.Join(" | ", All(items[i]).Select(Text).Where(t => t != null)));
                }
            }
            else
            {
                foreach (FrameworkElement kid in e.Kids()) Show(s, kid, indent);
            }
        }

        static string Text(FrameworkElement e)
        {
            if (e is TextBlock) return ((TextBlock)e).Text;
            if (e is TextBox) return ((TextBox)e).Text;
            if (e is Image) return ((Image)e).Source is BitmapImage ? ((BitmapImage)((Image)e).Source).UriSource.OriginalString : "";
            if (e is Button) return (((Button)e).Content ?? ((Button)e).Tag ?? "").ToString();
            return null;
        }
    }
}
