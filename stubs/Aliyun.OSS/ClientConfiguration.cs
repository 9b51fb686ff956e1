// 阿里云 OSS .NET SDK 的替身（stand-in）：只含 ZAliyunTool 调用的成员。

namespace Aliyun.OSS.Common
{
    /// <summary>
    /// 客户端配置：代理与超时
    /// </summary>
    public class ClientConfiguration
    {
        public string ProxyHost
        {
            get;
            set;
        }

        public int ProxyPort
        {
            get;
            set;
        }

        public string ProxyUserName
        {
            get;
            set;
        }

        public string ProxyPassword
        {
            get;
            set;
        }

        public string ProxyDomain
        {
            get;
            set;
        }

        /// <summary>
        /// 超时时间（毫秒），-1 表示不超时
        /// </summary>
        public int ConnectionTimeout
        {
            get;
            set;
        } = -1;
    }
}
