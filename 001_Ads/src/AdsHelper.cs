/*
 * Wraps an ad service's three HTTP endpoints for a Windows Phone app. The constructor gathers
 * device identity and app keys into fields, and AdsInit, GetAds and GetDetail each format those
 * fields into a query URL, fetch XML asynchronously with a WebClient and report back through an
 * event. Callers subscribe to OnInitRequest, OnGetAdsRequest or OnGetAdDetailRequest before
 * calling the matching method, because results arrive only in the download callback. Two
 * reflection helpers read and remove the handlers attached to OnGetAdsRequest.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Windows;
using System.Linq;
using Microsoft.Phone.Info;
using System.Windows.Resources;

namespace Ads
{

    public class AdsHelper
    {
        #region 变量

        /// <summary>
        /// Static, so one value is shared by every AdsHelper instance; GetDetail sends it as the
        /// isad query parameter.
        /// </summary>
        public static string isad = "";//是否是广告

        public int downclassid = 0;//类型ID,详细查看后台手机编辑里面的手机软件类型ID
        public int downinfoid = 0;//软件ID,下载类型为9

        public string phonename = "";//手机具体型号, eg: iPhone: 6.3.1
        public string phonevs = "WindowsPhone";//手机系统型号
        public string phonevsno = "";//手机系统型号版本，eg: Windows phone
        public string keyvalue = "";//手机密码

        public string imei = "";//手机的唯一标识, eg:1(小于100)

        public string channelkey = "";//网站内容命名空间,由上邮件告之

        public string softvs = "";//应用软件版本, eg: 4.4.5(1.0以上格式)
        public string network = "mobile";//网络
        public string softid = "";//应用软件ID,由上邮件告之
        public string flatid = "2";//推荐方式
        //==================数据获取=============//
        public int p = 1;//当前信息列表的页数
        /// <summary>
        /// Sent as pagesize by GetAds.
        /// </summary>
        public int pagesize = 20;//信息列表显示的数量 最大号20
        /// <summary>
        /// Sent as total by GetAds.
        /// </summary>
        public string total = "";//客戸端已经获取的条数
        public string order = "2";//排序方式
        public string pos = "1";//位置 最大的21
        public string appid = "";//广告指定序列ID
        //==================数据获取=============//

        #endregion

        //软件初始化要求代理
        public delegate void InitRequest();
        /// <summary>
        /// Raised by AdsInit only when the init response holds a display element whose value is
        /// "1".
        /// </summary>
        public event InitRequest OnInitRequest;

        //返回列表
        public delegate void GetAdsRequest(AdsModels ads);
        /// <summary>
        /// GetAds raises this with one of three results: an empty AdsModels on a network error,
        /// null when resultinfo's result is not "1", or a filled AdsModels on success.
        /// </summary>
        public event GetAdsRequest OnGetAdsRequest;

        //返回内容
        public delegate void GetAdsDetail(AdsModel ad);
        /// <summary>
        /// GetDetail raises this with null on a network error or a non-"1" result, otherwise with
        /// the parsed AdsModel.
        /// </summary>
        public event GetAdsDetail OnGetAdDetailRequest;

        /// <summary>
        /// Reads the device name, unique ID and OS version, so it needs the platform's device
        /// properties.
        /// </summary>
        public AdsHelper(string _appid,string _channelkey, string _softid, string _softvs,string _keyvalue) {
            appid = _appid;
            channelkey = _channelkey;
            // BitConverter.ToString turns the raw ID bytes into hyphen-separated hex, such as
            // "0A-1B-…", and that text is passed to MD5Helper.GetMd5String to give imei.
            this.imei = MD5Helper.GetMd5String(BitConverter.ToString((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId")));
            softid = _softid;
            this.phonename = DeviceExtendedProperties.GetValue("DeviceName").ToString();
            this.phonevsno = Environment.OSVersion.Version.ToString();
            softvs = _softvs;
            keyvalue = _keyvalue;

        }

        //软件初始化
        public void AdsInit()
        {
            string url = string.Format("http://203.0.113.10/cpic/init.aspx?phonename={0}&phonevs={1}&phonevsno={2}&keyvalue={3}&imei={4}&downclassid={5}&downinfoid={6}&channelkey={7}&softvs={8}&network={9}&softid={10}&flatid={11}", phonename, phonevs, phonevsno, keyvalue, imei, downclassid, downinfoid, channelkey, softvs, network, softid, flatid);
            WebClient w = new WebClient();


            // The handler is attached before OpenReadAsync, so the completion is not missed.
            w.OpenReadCompleted += (s, e) =>
                {
                    if (e.Error != null)
                    {
                        // On a download error no event is raised, so subscribers hear nothing from
                        // a failed init.
                        return;
                    }

                    using (Stream stream = e.Result)
                    {
                        XElement xdoc = XElement.Load(stream);

                        IEnumerable<XElement> els = from el in xdoc.Elements("display")
                                                    select el;
                        // Walks the root's display children; the first one equal to "1" raises the
                        // event and the loop stops, so it fires at most once per call.
                        foreach (XElement el in els)
                        {
                            //state
                            if (el.Value == "1")
                            {
                                OnInitRequest();
                                break;
                            }
                        }
                    }
                };

            // The WebClient is passed as user state, but the handler does not read e.UserState.
            w.OpenReadAsync(new Uri(url), w);

        }

        //获取广告列表
        public void GetAds(int _pos,int _p,int _order)
        {          
            string url = string.Format("http://203.0.113.10/cpic/adlist.aspx?phonename={0}&phonevs={1}&phonevsno={2}&keyvalue={3}&imei={4}&downclassid={5}&downinfoid={6}&channelkey={7}&softvs={8}&network={9}&p={10}&pagesize={11}&total={12}&order={13}&pos={14}&softid={15}&flatid={16}",
                phonename, phonevs, phonevsno, keyvalue, imei, downclassid, downinfoid, channelkey, softvs, network,
                _p, pagesize, total, _order, _pos, softid,flatid);
            WebClient w = new WebClient();
            w.OpenReadCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    // The message is passed to Com.msg only for position 0; every failed call
                    // still raises the event with an empty model.
                    if (_pos == 0) { Com.msg("网络无法连接，请重试！"); }                    
                    OnGetAdsRequest(new AdsModels());
                    return;
                }

                using (Stream stream = e.Result)
                {
                    XElement xdoc = XElement.Load(stream);
                    
                    IEnumerable<XElement> els = from el in xdoc.Elements("resultinfo")
                                                select el;
                    // Because of the break at the end, only the first resultinfo element decides
                    // the outcome.
                    foreach (XElement el in els)
                    {
                        //state
                        if (el.Attribute("result").Value =="1")
                        {
                            // adinfo elements are read from the root, beside resultinfo, not from
                            // inside it.
                            IEnumerable<XElement> info = from e2 in xdoc.Elements("adinfo")
                                                        select e2;

                            List<AdsModel> ads = new List<AdsModel>();
                            foreach (XElement adinfo in info)
                            {
                                // Each adinfo needs icon, title and isad children and appid,
                                // downcount and score attributes; a missing one makes .Value throw
                                // NullReferenceException, and a non-numeric score makes
                                // Convert.ToInt32 throw FormatException.
                                ads.Add(new AdsModel()
                                {
                                    imgUrl = adinfo.Element("icon").Value,
                                    url = "http://stats.adserver.example/cpic/downstat.aspx?flatid=2&appid=" + adinfo.Attribute("appid").Value,
                                    title = adinfo.Element("title").Value,
                                    appid = adinfo.Attribute("appid").Value,
                                    downcount = adinfo.Attribute("downcount").Value,
                                    scores = Convert.ToInt32(adinfo.Attribute("score").Value),
                                    isad = adinfo.Element("isad").Value
                                });
                            }

                            AdsModels models = new AdsModels();
                            models.list = ads;



                            IEnumerable<XElement> pages = from el2 in xdoc.Elements("page")
                                                     select el2;
                            
                            // If there are several page elements the last one wins; with none,
                            // isnextpage and p keep their AdsModels defaults.
                            foreach (XElement page in pages)
                            {
                                models.isnextpage = page.Attribute("isnextpage").Value;
                                models.p = Convert.ToInt32(page.Attribute("p").Value);
                            }

                            if (OnGetAdsRequest != null)
                            {
                                OnGetAdsRequest(models);
                            }



                        }
                        else
                        {
                            OnGetAdsRequest(null);
                        }
                        break;
                    }
                }
            };

            w.OpenReadAsync(new Uri(url), w);
        }

        //获取广告内容
        public void GetDetail(string _appid)
        {
            //?phonename=""&phonevs=""&phonevsno=""&keyvalue=""&imei=""&downclassid=""&downinfoid=""&channelkey=""&softvs=""&network=""&isad="0"&flatid="2"&appid=""
            string url = string.Format("http://book.adserver.example/cpic/content.aspx?phonename={0}&phonevs={1}&phonevsno={2}&keyvalue={3}&imei={4}&downclassid={5}&downinfoid={6}&channelkey={7}&softvs={8}&network={9}&isad={10}&flatid={11}&appid={12}",
                phonename, phonevs, phonevsno, keyvalue, imei, downclassid, downinfoid, channelkey, softvs, network, isad, flatid, _appid);
            WebClient w = new WebClient();
            w.OpenReadCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    Com.msg("网络无法连接，请重试！");
                    OnGetAdDetailRequest(null);
                    return;
                }

                using (Stream stream = e.Result)
                {
                    XElement xdoc = XElement.Load(stream);

                    IEnumerable<XElement> els = from el in xdoc.Elements("resultinfo")
                                                select el;

                    foreach (XElement el in els)
                    {
                        //state
                        if (el.Attribute("result").Value == "1")
                        {
                            // Starts empty and is filled from the content elements.
                            AdsModel ad = new AdsModel();


                            IEnumerable<XElement> content = from e3 in xdoc.Elements("content")
                                                         select e3;
                            // Every content element overwrites the same fields, so the last one
                            // wins.
                            foreach (XElement info in content)
                            {
                                ad.imgUrl = info.Element("icon").Value;
                                ad.title = info.Element("title").Value;
                                ad.scores = Convert.ToInt32(info.Element("score").Value);
                                ad.text = info.Element("remark").Value;
                                ad.size = info.Element("filesize").Value;

                                string d_url = info.Element("downurl").Value;
                                // Keeps downurl as given when it is a 36-character string with a
                                // hyphen at index 8, the shape of a GUID, or when it has no
                                // ".xap". Any other value, such as ".../game.xap", is replaced by
                                // the statistics URL built from _appid.
                                if ((d_url.Length == 36 && d_url.Substring(8, 1) == "-") || d_url.IndexOf(".xap") == -1)
                                {
                                    ad.url = d_url;
                                }else
                                {
                                    ad.url = "http://stats.adserver.example/cpic/downstat.aspx?appid="+_appid;
                                }
                                

                            }
                            
                            IEnumerable<XElement> img = from el2 in xdoc.Elements("imgfile")
                                                         select el2;

                            // Screenshot URLs come from the root's imgfile elements; with none,
                            // screen is an empty list, not null.
                            List<String> imgs = new List<string>();
                            foreach (XElement imgfile in img)
                            {
                                imgs.Add(imgfile.Element("imgurl").Value);
                            }

                            ad.screen = imgs;

                            // On success the event is raised and the loop ends after the first
                            // resultinfo.
                            OnGetAdDetailRequest(ad);
                            break;

                        }else
                        {
                            OnGetAdDetailRequest(null);
                        }
                        break;
                    }

                }
            };

            w.OpenReadAsync(new Uri(url), w);
        }

        //类似jquery off() 反射
        private static void RemoveEvent<T>(T c, string name)
        {
            // The name argument is not read; this always works on OnGetAdsRequest, detaching each
            // handler in its invocation list through the public event on type T.
            Delegate[] delegateArray = GetObjectEventList(c, "OnGetAdsRequest");
            foreach (Delegate delegateMethod in delegateArray)
            {
                typeof(T).GetEvent("OnGetAdsRequest").RemoveEventHandler(c, delegateMethod);
            }
        }
        /// <summary>
        /// Finds a field by name, whether static or instance, public or not. A field-like event
        /// such as OnGetAdsRequest keeps its delegate in a field of the same name, so the lookup
        /// returns its current handlers.
        /// </summary>
        public static Delegate[] GetObjectEventList(object p_Object, string p_EventName)
        {
            FieldInfo _Field = p_Object.GetType().GetField(p_EventName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            // Returns null when no field has that name.
            if (_Field == null)
                return null;
            object _FieldValue = _Field.GetValue(p_Object);
            // A field-like event with no subscribers holds null, so this also returns null in that
            // case.
            if (_FieldValue != null && (_FieldValue is Delegate))
            {
                Delegate _Delegate = (Delegate)_FieldValue;
                // For a multicast delegate with two handlers this gives a two-element array, in
                // the order they were added.
                return _Delegate.GetInvocationList();
            }
            return null;
        }
    }
}
