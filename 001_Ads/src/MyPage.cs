/*
 * Base page for the module's pages. The constructor builds a hidden, indeterminate progress
 * indicator, applies TransitionPageStyle from app's resources, sets the tray foreground colour and
 * enables the tilt effect. Once the page has loaded, the indicator is attached to the system tray.
 */
using System.Windows;
using System.Windows.Media;
using x = System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Ads
{
    /// <summary>
    /// 相当于PhoneApplicationPage
    /// </summary>
    public class MyPage : PhoneApplicationPage
    {
        /// <summary>
        /// Must be set before any page is constructed, because the constructor reads app.Resources.
        /// </summary>
        public static Application app = null;
		
		/// <summary>
		/// Shared helper that the pages subscribe to for ad lists and details.
		/// </summary>
		public static AdsHelper MyAds = null;

        public string ProgressIndicatorText = null;
        public ProgressIndicator _progress;
        public static Color? SystemTrayForegroundColor = null;


        public MyPage()
            : base()
        {
			// Stays hidden until a page starts a request. Derived pages also read IsVisible to
			// tell whether a request is still pending.
			_progress =  new Microsoft.Phone.Shell.ProgressIndicator { IsVisible = false, IsIndeterminate = true } ;
            if (ProgressIndicatorText != null)
            {
                _progress.Text = ProgressIndicatorText;
            }    
            SetValue(SystemTray.OpacityProperty, 0.00001);
            if (SystemTrayForegroundColor != null)
                SetValue(SystemTray.ForegroundColorProperty, SystemTrayForegroundColor);
            Style = app.Resources["TransitionPageStyle"] as Style;
            /// 系统状态栏字体颜色未设置时为黑色
            SystemTray.SetForegroundColor(this, SystemTrayForegroundColor ?? System.Windows.Media.Colors.Black);
            ///点击动画效果开启
            SetValue(Microsoft.Phone.Controls.TiltEffect.IsTiltEnabledProperty, true);
            //加张进度条
            Loaded += (_,__) =>{ SystemTray.ProgressIndicator = _progress; };
        }
    }
}
