/*
 * Pivot page that lists promoted apps in two categories, each with its own collection, page number
 * and more-pages flag. The first list is requested when the page loads; the second is requested
 * only when its pivot item is first selected and no other request is pending. Each request
 * subscribes a handler to MyPage.MyAds.OnGetAdsRequest, and the handler unsubscribes when its reply
 * arrives; an empty next page ends the paging of its list.
 * LayoutUpdated checks whether a list is scrolled to the bottom, requests the next page and
 * appends the results. _progress.IsVisible also serves as the in-flight flag. Selecting an app
 * opens SoftDetail with its appid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Ads.Pages
{
    public partial class Soft : MyPage
    {
        /// <summary>
        /// Items of the first category. The field stays null until the first page arrives, which
        /// lets Soft_Loaded request it only once.
        /// </summary>
        ObservableCollection<AdsModel> lists;
        /// <summary>
        /// Last page number the server returned for the first list.
        /// </summary>
        int p = 1;
        /// <summary>
        /// True while the server reports more pages with "1" and no next page came back empty. The
        /// scroll check stops requesting pages once it is false.
        /// </summary>
        bool isNextPage = true;
        ObservableCollection<AdsModel> lists2;
        int p2 = 1;
        bool isNextPage2 = true;
        public Soft()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Soft_Loaded);
            // Both lists are watched for layout changes, because scrolling to the end shows up
            // there.
            list.LayoutUpdated += new EventHandler(list_LayoutUpdated);
            list2.LayoutUpdated += new EventHandler(list_LayoutUpdated2);
            list.SelectionChanged += new SelectionChangedEventHandler(list_SelectionChanged);
            list2.SelectionChanged += new SelectionChangedEventHandler(list2_SelectionChanged);
        }

        void list2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (list2.SelectedIndex >= 0)
            {
                var li = list2.SelectedItem as AdsModel;
                // Stores the item's isad value in the static AdsHelper.isad before leaving the
                // page.
                AdsHelper.isad = li.isad;
                NavigationService.Navigate(new Uri("/Ads;component/Pages/SoftDetail.xaml?appid=" + li.appid, UriKind.Relative));
            }
        }

        void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (list.SelectedIndex >= 0)
            {
                var li = list.SelectedItem as AdsModel;
                AdsHelper.isad = li.isad;
                NavigationService.Navigate(new Uri("/Ads;component/Pages/SoftDetail.xaml?appid=" + li.appid, UriKind.Relative));
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Both selections are reset so that choosing the same app again after returning raises
            // SelectionChanged.
            list.SelectedIndex = list2.SelectedIndex = -1;
            base.OnNavigatedFrom(e);
        }


        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The second category loads lazily, only the first time its pivot item (index 1) is
            // shown. A pending request of the first list is waited for; its handler calls this
            // again, because the reply would reach both handlers.
            if (piv.SelectedIndex == 1 && lists2 == null && !_progress.IsVisible)
            {
                _progress.IsVisible = true;
                MyPage.MyAds.OnGetAdsRequest += new AdsHelper.GetAdsRequest(ads_OnGetAdsRequest2);
                MyPage.MyAds.GetAds(0, 1, 2);
            }
        }

        void Soft_Loaded(object sender, RoutedEventArgs e)
        {
            if (lists == null)
            {
                _progress.IsVisible = true;
                MyPage.MyAds.OnGetAdsRequest += new AdsHelper.GetAdsRequest(ads_OnGetAdsRequest);
                MyPage.MyAds.GetAds(0, 1, 1);
            }
        }

        void ads_OnGetAdsRequest(AdsModels ads)
        {
            if (ads == null || ads.list == null || ads.list.Count <= 0)
            {
                _progress.IsVisible = false;
                MyPage.MyAds.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_OnGetAdsRequest);
                Pivot_SelectionChanged(null, null);
                return;
            }
            // A new collection replaces any earlier one. Later pages are appended to it by
            // ads_nextPage.
            lists = new ObservableCollection<AdsModel>(ads.list);
            list.ItemsSource = lists;
            isNextPage = ads.isnextpage == "1";
            p = ads.p;
            _progress.IsVisible = false;
            MyPage.MyAds.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_OnGetAdsRequest);
            Pivot_SelectionChanged(null, null);
        }

        void ads_OnGetAdsRequest2(AdsModels ads)
        {
            // When the second list comes back empty, the loading text stays visible and changes to
            // the no-data message.
            if (ads == null || ads.list == null || ads.list.Count <= 0)
            {
                _progress.IsVisible = false;
                s_loading2.Text = "暂无数据";
                MyPage.MyAds.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_OnGetAdsRequest2);
                return;
            }
            else if (s_loading2.Visibility == Visibility.Visible)
            {
                s_loading2.Visibility = Visibility.Collapsed;
                list2.Visibility = Visibility.Visible;
            }
            lists2 = new ObservableCollection<AdsModel>(ads.list);
            list2.ItemsSource = lists2;
            isNextPage2 = ads.isnextpage == "1";
            p2 = ads.p;
            _progress.IsVisible = false;
            MyPage.MyAds.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_OnGetAdsRequest2);
        }

        /// <summary>
        /// LayoutUpdated fires often, so the request is guarded. It is sent only when more pages
        /// exist, no request is pending, the list is not empty and the list is scrolled to the
        /// bottom.
        /// </summary>
        void list_LayoutUpdated(object sender, EventArgs e)
        {
            var scrollViewer = FindChildOfType<ScrollViewer>(list);
            if (scrollViewer != null)
            {
                if (isNextPage && !_progress.IsVisible)
                {
                    // VerticalOffset equals ScrollableHeight at the end of the list. For example,
                    // an offset of 800 with a scrollable height of 800 requests page p + 1.
                    if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight && list.Items.Count > 0)
                    {
                        // Set before the request, so later LayoutUpdated calls skip this block
                        // until the reply hides the indicator.
                        _progress.IsVisible = true;
                        MyPage.MyAds.OnGetAdsRequest += new AdsHelper.GetAdsRequest(ads_nextPage);
                        MyPage.MyAds.GetAds(0, p + 1, 1);
                    }
                }
            }
        }
        void list_LayoutUpdated2(object sender, EventArgs e)
        {
            var scrollViewer = FindChildOfType<ScrollViewer>(list2);
            if (scrollViewer != null)
            {
                if (isNextPage2 && !_progress.IsVisible)
                {
                    if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight && list2.Items.Count > 0)
                    {
                        _progress.IsVisible = true;
                        MyPage.MyAds.OnGetAdsRequest += new AdsHelper.GetAdsRequest(ads_nextPage2);
                        MyPage.MyAds.GetAds(0, p2 + 1, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the new items to the existing collection, so the bound list adds rows without
        /// dropping the loaded ones. p advances to the page number the server returned.
        /// </summary>
        void ads_nextPage(AdsModels ads)
        {
            if (ads == null || ads.list.Count <= 0)
            {
                isNextPage = false;
                _progress.IsVisible = false;
                MyPage.MyAds.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_nextPage);
                Pivot_SelectionChanged(null, null);
                return;
            }
            p = ads.p;
            isNextPage = ads.isnextpage == "1";
            foreach (var item in ads.list)
            {
                lists.Add(item);
            }
            _progress.IsVisible = false;
            MyPage.MyAds.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_nextPage);
            Pivot_SelectionChanged(null, null);
        }
        /// <summary>
        /// Same as ads_nextPage, but for the second category's collection, page number and flag.
        /// </summary>
        void ads_nextPage2(AdsModels ads)
        {
            if (ads == null || ads.list.Count <= 0)
            {
                isNextPage2 = false;
                _progress.IsVisible = false;
                MyPage.MyAds.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_nextPage2);
                return;
            }
            p2 = ads.p;
            isNextPage2 = ads.isnextpage == "1";
            foreach (var item in ads.list)
            {
                lists2.Add(item);
            }
            _progress.IsVisible = false;
            MyPage.MyAds.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_nextPage2);
        }

        /// <summary>
        /// Breadth-first search of the visual tree that returns the first descendant of type T.
        /// Each node's children are visited from the last index to the first. Returns null when no
        /// such descendant exists.
        /// </summary>
        private static T FindChildOfType<T>(DependencyObject root) where T : class
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                    {
                        return typedChild;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
