/*
 * Base URLs of the app's own service, each ending in "?" so query parameters can follow.
 */
namespace Doctor {
    public class MyCom {

        // 某拼音字母下的检查类型, App.MarkUrl 在后面接上手机参数
        public static readonly string GetPyList = "http://203.0.113.10/service/pylist.aspx?";

        // 某检查类型的解释和检查结果
        public static readonly string GetDetailUrl = "http://203.0.113.10/service/detail.aspx?";

    }
}
