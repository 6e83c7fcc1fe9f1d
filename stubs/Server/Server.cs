/*
 * The stand-in servers. The ad server (/cpic/) is a plain stand-in, as an ad service is not rebuilt;
 * the app's own server (/service/) is a small working replacement that keeps the feedback it gets.
 * One HttpListener answers the phone's proxied requests by path, whatever host they name, with what
 * it computes from the request and the data files beside it (ads.txt, doctor.txt).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace StandIn
{
    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly string[][] rows;

        /// <summary>
        /// The feedback texts received, in order.
        /// </summary>
        public readonly List<string> Feedback = new List<string>();

        public Server(int port)
        {
            rows = new[] { "ads.txt", "doctor.txt" }.SelectMany(f => File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, f)))
                .Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split('|')).ToArray();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            listener.BeginGetContext(Answer, null);
        }

        public static void Main(string[] args)
        {
            new Server(args.Length > 0 ? int.Parse(args[0]) : 8087);
            Console.WriteLine("listening on port " + (args.Length > 0 ? args[0] : "8087"));
            Thread.Sleep(Timeout.Infinite);
        }

        IEnumerable<string[]> Rows(string kind)
        {
            return rows.Where(r => r[0] == kind);
        }

        void Answer(IAsyncResult ar)
        {
            HttpListenerContext context = listener.EndGetContext(ar);
            listener.BeginGetContext(Answer, null);
            XElement reply = Reply(context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(context.Request.Url.Query));
            if (reply == null)
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                byte[] body = Encoding.UTF8.GetBytes(reply.ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }

        static XElement Result(bool ok)
        {
            return new XElement("resultinfo", new XAttribute("result", ok ? 1 : 0));
        }

        XElement Reply(string path, NameValueCollection q)
        {
            var reply = new XElement("root");
            switch (path)
            {
                case "/cpic/init.aspx":
                    reply.Add(new XElement("display", Rows("display").First()[1]));
                    break;
                case "/cpic/adlist.aspx":
                    // ad|appid|pos|title|icon|downcount|score|isad|filesize|downurl|remark|screenshots
                    int p = int.Parse(q["p"]), size = int.Parse(q["pagesize"]);
                    var ads = Rows("ad").Where(a => q["pos"] == "0" || a[2] == q["pos"]);
                    if (q["order"] == "1") ads = ads.OrderByDescending(a => int.Parse(a[6]));
                    if (q["order"] == "2") ads = ads.OrderByDescending(a => int.Parse(a[5]));
                    var all = ads.ToList();
                    reply.Add(Result(true), all.Skip((p - 1) * size).Take(size).Select(a => new XElement("adinfo",
                        new XAttribute("appid", a[1]), new XAttribute("downcount", a[5]), new XAttribute("score", a[6]),
                        new XElement("icon", a[4]), new XElement("title", a[3]), new XElement("isad", a[7]))));
                    reply.Add(new XElement("page", new XAttribute("isnextpage", p * size < all.Count ? 1 : 0), new XAttribute("p", p)));
                    break;
                case "/cpic/content.aspx":
                    string[] ad = Rows("ad").FirstOrDefault(a => a[1] == q["appid"]);
                    reply.Add(Result(ad != null));
                    if (ad == null) break;
                    reply.Add(new XElement("content", new XElement("icon", ad[4]), new XElement("title", ad[3]), new XElement("score", ad[6]),
                        new XElement("remark", ad[10]), new XElement("filesize", ad[8]), new XElement("downurl", ad[9])));
                    reply.Add(ad[11].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(u => new XElement("imgfile", new XElement("imgurl", u))));
                    break;
                case "/service/useradvise.aspx":
                    string text = q["content"] ?? "";
                    if (text.Length > 0)
                    {
                        lock (Feedback) Feedback.Add(text);
                        Console.WriteLine("feedback: " + text);
                    }
                    reply.Add(Result(text.Length > 0));
                    break;
                case "/service/pylist.aspx":
                    // type|typeid|letter|typename|detail
                    var types = Rows("type").Where(t => t[2] == q["ch"]).ToList();
                    reply.Add(Result(types.Count > 0), types.Select(t => new XElement("type", new XElement("typeid", t[1]), new XElement("typename", t[3]))));
                    break;
                case "/service/detail.aspx":
                    // result|typeid|project|solution
                    string[] type = Rows("type").FirstOrDefault(t => t[1] == q["type"]);
                    reply.Add(Result(type != null));
                    if (type == null) break;
                    reply.Add(new XElement("detail", type[4]), Rows("result").Where(r => r[1] == type[1])
                        .Select(r => new XElement("checkresult", new XElement("project", r[2]), new XElement("solution", r[3]))));
                    break;
                default:
                    return null;
            }
            return reply;
        }
    }
}
