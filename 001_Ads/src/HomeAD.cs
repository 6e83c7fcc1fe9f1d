/*
 * Shows a rotating promotional banner (canAds with BtnAds) and, when item is set, slides that
 * element down to make room. Load subscribes to the helper's ads event and requests ads. The
 * handler stores the list, shows the banner with Show, and starts adTimer to flip to the next ad
 * every changeTime ms. Tapping the grid runs Close, stops the rotation and starts adTimerClose;
 * after closerTime minutes that timer shows the banner again and restarts adTimer. AdNo is the
 * index of the current ad, and BtnAds_Click opens that ad's url.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using Ads.Util;
using System.Collections.Generic;
using Microsoft.Phone.Tasks;

namespace Ads
{
    public partial class HomeAD : UserControl
    {
        /// <summary>
        /// Interval between ad flips in milliseconds. It is read only when the ads arrive, so
        /// changing it later has no effect on a running timer.
        /// </summary>
        public double changeTime = 5000;
        /// <summary>
        /// Number of minutes the banner stays hidden after the user dismisses it.
        /// </summary>
        public double closerTime = 30;
        /// <summary>
        /// Distance that Show moves item down. It is also the default for itemHeight and canAdsY.
        /// </summary>
        public double itemY = 60;
        /// <summary>
        /// -1 means unset, and Load then replaces it with itemY. Show shrinks item's height by this
        /// amount and Close grows it back by the same amount.
        /// </summary>
        public double itemHeight = -1;
        public double canAdsY = -1;

        /// <summary>
        /// Selects the animation that MoveY uses. Any other value leaves item where it is.
        /// </summary>
        public string way = "translateY";//translateY,localOffsetY
        public List<AdsModel> adss = new List<AdsModel>();
        int AdNo = 0;
        public bool isClose = false;

        private DispatcherTimer adTimer;
        public DispatcherTimer adTimerClose;

        public FrameworkElement item;
        AdsHelper _ads;
        public bool isLoaded = false;
        

        public HomeAD()
        {
            InitializeComponent();
        }
        public void Load(AdsHelper ads)
        {
            // The defaults must be filled in before the request is sent, because Show reads them
            // as soon as the ads arrive.
            if (itemHeight == -1)
            {
                itemHeight = itemY;
            }
            if (canAdsY == -1)
            {
                canAdsY = itemY;
            }
            _ads = ads;
            ads.OnGetAdsRequest += new AdsHelper.GetAdsRequest(ads_OnGetIndexRequest);
            ads.GetAds(1, 1, 0);
        }
        private void BtnAds_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wbl = new WebBrowserTask();
            wbl.Uri = new Uri(adss[AdNo].url);
            wbl.Show();
        }
        void Show()
        {

            if (item != null)
            {
                MoveY(item, itemY, 300, null);
                // Shrinking the height by itemHeight while moving down by itemY keeps item's
                // bottom edge in place when the two values are equal, for example 60 and 60.
                AnimationUtil.height(item, item.ActualHeight - itemHeight, 300);
            }

            AnimationUtil.opacity(canAds, 1, 300);
            AnimationUtil.translateY(canAds, canAdsY, 300);


        }

        void Close()
        {

            if (item != null)
            {
                MoveY(item, 0, 300, null);
                AnimationUtil.height(item, item.ActualHeight + itemHeight, 300);
            }

            AnimationUtil.opacity(canAds, 0, 300);
            // The banner collapses only after the slide has finished. The 350 ms slide outlasts
            // the 300 ms fade, so the fade completes first.
            AnimationUtil.translateY(canAds, 0, 350, delegate
            {
                canAds.Visibility = Visibility.Collapsed;
            });
        }

        private void Grid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Close();


            if (adTimer != null)
            {
                adTimer.Stop();
            }

            isClose = true;
            // After the pause, rotation restarts from the first ad's index.
            AdNo = 0;
            // A second tap before the banner collapses replaces the pause, so only one timer ends it.
            if (adTimerClose != null)
            {
                adTimerClose.Stop();
            }
            adTimerClose = new DispatcherTimer();
            adTimerClose.Interval = TimeSpan.FromMinutes(closerTime);
            adTimerClose.Tick += delegate
            {
                adTimerClose.Stop();
                adTimerClose = null;
                isClose = false;
                canAds.Visibility = Visibility.Visible;
                BtnAds.Tag = adss[AdNo].imgUrl;
                Show();
                adTimer.Start();
            };
            adTimerClose.Start();
        }


        void ads_OnGetIndexRequest(AdsModels ads)
        {
            // If any part of the reply is missing, the handler unsubscribes and the banner stays
            // hidden.
            if (ads == null || ads.list == null || ads.list.Count <= 0 || ads.isnextpage == null || ads.isnextpage.Length == 0)
            {
                _ads.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_OnGetIndexRequest);
                return;
            }
            adss = ads.list;
            if (adss.Count > 0)
            {
                isLoaded = true;
            }

            adTimer = new DispatcherTimer();
            adTimer.Interval = TimeSpan.FromMilliseconds(changeTime);
            adTimer.Tick += delegate(object s, EventArgs e)
            {
                // The index wraps around. With 3 ads, AdNo goes 0, 1, 2, then is set to -1 and
                // incremented to 0.
                if (AdNo >= ads.list.Count - 1)
                {
                    AdNo = -1;
                }
                AdNo++;
                
                // Turns the banner edge-on at 90 degrees, swaps the image while it cannot be seen,
                // then turns it back.
                AnimationUtil.RotationY(canAds, 90, 300, delegate
                {
                    BtnAds.Tag = ads.list[AdNo].imgUrl;
                    AnimationUtil.RotationY(canAds, 0, 300);
                });
            };
            BtnAds.Tag = ads.list[0].imgUrl;
            canAds.Visibility = Visibility.Visible;
            Show();
            adTimer.Start();
            // Unsubscribes so that later GetAds replies from the shared helper are not handled
            // here.
            _ads.OnGetAdsRequest -= new AdsHelper.GetAdsRequest(ads_OnGetIndexRequest);
        }

        void MoveY(FrameworkElement _item, double toY,int msec,Action<object, EventArgs> callback)
        {
            if (way == "translateY")
            {
                AnimationUtil.translateY(_item, toY, msec, callback);
            }
            else if (way == "localOffsetY")
            {
                AnimationUtil.localOffsetY(_item, toY, msec, callback);
            }
        }

    }
}
