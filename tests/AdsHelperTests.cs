/*
 * Checks the ads helper's requests and the replies its events deliver: each test starts a phone,
 * hooks an event on App.ads, makes the call and asserts on what the handler got after
 * phone.Idle(0).
 */
using System.Linq;
using Ads;
using Doctor;
using Xunit;

public class AdsHelperTests
{
    [Fact]
    public void AdsInitRaisesOnInitRequestWhenDisplayIs1()
    {
        var phone = Phones.Start();
        bool raised = false;
        App.ads.OnInitRequest += () => raised = true;
        App.ads.AdsInit();
        phone.Idle(0);
        Assert.True(raised);
    }

    [Fact]
    public void GetAdsReturnsThePageAskedForInItsOrder()
    {
        var phone = Phones.Start();
        AdsModels reply = null;
        App.ads.OnGetAdsRequest += ads => reply = ads;
        App.ads.GetAds(0, 1, 2);
        phone.Idle(0);
        // The first page holds 20 ads, sorted by download count from most to least, and its flag
        // says a next page exists; the next call gets page 2 with the remaining 2 and flag "0".
        Assert.Equal(20, reply.list.Count);
        Assert.Equal("1", reply.isnextpage);
        Assert.Equal(1, reply.p);
        var counts = reply.list.Select(a => int.Parse(a.downcount)).ToList();
        Assert.Equal(counts.OrderByDescending(c => c), counts);

        App.ads.GetAds(0, 2, 1);
        phone.Idle(0);
        Assert.Equal(2, reply.list.Count);
        Assert.Equal("0", reply.isnextpage);
        Assert.Equal(2, reply.p);
    }

    [Theory]
    [InlineData("109", "ae2eb154-7f15-4524-b4b9-b5df9e7769b1", 2)]
    [InlineData("101", "http://app.example/1", 2)]
    [InlineData("102", "http://stats.adserver.example/cpic/downstat.aspx?appid=102", 1)]
    public void GetDetailFillsTheModelAndItsDownloadUrl(string appid, string url, int screenshots)
    {
        var phone = Phones.Start();
        AdsModel reply = null;
        App.ads.OnGetAdDetailRequest += ad => reply = ad;
        App.ads.GetDetail(appid);
        phone.Idle(0);
        Assert.Equal(url, reply.url);
        Assert.Equal(screenshots, reply.screen.Count);
        // The image name is the appid less 100: 109 gives 9.png.
        Assert.Equal("http://img.example/" + (int.Parse(appid) - 100) + ".png", reply.imgUrl);
    }

    [Fact]
    public void WithoutTheServerThePagesGetTheErrorValues()
    {
        var phone = Phones.Start(Phones.Down);
        AdsModels list = null;
        AdsModel detail = new AdsModel();
        App.ads.OnGetAdsRequest += ads => list = ads;
        App.ads.OnGetAdDetailRequest += ad => detail = ad;
        // Cleared so that only the two failed requests count, one message each; the detail handler
        // replaces the prepared model with null.
        phone.Records.Clear();
        App.ads.GetAds(0, 1, 1);
        App.ads.GetDetail("109");
        phone.Idle(0);
        Assert.Empty(list.list);
        Assert.Null(detail);
        Assert.Equal(2, phone.Records.Count(r => r == "MessageBox: 网络无法连接，请重试！"));
    }
}
