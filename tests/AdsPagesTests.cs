/*
 * Drives the soft list, detail and screenshot pages with phone.Do commands and checks list
 * contents, texts, star images and recorded tasks; the third test switches the server by replacing
 * WebRequest.DefaultWebProxy.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Ads;
using Ads.Pages;
using Microsoft.Phone.Controls;
using Xunit;

public class AdsPagesTests
{
    static int IndexOf(ListBox list, string appid)
    {
        // Gives -1 when the appid is not in the list.
        return list.Items.Cast<AdsModel>().ToList().FindIndex(a => a.appid == appid);
    }

    [Fact]
    public void SoftLoadsTheFirstListPageByPageAndTheSecondWhenShown()
    {
        var phone = Phones.Start();
        phone.Do("bar 1");
        var list = phone.Get<ListBox>("list");
        Assert.Equal(20, list.Items.Count);
        phone.Do("scroll list");
        Assert.Equal(22, list.Items.Cast<AdsModel>().Select(a => a.appid).Distinct().Count());
        // The scroll adds page 2, for 22 distinct ads with none repeated; the next scroll adds
        // nothing because no page follows.
        Assert.Equal(22, list.Items.Count);
        phone.Do("scroll list");
        Assert.Equal(22, list.Items.Count);

        var list2 = (ListBox)phone.Page.FindName("list2");
        Assert.Empty(list2.Items);
        phone.Do("select piv 1");
        Assert.Equal(20, list2.Items.Count);
        Assert.Equal(Visibility.Collapsed, phone.Get<TextBlock>("s_loading2").Visibility);
    }

    [Fact]
    public void SoftShownEarlyKeepsEachCategoryInItsList()
    {
        var phone = Phones.Start();
        phone.App.RootFrame.Navigate(new Uri("/Ads;component/Pages/Soft.xaml", UriKind.Relative));
        // Queued behind the navigation, so the second pivot item is selected within the same Idle
        // as the page's first load; each reply must still land in its own list.
        Dispatcher.UI.BeginInvoke(() => ((Pivot)phone.Page.FindName("piv")).SelectedIndex = 1);
        phone.Idle(0);
        var list = phone.Get<ListBox>("list").Items.Cast<AdsModel>().Select(a => a.appid);
        var list2 = phone.Get<ListBox>("list2").Items.Cast<AdsModel>().Select(a => a.appid);
        Assert.Equal(20, list.Count());
        Assert.Equal(20, list2.Count());
        Assert.NotEqual(list, list2);
    }

    [Fact]
    public void SoftStopsAskingAfterAnEmptyReply()
    {
        var phone = Phones.Start();
        void Server(string server) => WebRequest.DefaultWebProxy = new WebProxy(server);
        string failed = "MessageBox: 网络无法连接，请重试！";
        Server(Phones.Down);
        phone.Do("bar 1");
        Server(Phones.Up);
        phone.Do("select piv 1");
        Assert.Empty(phone.Get<ListBox>("list").Items);
        Assert.Equal(20, phone.Get<ListBox>("list2").Items.Count);

        Server(Phones.Down);
        phone.Do("scroll list2");
        // Two failure messages: the first load while down and this scroll of list2.
        Assert.Equal(2, phone.Records.Count(r => r == failed));
        Server(Phones.Up);
        phone.Do("back");
        phone.Do("bar 1");
        Server(Phones.Down);
        phone.Do("scroll list");
        Server(Phones.Up);
        // The third comes from scrolling the newly opened page's list while down; its first 20,
        // loaded while up, stay.
        Assert.Equal(3, phone.Records.Count(r => r == failed));
        Assert.Equal(20, phone.Get<ListBox>("list").Items.Count);
    }

    [Fact]
    public void SoftDetailShowsTheAppAndDownloadsIt()
    {
        var phone = Phones.Start();
        phone.Do("bar 1");
        phone.Do("select list " + IndexOf(phone.Get<ListBox>("list"), "109"));
        Assert.IsType<SoftDetail>(phone.Page);
        Assert.Equal("计算器", phone.Get<TextBlock>("s_title").Text);
        Assert.Equal("计算器 \n第9版", phone.Get<TextBlock>("s_desc").Text);
        Assert.Equal("16.5MB", phone.Get<TextBlock>("s_size").Text);
        Assert.Equal("3分", phone.Get<TextBlock>("s_sores").Text);
        // A score of 3 gives three Star and two Star-g images.
        Assert.Equal(new[] { "Star", "Star", "Star", "Star-g", "Star-g" },
            new[] { "s1", "s2", "s3", "s4", "s5" }.Select(s => ((BitmapImage)phone.Get<Image>(s).Source).UriSource.OriginalString.Split('/').Last().Replace(".png", "")));
        Assert.Equal(2, phone.Get<ListBox>("list").Items.Count);
        phone.Do("bar 0");
        // The url of 109 is a marketplace id, so the download opens the marketplace task; the http
        // url of 104 later opens the browser instead.
        Assert.True(phone.Said("MarketplaceDetailTask: ae2eb154-7f15-4524-b4b9-b5df9e7769b1"));

        phone.Do("select list 1");
        var screen = (Pivot)phone.Page.FindName("piv");
        Assert.IsType<SoftDetail_Screen>(phone.Page);
        Assert.Equal(1, screen.SelectedIndex);
        // Row 1 opens the screenshot page on pivot index 1, the second screenshot.
        Assert.Equal("http://img.example/9b.png", ((BitmapImage)screen.SelectedItem).UriSource.OriginalString);

        phone.Do("back");
        phone.Do("back");
        phone.Do("select list " + IndexOf(phone.Get<ListBox>("list"), "104"));
        // App 104 has no screenshots, so the placeholder text shows.
        Assert.Equal("暂无截图", phone.Get<TextBlock>("s_loading2").Text);
        phone.Do("bar 0");
        Assert.True(phone.Said("WebBrowserTask: http://app.example/4"));
    }
}
