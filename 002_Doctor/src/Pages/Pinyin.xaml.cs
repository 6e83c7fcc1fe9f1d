/*
 * Lists the entries for one pinyin key from the server and opens Result for the entry the user
 * taps. The key comes from the "py" query string, each returned type becomes an IndexBtn, and
 * Items is bound to the list. Loaded fires again on back navigation, so guards keep the page from
 * re-reading its state or fetching again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Ads;
using Ads.Util;

namespace Doctor.Pages {
    public partial class Pinyin : MyPage {

        public ObservableCollection<IndexBtn> Items = new ObservableCollection<IndexBtn>();

        private string py = "";

        // 构造函数
        public Pinyin() {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Pinyin_Loaded);
            listbox.SelectionChanged += new SelectionChangedEventHandler(listbox_SelectionChanged);
        }

        /// <summary>
        /// Result reads the id and name query keys; the name is escaped because it is free text.
        /// </summary>
        void listbox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            IndexBtn btn = listbox.SelectedItem as IndexBtn;
            if (btn == null) return;
            NavigationService.Navigate(new Uri("/Pages/Result.xaml?id=" + btn.Id + "&name=" + Uri.EscapeDataString(btn.Text) , UriKind.Relative));
        }

        /// <summary>
        /// Clearing the selection lets the same item fire SelectionChanged again when the user
        /// comes back.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e) {
            if (listbox.SelectedIndex != -1)
                listbox.SelectedIndex = -1;
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Each step runs only the first time: py is still empty, the title still shows "-", and no
        /// items are loaded yet.
        /// </summary>
        void Pinyin_Loaded(object sender, RoutedEventArgs e) {
            if (py == "")
                py = NavigationContext.QueryString["py"];
            if (PageTitle.Text == "-")
                PageTitle.Text = py;
            if (Items.Count == 0)
                getData(py);
        }

        private void getData(string py) {
            _progress.IsVisible = true;
            // MarkUrl needs GetPyList to end with a separator; ch is added after MarkUrl's
            // trailing empty network value.
            var url = App.MarkUrl(MyCom.GetPyList) + "&ch=" + py;
            WebClient w = new WebClient();
            w.OpenReadCompleted += (s, e) => {
                if (e.Error != null) {
                    Com.msg("网络错误，请检查网络是否连接好！");
                    _progress.IsVisible = false;
                    return;
                }
                using (var st = e.Result) {
                    XElement xe = XElement.Load(st);
                    var result = from el in xe.Elements("resultinfo") select el;
                    foreach (XElement el in result) {
                        // A result of "1" adds every type element. Any other result shows the
                        // tishi hint only when nothing has loaded yet. Parse errors are not caught
                        // here, unlike in Feedback.
                        if (el.Attribute("result").Value == "1") {
                            var type = from _el in xe.Elements("type") select _el;
                            foreach (XElement _el in type) {
                                Items.Add(new IndexBtn() { Id = _el.Element("typeid").Value, Text = _el.Element("typename").Value });
                            }
                            listbox.DataContext = Items;
                        }
                        else if (Items.Count == 0) {
                            listbox.Visibility = Visibility.Collapsed;
                            tishi.Visibility = Visibility.Visible;
                            AnimationUtil.opacity(tishi, 1, 200);
                        }
                    }
                    _progress.IsVisible = false;
                }
            };
            w.OpenReadAsync(new Uri(url), w);
        }
    }
}
