/*
 * Sends the user's feedback text to a fixed service over HTTP GET and shows the outcome. The base
 * URL with the device and app parameters is built on load, and each send appends the URL-encoded
 * text. The progress indicator doubles as the in-flight flag, so a second tap is ignored until the
 * reply arrives.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Ads;

namespace Doctor.Pages {
    public partial class Feedback : MyPage {

        private string BackServerUrl = "";

        // 构造函数
        public Feedback() {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Feedback_Loaded);
        }

        void Feedback_Loaded(object sender, RoutedEventArgs e) {
            // Built on Loaded rather than in the constructor and reused on every send; Click_Send
            // only appends the content parameter.
            BackServerUrl = string.Format("http://203.0.113.10/service/useradvise.aspx?phonename={0}&phonevs={1}&phonevsno={2}&keyvalue={3}&imei={4}&softvs={5}&flatid={6}&appid={7}&changekey={8}",
                                        App.ads.phonename, App.ads.phonevs, App.ads.phonevsno, App.ads.keyvalue, App.ads.imei, App.softvs, App.ads.flatid, App.Appid, App.channelkey);
            txt_content.Focus();
        }

        void Click_Send(object sender, EventArgs e) {
            // _progress is visible only while a request is pending, and every completion path
            // below hides it again.
            if (_progress.IsVisible) return;
            if (txt_content.Text.Length == 0) {
                Com.msg("温馨提示:请填写反馈内容!");
                return;
            }
            // Only texts of 1 to 99 characters are sent.
            if (txt_content.Text.Length >= 100) {
                Com.msg("温馨提示:请简洁填写,100字以内");
                return;
            }
            string url = BackServerUrl + "&content=" + HttpUtility.UrlEncode(txt_content.Text);
            WebClient w = new WebClient();
            w.OpenReadCompleted += (s, ee) => {
                if (ee.Error != null) {
                    Com.msg("网络错误,请返回");
                    _progress.IsVisible = false;
                    return;
                }
                try {
                    using (var st = ee.Result) {
                        XElement xe = XElement.Load(st);
                        var result = from el in xe.Elements("resultinfo") select el;
                        foreach (XElement el in result) {
                            // Only the first resultinfo element counts, because both branches
                            // break. If the reply has none, no message appears and only the
                            // indicator is hidden.
                            if (el.Attribute("result").Value != "1") {
                                Com.msg("反馈失败,请稍后再试!");
                                break;
                            }
                            Com.msg("反馈成功!");
                            NavigationService.GoBack();
                            break;
                        }
                    }
                    _progress.IsVisible = false;
                }
                catch (Exception) {
                    Com.msg("反馈失败,请稍后再试!");
                    _progress.IsVisible = false;
                }
            };
            _progress.IsVisible = true;
            w.OpenReadAsync(new Uri(url));
        }
    }
}
