/*
 * Walks the medical pages: a letter lists its check types or a tip, a check type shows its
 * explanation and results, and feedback text is checked before it is sent.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Doctor.Pages;
using Microsoft.Phone.Shell;
using Xunit;

public class DoctorPagesTests
{
    [Fact]
    public void ALetterListsItsCheckTypesOrShowsTheTip()
    {
        var phone = Phones.Start();
        // Index 23 is X, counting A as 0, while index 2 has no check types and shows the tip.
        phone.Do("select list 23");
        Assert.Equal("X", phone.Get<TextBlock>("PageTitle").Text);
        Assert.Equal(new[] { "血红蛋白", "血小板计数" }, phone.Get<ListBox>("listbox").Items.Cast<Doctor.IndexBtn>().Select(b => b.Text));
        Assert.Equal(Visibility.Collapsed, phone.Get<TextBlock>("tishi").Visibility);
        phone.Do("back");
        phone.Do("select list 2");
        var tishi = phone.Get<TextBlock>("tishi");
        Assert.Equal(Visibility.Visible, tishi.Visibility);
        Assert.Equal(1, tishi.Opacity);
    }

    [Fact]
    public void ResultShowsTheExplanationAndResultsAndCopiesOne()
    {
        var phone = Phones.Start();
        phone.Do("select list 1");
        phone.Do("select listbox 0");
        Assert.IsType<Result>(phone.Page);
        Assert.Equal("白细胞计数", phone.Get<TextBlock>("PageTitle").Text);
        Assert.StartsWith("白细胞计数反映机体的免疫状态", phone.Get<TextBlock>("detail").Text);
        Assert.Equal(2, phone.Get<ListBox>("listbox").Items.Count);
        // Holding a result copies its title and text joined by CRLF.
        phone.Do("hold listbox 1 0");
        Assert.True(phone.Said("Clipboard: 白细胞降低\r\n可见于病毒感染、药物影响，建议复查血常规。"));
        Assert.Equal("复制成功！", SystemTray.ProgressIndicator.Text);
    }

    [Fact]
    public void FeedbackRefusesEmptyAndLongTextsAndSendsAGoodOne()
    {
        var phone = Phones.Start();
        phone.Do("bar 0");
        phone.Do("bar 0");
        Assert.True(phone.Said("MessageBox: 温馨提示:请填写反馈内容!"));
        // Exactly 100 characters is already refused, so accepted text stays below 100.
        phone.Do("type txt_content " + new string('长', 100));
        phone.Do("bar 0");
        Assert.True(phone.Said("MessageBox: 温馨提示:请简洁填写,100字以内"));
        Assert.IsType<Feedback>(phone.Page);
        // The ampersand, question mark and percent sign must reach the server unchanged, so they
        // have to be escaped in the request.
        phone.Do("type txt_content 头疼 & 发烧? 100%");
        phone.Do("bar 0");
        Assert.Equal("头疼 & 发烧? 100%", Phones.Server.Feedback.Last());
        Assert.True(phone.Said("MessageBox: 反馈成功!"));
        Assert.IsType<Doctor.MainPage>(phone.Page);
    }
}
