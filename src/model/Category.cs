namespace RJ_Academic_Situation.model
{
    /// <summary>
    /// (Category)实体类
    /// </summary>
    public class Category 
    {
        /// <summary>
        /// 主键  
        ///</summary>
        public long categoryId { get; set; }
        /// <summary>
        /// 父类别ID   
        ///</summary>
        public long? parentId { get; set; }
        /// <summary>
        /// 父类别名称   
        ///</summary>
        public string parentName { get; set; }
        /// <summary>
        /// 类型名称  
        ///</summary>
        public string categoryName { get; set; }
        /// <summary>
        /// 排序字段  
        ///</summary>
        public int? sort { get; set; }
        /// <summary>
        /// 0：正常；1：删除  
        ///</summary>
        public int? status { get; set; }
    }
}
