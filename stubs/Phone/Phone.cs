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
            App.RootFrame.Navigate(new Uri("/" + (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage"), UriKind.Relative));
            Idle(0);
        }

        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            if (!args.Contains("--no-server")) new Server(new Uri(Environment.GetEnvironmentVariable("PHONE_SERVER") ?? "http://127.0.0.1:8087").Port);
            var phone = new Phone();
            Console.Write(phone.Screen());
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null)
            {
                try
                {
                    phone.Do(line);
                    Console.Write(phone.Closed ? "" : phone.Screen());
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        public bool Closed { get; private set; }
        public PhoneApplicationPage Page => (PhoneApplicationPage)App.RootFrame.Content;
        public List<string> Records => Emulator.Records;

        /// <summary>
        /// Lets seconds pass on the phone's clock, then runs until idle, 10 s at most.
        /// </summary>
        public void Idle(double seconds) => Dispatcher.UI.Run(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(10));

        public FrameworkElement Find(string name) => All(Page).FirstOrDefault(e => e.Name == name) ?? throw new ArgumentException("no element " + name);

        static IEnumerable<FrameworkElement> All(FrameworkElement e) => new[] { e }.Concat(e.KidsAndAttached().SelectMany(All));

        static List<FrameworkElement> Items(FrameworkElement list) => ((ItemsControl)list).viewer.items;

        /// <summary>
        /// Runs one command of the user's on the UI thread, then runs until idle.
        /// </summary>
        public void Do(string line)
        {
            string[] w = line.Trim().Split(' ', 3);
            int N(int i) => int.Parse(w[i].Split(' ')[0]);
            Action act = null;
            switch (w[0])
            {
                case "tap":
                    FrameworkElement e = Find(w[1]);
                    act = e is Button button ? button.RaiseClick : e.RaiseTap;
                    break;
                case "select":
                    act = () => ((Selector)Find(w[1])).SelectedIndex = N(2);
                    break;
                case "type":
                    act = () => ((TextBox)Find(w[1])).Text = w.ElementAtOrDefault(2) ?? "";
                    break;
                case "bar":
                case "menu":
                    var item = (ApplicationBarMenuItem)(w[0] == "bar" ? Page.ApplicationBar.Buttons : Page.ApplicationBar.MenuItems)[N(1)];
                    if (item.IsEnabled) act = item.RaiseClick;
                    break;
                case "hold":
                    ContextMenu menu = All(Items(Find(w[1]))[N(2)]).Select(ContextMenuService.GetContextMenu).First(m => m != null);
                    act = ((MenuItem)menu.Items[int.Parse(w[2].Split(' ')[1])]).RaiseClick;
                    break;
                case "scroll":
                    var viewer = ((ItemsControl)Find(w[1])).viewer;
                    act = () => viewer.ScrollToVerticalOffset(viewer.ScrollableHeight);
                    break;
                case "wait":
                    break;
                case "back":
                    Closed = !App.RootFrame.CanGoBack;
                    act = Closed ? PhoneApplicationService.Current.Close : App.RootFrame.GoBack;
                    break;
                case "quit":
                    Closed = true;
                    return;
                default:
                    throw new ArgumentException("unknown command " + w[0]);
            }
            if (act != null) Dispatcher.UI.BeginInvoke(act);
            Idle(w[0] == "wait" ? double.Parse(w[1]) : 0);
        }

        /// <summary>
        /// The page's URI, the tray, each visible named element and text, the app bar, and what the
        /// dialogs and tasks received since the last screen.
        /// </summary>
        public string Screen()
        {
            var s = new StringBuilder("== " + App.RootFrame.history.Last().Uri.OriginalString + "\n");
            ProgressIndicator tray = SystemTray.ProgressIndicator;
            if (tray != null && tray.IsVisible) s.AppendLine(tray.Text ?? "loading");
            Show(s, Page.Content as FrameworkElement, "");
            var bar = Page.ApplicationBar;
            if (bar != null) s.AppendLine("appbar: " + string.Join("  ", bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).Select(b => "[" + b.Text + (b.IsEnabled ? "]" : " disabled]"))));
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
            if (e is Pivot pivot)
            {
                s.AppendLine(indent + string.Join("  ", Items(e).Select((c, i) => (i == pivot.SelectedIndex ? "*" : "") + ((c as PivotItem)?.Header ?? i))));
                Show(s, Items(e).ElementAtOrDefault(pivot.SelectedIndex), indent);
            }
            else if (e is ItemsControl)
            {
                s.Append(string.Concat(Items(e).Select((c, i) => indent + "[" + i + "] " + string.Join(" | ", All(c).Select(Text).Where(t => t != null)) + "\n")));
            }
            else
            {
                foreach (FrameworkElement kid in e.Kids()) Show(s, kid, indent);
            }
        }

        static string Text(FrameworkElement e) => e switch
        {
            TextBlock t => t.Text,
            TextBox t => t.Text,
            Image i => (i.Source as BitmapImage)?.UriSource.OriginalString ?? "",
            Button b => (b.Content ?? b.Tag ?? "").ToString(),
            _ => null
        };
    }
}
