/*
 * Sets up the application: it hooks a global crash handler, builds the phone frame, creates one
 * shared AdsHelper from the static keys, and passes the app instance and that helper to MyPage for
 * every page to use. It also sets the theme colour in Com. MarkUrl adds the device and app keys to
 * the request URLs the pages build, and Feedback reads the same keys through App.ads. The root
 * frame becomes the visible root only after its first navigation, so the splash screen stays up
 * until then.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Ads;

namespace Doctor {
    public partial class App : Application {

        /// <summary>
        /// Sent as the appid parameter of the Feedback request and passed to the AdsHelper built in
        /// the constructor.
        /// </summary>
        public static readonly string Appid = "YOUR_APP_ID";

        public static readonly string softvs = "1";

        /// <summary>
        /// Passed to AdsHelper, appended by MarkUrl, and sent by Feedback under the parameter name
        /// changekey.
        /// </summary>
        public static readonly string channelkey = "YOUR_CHANNEL_KEY";

        public static readonly string keyvalue = "YOUR_KEY_VALUE";

        public static readonly string softid = "YOUR_SOFT_ID";

        public static object obj = null;

        public static bool? isListBtnADS = null;

        /// <summary>
        /// Set once in the constructor and shared with pages through MyPage.MyAds; Feedback reads
        /// its device fields to build its URL.
        /// </summary>
        public static AdsHelper ads;

        // 获取电话框架的快捷方式
        public PhoneApplicationFrame RootFrame {
            get;
            private set;
        }

        // 构造函数
        public App() {
            // 全局未处理的异常处理程序.
            UnhandledException += Application_UnhandledException;

            // 标准 Silverlight 初始化
            InitializeComponent();

            // Phone-specific 初始化
            InitializePhoneApplication();

            // 如果应用程序在运行，则显示图形分析信息
            // 请注意，禁用应用程序/框架速率计数器不会禁用
            // 调试器或是 Visual Studio 信息板中显示平分析信息。
            if (Debugger.IsAttached) {
                // 显示当前帧速率计数器
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // 防止将某应用程序空闲检测（锁定屏幕）
                // 可以再该应用程序上启动或计划用户空闲
                // 检测模式。
                // 指数: 用于禁用应用程序空闲检测的 UserIdleDetectionMode
                // 确保您的应用程序逆行适当的设置，
                // 关闭用户空闲检测模式。
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

            //初始化广告系统
            ads = new AdsHelper(Appid, channelkey, softid, softvs, keyvalue);
            // Runs after ads is built, so pages get a non-null helper through MyPage.
            MyPage.app = this;
            MyPage.MyAds = ads;
            //设定风格色
            Com.color = Com.HtmlToColor("#FF019E7B");
        }

        /// <summary>
        /// Appends device and app parameters with no leading separator, so the caller must pass a
        /// URL that already ends in "?" or "&amp;"; for example "list.aspx?" becomes
        /// "list.aspx?phonename=...&amp;network=". The result ends with an empty network value, and
        /// callers append further parameters that start with "&amp;".
        /// </summary>
        public static string MarkUrl(string url) {
            url += "phonename=" + DeviceExtendedProperties.GetValue("DeviceName").ToString();
            url += "&phonevsno=" + "WindowsPhone";
            url += "&phonevs=" + DeviceExtendedProperties.GetValue("DeviceName").ToString();
            url += "&keyvalue=" + keyvalue;
            // The DeviceUniqueId bytes become hyphen-separated hex, such as "0A-1B-...", and only
            // the MD5 of that text is sent as imei.
            url += "&imei=" + MD5Helper.GetMd5String(BitConverter.ToString(((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"))));
            url += "&downclassid=0";
            url += "&downinfoid=0";
            url += "&channelkey=" + channelkey;
            url += "&softvs=" + softvs;
            url += "&network=";
            return url;
        }

        // 应用程序启动(例如，从“开始”菜单启动)时执行的代码
        // 此代码在重新激活应用程序时不执行
        private void Application_Launching(object sender, LaunchingEventArgs e) {
        }

        // 应用程序激活(已被置于前台)时执行的代码
        // 此代码在首次启动应用程序时不执行
        private void Application_Activated(object sender, ActivatedEventArgs e) {
        }

        // 应用程序停用(发送到后台)时执行的代码
        // 此代码在应用程序关闭时不执行
        private void Application_Deactivated(object sender, DeactivatedEventArgs e) {
        }

        // 应用程序关闭(例如，用户点击“后退”)时执行的代码
        // 此代码在应用程序停用时不执行
        private void Application_Closing(object sender, ClosingEventArgs e) {
        }

        // 导航失败时执行的代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e) {
            if (Debugger.IsAttached) {
                // 导航已失败；中断到调试器
                Debugger.Break();
            }
        }

        // 出现未处理的异常时执行的代码
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e) {
            // Under a debugger the exception is left unhandled after the break, so the app still
            // crashes. Otherwise it is marked handled, the app keeps running, and the user sees a
            // generic retry message.
            if (Debugger.IsAttached) {
                // 出现未处理的异常；中断到调试器
                Debugger.Break();
                return;
            }
            e.Handled = true;
            MessageBox.Show("万分抱歉，发生一些小问题。\n可能网络引起的，请稍后重试。");
        }

        #region Phone application initialization

        // 避免双重初始化
        private bool phoneApplicationInitialized = false;

        // 不要向此方法添加任何其他代码
        private void InitializePhoneApplication() {
            if (phoneApplicationInitialized)
                return;

            // 创建框架但先不将它设置为 RootVisual; 这允许
            // 初始屏幕可持续进行呈现。
            RootFrame = new TransitionFrame();
            // The handler removes itself after the first navigation, so RootVisual is set only
            // once.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航失败
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 确保没有重复初始化
            phoneApplicationInitialized = true;
        }

        // 不要向此方法添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e) {
            // 设置要呈现的根视觉对象
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 移除此处理程序，因为它不再需要
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
