/*
 * Detail page for one promoted app. On load it reads appid from the query string, shows the
 * progress indicator and asks MyPage.MyAds for the details. The reply fills the image, title,
 * description, size, score, star images and screenshot list; a null reply shows an error text
 * instead. The app bar button opens ad.url either as a store entry or as a web page. Tapping a
 * screenshot passes all shown screenshots to the screen page through Com.obj.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows.Media.Imaging;

namespace Ads.Pages
{
    public partial class SoftDetail : MyPage
    {
        string appid = "";
        /// <summary>
        /// Starts as an empty model so that ad is never null before the detail reply arrives.
        /// </summary>
        AdsModel ad = new AdsModel();
        public SoftDetail()
        {
            InitializeComponent();
            this.Loaded+=new RoutedEventHandler(SoftDetail_Loaded);
            (ApplicationBar.Buttons[0] as Microsoft.Phone.Shell.ApplicationBarIconButton).Text = "下载";

        }

        void SoftDetail_Loaded(object sender, RoutedEventArgs e)
        {
            _progress.IsVisible = true;
            // Soft puts this value into the URI when it navigates here.
            appid = NavigationContext.QueryString["appid"];
            MyPage.MyAds.OnGetAdDetailRequest += new AdsHelper.GetAdsDetail(ads_OnGetAdDetailRequest);
            MyPage.MyAds.GetDetail(appid);
        }

        void ads_OnGetAdDetailRequest(AdsModel _ad)
        {
            if (_ad == null)
            {
                // For a null reply, both loading texts show the error and the detail elements are
                // hidden.
                s_loading1.Text = s_loading2.Text = "网络错误,请返回";
                s_title.Visibility =
                 s1.Visibility = s2.Visibility =
                 s3.Visibility = s4.Visibility =
                 s5.Visibility = s_sores.Visibility = s_size.Visibility =
                 s_desc.Visibility = Visibility.Collapsed;
                _progress.IsVisible = false;
                MyPage.MyAds.OnGetAdDetailRequest -= new AdsHelper.GetAdsDetail(ads_OnGetAdDetailRequest);
                return;
            }
            else
            {
                ad = _ad;
                s_img.Source = new BitmapImage(new Uri(ad.imgUrl));
                s_title.Text = ad.title;
                // Turns HTML line breaks into newlines. For example, "a<br>b" becomes "a \nb" and
                // "a<br/>b" becomes "a\nb".
                s_desc.Text = ad.text.Replace("<br>", " \n").Replace("<br/>", "\n");
                s_size.Text = ad.size + "MB";
                s_sores.Text = ad.scores.ToString() + "分";
                SetStar();
                ((Microsoft.Phone.Shell.ApplicationBarIconButton)(ApplicationBar.Buttons[0])).IsEnabled = true;
                s_loading1.Visibility = Visibility.Collapsed;
                g_content.Visibility = Visibility.Visible;
                if (ad.screen.Count == 0)
                {
                    s_loading2.Text = "暂无截图";
                }
                else
                {
                    s_loading2.Visibility = Visibility.Collapsed;
                    g_content2.Visibility = Visibility.Visible;
                    list.ItemsSource = ad.screen;
                }
            }
            _progress.IsVisible = false;
            // Unsubscribes, as the null reply above does, so that detail replies requested by other
            // pages do not reach this page.
            MyPage.MyAds.OnGetAdDetailRequest -= new AdsHelper.GetAdsDetail(ads_OnGetAdDetailRequest);
        }
        /// <summary>
        /// Replaces the images of the stars above the score with Star-g; the first matching branch
        /// wins. Scores of 0.5, 1.5, 2.5 and 3.5 change s2–s5, s3–s5, s4–s5 and s5 respectively.
        /// Scores above 4 or below 0 change nothing.
        /// </summary>
        void SetStar()
        {
            ImageSource yellow = new BitmapImage(new Uri("/Ads;component/Images/Star-g.png", UriKind.Relative));
            if (ad.scores <= 1 && ad.scores >= 0)
            {
                s2.Source = yellow;
                s3.Source = yellow;
                s4.Source = yellow;
                s5.Source = yellow;
            }
            else if (ad.scores <= 2 && ad.scores > 1)
            {
                s3.Source = yellow;
                s4.Source = yellow;
                s5.Source = yellow;
            }
            else if (ad.scores <= 3 && ad.scores > 1)
            {
                s4.Source = yellow;
                s5.Source = yellow;
            }
            else if (ad.scores <= 4 && ad.scores > 1)
            {
                s5.Source = yellow;
            }
        }
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // A 36-character url with '-' at index 8 has the shape of a GUID (8-4-4-4-12) and is
            // used as a store content identifier. Any other url opens in the browser.
            if (ad.url.Length == 36 && ad.url.Substring(8, 1) == "-")
            {
                MarketplaceDetailTask mkt = new MarketplaceDetailTask();
                mkt.ContentIdentifier = ad.url;
                mkt.ContentType = MarketplaceContentType.Applications;
                mkt.Show();
            }
            else
            {
                WebBrowserTask wbl = new WebBrowserTask();
                wbl.Uri = new Uri(ad.url);
                wbl.Show();
            }
        }
        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (list.SelectedIndex >= 0)
            {
                List<BitmapImage> imgs = new List<BitmapImage>();
                // Takes each screenshot's displayed BitmapImage from its item container, so the
                // screen page reuses images that have already been loaded.
                foreach (var item in list.Items)
                {
                    FrameworkElement fe = (FrameworkElement)list.ItemContainerGenerator.ContainerFromItem(item);
                    Image img = Com.FindVisualChild<Image>(fe);
                    imgs.Add((BitmapImage)img.Source);
                }
                Arg arg = new Arg();
                arg.list = imgs;
                arg.selectIndex = list.SelectedIndex;
                // Com.obj carries the images and the selected index to SoftDetail_Screen, which is
                // navigated to next.
                Com.obj = arg;
                NavigationService.Navigate(new Uri("/Ads;component/Pages/SoftDetail_Screen.xaml", UriKind.Relative));
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Clearing the selection lets the same screenshot be chosen again on return. The
            // change to -1 is ignored by the >= 0 check.
            list.SelectedIndex = -1;
            base.OnNavigatedFrom(e);
        }
    }
}
