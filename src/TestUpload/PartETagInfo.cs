/*
 * A serializable record that pairs one uploaded part's ETag with its part number.
 */
using System;

namespace ZAliyunTool
{
    [Serializable]
    public class PartETagInfo
    {
        public string ETag
        {
            get;
            set;
        }

        public int PartNumber
        {
            get;
            set;
        }
    }
}
