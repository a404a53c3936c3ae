using System;

namespace RJ_Academic_Situation.model
{
    /// <summary>
    /// (Resource)实体类
    /// </summary>
    public class Resource 
    {
        /// <summary>
        /// 主键  
        ///</summary>
        public string id { get; set; }
        /// <summary>
        /// 附件ID  
        ///</summary>
        public string attachmentId { get; set; }
        /// <summary>
        /// 主资源类型的ID  
        ///</summary>
        public long? categoryId { get; set; }
        /// <summary>
        /// 主资源类型名称  
        ///</summary>
        public string categoryName { get; set; }
        /// <summary>
        /// 标题  
        ///</summary>
        public string title { get; set; }
        /// <summary>
        /// 文件名称  
        ///</summary>
        public string fileName { get; set; }
        /// <summary>
        /// 系统创建时间  
        ///</summary>
        public string createTime { get; set; }
        /// <summary>
        /// 保存路径  
        ///</summary>
        public string savePath { get; set; }
        /// <summary>
        /// 标签ID  
        ///</summary>
        public long? tagId { get; set; }
        /// <summary>
        /// 大小  
        ///</summary>
        public string size2 { get; set; }
        /// <summary>
        /// 资源类型  
        ///</summary>
        public string resourceType { get; set; }
        public string Type { get; set; }
        public string fileId { get; set; }
        public string fileUrl { get; set; }
        /// <summary>
        /// 上传人  
        ///</summary>
        public string userId { get; set; }
        /// <summary>
        /// 上传人 
        ///</summary>
        public string userName { get; set; }
        /// <summary>
        /// 0：正常；1：删除  
        ///</summary>
        public int? status { get; set; }
        public string Size
        {
            get
            {
                if (!string.IsNullOrEmpty(size2))
                {
                    foreach (var value in GlobalAll.sizes) //用foreach遍历
                    {
                        if (long.Parse(size2) >= value)
                        {
                            return RoundingFileSize(size2);
                        }
                        size2 = "" + long.Parse(size2) * 1024;
                    }
                }
                if ("folder".Equals(resourceType))
                {
                    return "";
                }
                return "0KB";
            }
            set
            {
                size2 = value;
            }
        }
        /// <summary>
        /// 四舍五入
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        private String RoundingFileSize(String fileSize)
        {
            int cutNum = 2;
            if (long.Parse(fileSize) < 1024)
            {
                cutNum = 0;
            }
            if (long.Parse(fileSize) < 1048576)
            {
                cutNum = 1;
            }
            double receiveSize = double.Parse(fileSize);
            for (int x = 0; x < cutNum; x++)
            {
                receiveSize = receiveSize / 1024;
            }
            return String.Format("{0:0." + (cutNum == 2 ? "0" : "00") + "}", receiveSize) + GlobalAll.sizeUnit[cutNum];
        }
        public string downloadType { get; set; }
        public string fileType { get; set; }
        public string userimg { get; set; }
    }
}
