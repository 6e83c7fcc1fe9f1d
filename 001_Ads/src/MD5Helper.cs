/*
 * The MD5 of a text's UTF-8 bytes, as lowercase hex. The helpers send it as the device's imei.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ads
{
    public class MD5Helper
    {
        public static string GetMd5String(string str)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(str))).ToLower();
        }
    }
}
