// 阿里云 OSS .NET SDK 的替身（stand-in）：只含 ZAliyunTool 调用的成员。
using System;
using System.Linq;

namespace Aliyun.OSS.Util
{
    /// <summary>
    /// 生成对象的请求地址
    /// </summary>
    public static class ObjectAddress
    {
        /// <summary>
        /// 返回 &lt;endpoint&gt;/&lt;bucket&gt;/&lt;key&gt;，key 的每一段都经过转义
        /// </summary>
        public static Uri Build(Uri endpoint, string bucketName, string key)
        {
            var path = string.Join("/", key.Split('/').Select(Uri.EscapeDataString));
            return new Uri(endpoint, "/" + Uri.EscapeDataString(bucketName) + "/" + path);
        }
    }
}
