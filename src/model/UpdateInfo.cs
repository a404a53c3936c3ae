using System;

namespace RJ_Academic_Situation.model
{
/// <summary>
    /// 升级信息
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// 软件版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 软件更新工具版本
        /// </summary>
        public string ToolVersion { get; set; }

        /// <summary>
        /// 软件更新工具链接地址
        /// </summary>
        public string AutoUpdateToolUrl { get; set; }

       
        /// <summary>
        /// 软件更新日志链接
        /// </summary>
        public string VersionXml { get; set; }

        /// <summary>
        /// 版本更新内容
        /// </summary>
        public string UpdateContent { get; set; }

        /// <summary>
        /// 升级包下载地址（项目路径末尾不带斜杠)
        /// </summary>
        public string DownLoadUrl { get; set; }
        /// <summary>
        /// 软件名称
        /// </summary>
        public string SoftName { get; set; }
        /// <summary>
        /// 下载文件单位
        /// </summary>
        public string DownloadFileUnit { get; set; }
        /// <summary>
        //  时间
        /// </summary>
        public string Time { get; set; }
        /// <summary>
        /// 大小
        /// </summary>
        public string Size { get; set; }
    }
}
