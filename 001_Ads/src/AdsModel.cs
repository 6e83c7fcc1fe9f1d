/*
 * What the ad server returns: one app (AdsModel), one page of apps (AdsModels), and the screenshots
 * that SoftDetail hands to SoftDetail_Screen (Arg). The views bind to AdsModel's properties.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Ads
{
    public class AdsModel
    {
        public string imgUrl { get; set; }
        public string url { get; set; }
        public string title { get; set; }
        public string appid { get; set; }
        public string downcount { get; set; }
        public int scores { get; set; }
        public string isad { get; set; }
        public string text { get; set; }
        public string size { get; set; }
        public List<string> screen { get; set; }
    }

    public class AdsModels
    {
        /// <summary>
        /// Empty, not null, in the reply to a failed request.
        /// </summary>
        public List<AdsModel> list { get; set; } = new List<AdsModel>();
        public string isnextpage { get; set; }
        public int p { get; set; }
    }

    public class Arg
    {
        public List<BitmapImage> list { get; set; }
        public int selectIndex { get; set; }
    }
}
