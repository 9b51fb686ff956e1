// 阿里云 OSS .NET SDK 的替身（stand-in）：只含 ZAliyunTool 调用的成员。
using System;
using System.IO;
using System.Net;
using Aliyun.OSS.Common;
using Aliyun.OSS.Util;

namespace Aliyun.OSS
{
    /// <summary>
    /// 对象的 HTTP 头
    /// </summary>
    public class ObjectMetadata
    {
        public string CacheControl
        {
            get;
            set;
        }

        public string ContentType
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 上传结果
    /// </summary>
    public class PutObjectResult
    {
        public string ETag
        {
            get;
            set;
        }
    }

    /// <summary>
    /// OSS 客户端
    /// </summary>
    public class OssClient
    {
        private readonly Uri endpoint;

        private readonly ClientConfiguration configuration;

        /// <summary>
        /// Only the endpoint and configuration are kept. The access key id and secret are ignored,
        /// so this stub sends unsigned requests, unlike the SDK, which signs each request with
        /// them.
        /// </summary>
        public OssClient(Uri endpoint, string accessKeyId, string accessKeySecret, ClientConfiguration configuration)
        {
            this.endpoint = endpoint;
            this.configuration = configuration;
        }

        /// <summary>
        /// 以一次 HTTP PUT 上传对象，应答不是 2xx 时抛出异常
        /// </summary>
        public PutObjectResult PutObject(string bucketName, string key, Stream content, ObjectMetadata metadata)
        {
            var body = new MemoryStream();
            content.CopyTo(body);
            var request = (HttpWebRequest)WebRequest.Create(ObjectAddress.Build(endpoint, bucketName, key));
            request.Method = "PUT";
            request.AllowAutoRedirect = false;
            request.ContentType = metadata.ContentType;
            request.Headers[HttpRequestHeader.CacheControl] = metadata.CacheControl;
            request.Timeout = configuration.ConnectionTimeout;
            request.ReadWriteTimeout = configuration.ConnectionTimeout;
            if (!string.IsNullOrEmpty(configuration.ProxyHost))
            {
                request.Proxy = new WebProxy(configuration.ProxyHost, configuration.ProxyPort)
                {
                    Credentials = new NetworkCredential(configuration.ProxyUserName, configuration.ProxyPassword, configuration.ProxyDomain)
                };
            }
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                body.WriteTo(stream);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // Failed replies surface as WebException in this stub, whereas the SDK throws
                // OssException.
                if ((int)response.StatusCode / 100 != 2)
                {
                    throw new WebException("OSS 应答 " + (int)response.StatusCode);
                }
                return new PutObjectResult
                {
                    ETag = response.Headers["ETag"]
                };
            }
        }
    }
}
