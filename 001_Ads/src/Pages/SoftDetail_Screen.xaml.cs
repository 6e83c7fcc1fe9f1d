/*
 * Shows the screenshots that SoftDetail hands over in Com.obj, one to a pivot item, starting at the
 * one that was picked.
 */
using Microsoft.Phone.Controls;

namespace Ads.Pages
{
    public partial class SoftDetail_Screen : MyPage
    {
        public SoftDetail_Screen()
        {
            InitializeComponent();
            Arg arg = Com.obj as Arg;
            piv.ItemsSource = arg.list;
            piv.SelectedIndex = arg.selectIndex;
        }
    }
}
