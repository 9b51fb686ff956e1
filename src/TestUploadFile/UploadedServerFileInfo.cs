/*
 * These are serializable records of upload state. UploadedServerFileInfo holds the names, full
 * path and modification time of a file already on the server. UploadedUploadPartFile tracks a
 * multipart upload by its server file name, upload id and part count, and keeps a list of
 * PartETagInfo entries, one ETag and part number per part.
 */
using System;
using System.Collections.Generic;

namespace ZAliyunTool
{
    /// <summary>
    /// 已经上传完成的服务器文件信息
    /// </summary>
    [Serializable]
    public class UploadedServerFileInfo
    {
        /// <summary>
        /// 站点文件名称
        /// </summary>
        public string PurenessServerFileName
        {
            get;
            set;
        }

        /// <summary>
        /// 远程服务器文件名
        /// </summary>
        public string ServerFileName
        {
            get;
            set;
        }

        /// <summary>
        /// 远程文件名
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// 远程文件名,包含路径
        /// </summary>
        public string FileFullName
        {
            get;
            set;
        }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime UpdateTime
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 已经上传的文件
    /// </summary>
    [Serializable]
    public class UploadedUploadPartFile
    {
        /// <summary>
        /// 服务器端文件名
        /// </summary>
        public string ServerFileName
        {
            get;
            set;
        }

        /// <summary>
        /// 上传id
        /// </summary>
        public string UploadId
        {
            get;
            set;
        }

        /// <summary>
        /// 子部件个数
        /// </summary>
        public int PartNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty list, so tags can be added to a new instance without assigning
        /// PartETags first.
        /// </summary>
        private List<PartETagInfo> partETags=new List<PartETagInfo> ();

        /// <summary>
        /// The getter returns the stored list itself, so adding through it changes this object. The
        /// setter replaces that list with the caller's.
        /// </summary>
        public List<PartETagInfo> PartETags
        {
            get
            {
                return partETags;
            }
            set
            {
                partETags = value;
            }
        }
    }
}
