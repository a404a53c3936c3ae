using System;

namespace RJ_Academic_Situation.model
{
    /// <summary>
    /// (XTag)实体类
    /// </summary>
    public partial class XTag
    {
        /// <summary>
        /// 主键  
        ///</summary>
        public long tagId { get; set; }
        /// <summary>
        /// 分类ID  
        ///</summary>
        public long? categoryId { get; set; }
        /// <summary>
        /// 分类名称  
        ///</summary>
        public string categoryName { get; set; }
        /// <summary>
        /// 标签类型，默认other  
        ///</summary>
        public string tagType { get; set; }
        /// <summary>
        /// 模块ID  
        ///</summary>
        public long? sourceId { get; set; }
        /// <summary>
        /// 标签名称  
        ///</summary>
        public string tagName { get; set; }
        /// <summary>
        /// 上级标签  
        ///</summary>
        public long? parentId { get; set; }
        /// <summary>
        /// 备注  
        ///</summary>
        public string memo { get; set; }
        /// <summary>
        /// 排序  
        ///</summary>
        public long? sort { get; set; }
        /// <summary>
        /// 状态((-1：未删除；1：删除)  
        ///</summary>
        public long? status { get; set; }
        /// <summary>
        /// 创建日期   
        ///</summary>
        public DateTime? createTime1 { get; set; }
        /// <summary>
        /// Text form of the creation time, kept next to the typed createTime1.
        /// </summary>
        public string createTime { get; set; }
        /// <summary>
        /// 创建人   
        ///</summary>
        public long? userId { get; set; }
        /// <summary>
        /// 创建人   
        ///</summary>
        public string userName { get; set; }
        /// <summary>
        /// 最后修改人   
        ///</summary>
        public string updateName { get; set; }
        /// <summary>
        /// 最后修改日期   
        ///</summary>
        public DateTime? updateTime1 { get; set; }
        /// <summary>
        /// Text form of the last change time, kept next to the typed updateTime1.
        /// </summary>
        public string updateTime { get; set; }
    }
}
