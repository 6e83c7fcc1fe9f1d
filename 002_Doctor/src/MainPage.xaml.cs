/*
 * Shows the letters A to Z as the start list, and picking one opens the Pinyin page for that
 * letter. The constructor also loads the ad bar and starts the ad server's init. When that init
 * answers through OnInitRequest, a recommend button opening the Ads module's app list is added to
 * the application bar.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using Ads;

namespace Doctor {
    public partial class MainPage : MyPage {

        public ObservableCollection<IndexBtn> Items = new ObservableCollection<IndexBtn>();

        // 构造函数
        public MainPage() {
            InitializeComponent();
            // Id and Text are both the letter, so picking "C" navigates to
            // /Pages/Pinyin.xaml?py=C.
            for (char c = 'A'; c <= 'Z'; c++)
                Items.Add(new IndexBtn() { Id = c.ToString(), Text = c.ToString() });
            list.ItemsSource = Items;
            list.SelectionChanged += new SelectionChangedEventHandler(list_SelectionChanged);
            // 广告条显示时把字母列表下移
            ad.item = list;
            ad.Load(App.ads);
            // 广告服务器允许时才显示推荐按钮
            App.ads.OnInitRequest += new AdsHelper.InitRequest(ads_OnInitRequest);
            App.ads.AdsInit();
        }

        void list_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            IndexBtn btn = list.SelectedItem as IndexBtn;
            if (btn == null) return;
            // Clearing the selection lets the same letter be picked again; it raises
            // SelectionChanged once more, which the null check above ignores.
            list.SelectedIndex = -1;
            NavigationService.Navigate(new Uri("/Pages/Pinyin.xaml?py=" + btn.Id, UriKind.Relative));
        }

        void ads_OnInitRequest() {
            App.isListBtnADS = true;
            ApplicationBarIconButton btn = new ApplicationBarIconButton();
            btn.Text = "推荐";
            btn.Click += (s, e) => NavigationService.Navigate(new Uri("/Ads;component/Pages/Soft.xaml", UriKind.Relative));
            ApplicationBar.Buttons.Add(btn);
        }

        private void Feedback_Click(object sender, EventArgs e) {
            NavigationService.Navigate(new Uri("/Pages/Feedback.xaml", UriKind.Relative));
        }
    }

    public class IndexBtn {

        public string Id { get; set; }

        public string Text { get; set; }

    }
}
