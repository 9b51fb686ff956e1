/*
 * Holds a local file's FileInfo together with its server file name and site file name. Unlike the
 * other records, it is not marked Serializable.
 */
using System.IO;

namespace ZAliyunTool
{
    public class UploadFileInfo
    {
        /// <summary>
        /// 服务器文件名称
        /// </summary>
        public string ServerFileName
        {
            get;
            set;
        }

        /// <summary>
        /// 站点文件名称
        /// </summary>
        public string PurenessServerFileName
        {
            get;
            set;
        }

        /// <summary>
        /// 文件信息
        /// </summary>
        public FileInfo FileInfo
        {
            get;
            set;
        }
    }
}
