/*
 * Helpers shared by the module's pages: a message box, a short notice in the system tray, the object
 * handed to the next page, the app's style colour and a search of the visual tree.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Shell;

namespace Ads
{
    public class Com
    {
        /// <summary>
        /// Carries an object to the page that is navigated to next.
        /// </summary>
        public static object obj = null;

        /// <summary>
        /// The app's style colour.
        /// </summary>
        public static Color color;

        public static void msg(string str)
        {
            MessageBox.Show(str);
        }

        /// <summary>
        /// Shows str in the system tray for two seconds.
        /// </summary>
        public static void MsgTit(string str)
        {
            ProgressIndicator tip = new ProgressIndicator { IsVisible = true, Text = str };
            SystemTray.ProgressIndicator = tip;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += delegate
            {
                timer.Stop();
                tip.IsVisible = false;
            };
            timer.Start();
        }

        /// <summary>
        /// "#AARRGGBB" to its Color; for example "#FF019E7B" is opaque, with R 1, G 158 and B 123.
        /// </summary>
        public static Color HtmlToColor(string html)
        {
            uint argb = Convert.ToUInt32(html.TrimStart('#'), 16);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>
        /// Depth-first search of the visual tree below obj for the first element of type T, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
