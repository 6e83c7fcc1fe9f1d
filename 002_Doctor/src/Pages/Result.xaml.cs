/*
 * Shows the detail text and the list of check results for one type id, taken from the "id" and
 * "name" query strings. The reply fills the detail text block and a bound collection of Data rows.
 * Each row's context menu copies that row to the clipboard.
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
using Microsoft.Phone.Controls;

namespace Doctor.Pages {
    public partial class Result : MyPage {

        public ObservableCollection<Data> Items = new ObservableCollection<Data>();

        private string id = "";

        // 构造函数
        public Result() {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Result_Loaded);

        }

        /// <summary>
        /// These guards keep a back navigation, which fires Loaded again, from re-reading the query
        /// or fetching twice; the title changes only while it still shows "---".
        /// </summary>
        void Result_Loaded(object sender, RoutedEventArgs e) {
            if (id == "")
                id = NavigationContext.QueryString["id"];
            if (PageTitle.Text == "---")
                PageTitle.Text = NavigationContext.QueryString["name"];
            if (Items.Count == 0)
                getData(id);
        }

        private void getData(string _id) {
            _progress.IsVisible = true;
            var url = App.MarkUrl(MyCom.GetDetailUrl) + "&type=" + _id;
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
                        if (el.Attribute("result").Value == "1") {
                            // UpdateLayout measures the new detail text before ActualHeight is
                            // read. The list then gets the space left over: for example, pan 700
                            // minus info 250 minus grd 80 gives a list height of 370.
                            detail.Text = xe.Element("detail").Value;
                            detail.UpdateLayout();
                            listbox.Height = pan.ActualHeight - info.ActualHeight - grd.ActualHeight;
                            var list = from _el in xe.Elements("checkresult") select _el;
                            foreach (XElement _el in list) {
                                // Each checkresult becomes one row, with project as Text and
                                // solution as Check.
                                Items.Add(new Data() { Check = _el.Element("solution").Value, Text = _el.Element("project").Value });
                            }
                            listbox.DataContext = Items;
                        }
                        else if (Items.Count == 0) {
                            Com.msg("暂无数据！");
                        }
                    }
                    _progress.IsVisible = false;
                }
            };
            w.OpenReadAsync(new Uri(url), w);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e) {
            MenuItem _item = sender as MenuItem;
            // Expects the menu item's Tag to hold the row's Data and copies its project line, then
            // its solution line, separated by CRLF.
            Data da = _item.Tag as Data;
            string txt = da.Text + "\r\n" + da.Check;
            Clipboard.SetText(txt);
            Com.MsgTit("复制成功！");
        }
    }
}
namespace Doctor.Pages {
    /// <summary>
    /// One check-result row: Text holds the project and Check holds its solution, as filled by
    /// getData and copied by MenuItem_Click.
    /// </summary>
    public class Data {

        public string Text { get; set; }

        public string Check { get; set; }

    }
}
