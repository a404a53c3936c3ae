using System;

namespace RJ_Academic_Situation.model
{
    public class XTag
    {
        /// <summary>
        /// tagId is the only non-nullable id, so an unset tag reports 0.
        /// </summary>
        public Int64 tagId { get; set; }
        public Int64? parentId { get; set; }
        public Int64? categoryId { get; set; }
        public Int64? userId { get; set; }
        public String tagType { get; set; }
        public String tagName { get; set; }
        public Int64? sort { get; set; }
        public Int64? status { get; set; }
        public String url { get; set; }
    }
}
