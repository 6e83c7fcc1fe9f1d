/*
 * Drives the app through a scripted phone to check startup, the rotating ad banner with its close
 * timer, and the messages shown when the server sends garbage or nothing. Each test starts a fresh
 * phone with Phones.Start, sends text commands through Do and checks recorded message boxes,
 * browser tasks and clipboard writes through Said.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ads;
using Doctor;
using Microsoft.Phone.Shell;
using Xunit;

public class AppTests
{
    const string Apology = "MessageBox: 万分抱歉，发生一些小问题。\n可能网络引起的，请稍后重试。";

    [Fact]
    public void StartsOnMainPageWithTheLettersAndRecommendsOnceAdsInitAllows()
    {
        var phone = Phones.Start();
        Assert.IsType<MainPage>(phone.Page);
        // The 26 items are the letter index, and isListBtnADS turns true once the ad init reply
        // arrives, which adds the recommend button beside feedback.
        Assert.Equal(26, phone.Get<ListBox>("list").Items.Count);
        Assert.Equal(true, App.isListBtnADS);
        Assert.Equal(new[] { "反馈", "推荐" }, phone.Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select(b => b.Text));
    }

    [Fact]
    public void BannerTurnsClosesComesBackAndOpensTheAd()
    {
        var phone = Phones.Start();
        var banner = phone.Get<HomeAD>("ad");
        var canAds = phone.Get<Grid>("canAds");
        var button = phone.Get<Button>("BtnAds");
        Assert.Equal(Visibility.Visible, canAds.Visibility);
        Assert.Equal("http://img.example/2.png", button.Tag);
        // changeTime is in milliseconds while wait takes seconds, so this waits one rotation.
        phone.Do("wait " + banner.changeTime / 1000);
        Assert.Equal("http://img.example/5.png", button.Tag);
        // The browser opens the stats link of the ad now shown, not the first one.
        phone.Do("tap BtnAds");
        Assert.True(phone.Said("WebBrowserTask: http://stats.adserver.example/cpic/downstat.aspx?flatid=2&appid=105"));

        phone.Do("tap GrdClose");
        Assert.Equal(Visibility.Collapsed, canAds.Visibility);
        // closerTime is in minutes: with closerTime 2 the banner is still hidden at 119 seconds
        // and back, fully faded in, at 120.
        phone.Do("wait " + (banner.closerTime * 60 - 1));
        Assert.Equal(Visibility.Collapsed, canAds.Visibility);
        phone.Do("wait 1");
        Assert.Equal(Visibility.Visible, canAds.Visibility);
        Assert.Equal(1, canAds.Opacity);

        var close = phone.Get<Grid>("GrdClose");
        // Both taps are queued before either runs; the second close must neither raise the apology
        // nor keep the banner hidden.
        Dispatcher.UI.BeginInvoke(close.RaiseTap);
        Dispatcher.UI.BeginInvoke(close.RaiseTap);
        phone.Do("wait " + banner.closerTime * 60 * 2);
        Assert.False(phone.Said(Apology));
        Assert.Equal(Visibility.Visible, canAds.Visibility);
    }

    [Fact]
    public void WhatACallbackThrowsShowsTheApology()
    {
        // Every request gets a body that isn't XML, so parsing fails inside the app's response
        // callbacks.
        var listener = new HttpListener();
        listener.Prefixes.Add("http://*:18085/");
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("not xml"));
                context.Response.Close();
            }
        });
        var phone = Phones.Start("http://127.0.0.1:18085");
        listener.Stop();
        Assert.True(phone.Said(Apology));
    }

    [Fact]
    public void WithoutTheServerEachPageShowsItsNetworkMessage()
    {
        // Nothing answers on Down, so the ad init never replies and isListBtnADS stays null.
        var phone = Phones.Start(Phones.Down);
        Assert.Null(App.isListBtnADS);
        Assert.Equal(Visibility.Collapsed, phone.Get<Grid>("canAds").Visibility);

        phone.Do("select list 0");
        Assert.True(phone.Said("MessageBox: 网络错误，请检查网络是否连接好！"));
        phone.Do("back");
        phone.Do("bar 0");
        phone.Do("type txt_content 头疼");
        phone.Do("bar 0");
        Assert.True(phone.Said("MessageBox: 网络错误,请返回"));
        phone.Do("back");

        // Idle(0) lets the page's queued load callbacks run before the message is checked.
        phone.App.RootFrame.Navigate(new Uri("/Ads;component/Pages/Soft.xaml", UriKind.Relative));
        phone.Idle(0);
        Assert.True(phone.Said("MessageBox: 网络无法连接，请重试！"));
        phone.Do("select piv 1");
        Assert.Equal("暂无数据", phone.Get<TextBlock>("s_loading2").Text);

        phone.App.RootFrame.Navigate(new Uri("/Ads;component/Pages/SoftDetail.xaml?appid=109", UriKind.Relative));
        phone.Idle(0);
        Assert.Equal("网络错误,请返回", phone.Get<TextBlock>("s_loading1").Text);
        Assert.Equal("网络错误,请返回", phone.Get<TextBlock>("s_loading2").Text);
    }
}
