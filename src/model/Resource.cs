/*
 * Holds one resource record as exchanged with the server and shown in the grid. Most members are
 * plain properties, but Type and Size convert what is assigned to them: Type turns a type keyword
 * into an icon path, and Size turns a byte count into megabyte text. The window reads Size back by
 * stripping its last two characters, so the text format and this setter must stay in step.
 */
using System;

namespace RJ_Academic_Situation.model
{
    public partial class Resource
    {
        /// <summary>
        /// Backing value of Type: an icon path, not the keyword that was assigned.
        /// </summary>
        private string type;
        /// <summary>
        /// Backing value of Size: formatted megabyte text such as "1.50 M", or empty.
        /// </summary>
        private string size;

        /// <summary>
        /// 文件ID
        /// </summary>
        public String id { get; set; }

        /// <summary>
        /// 资源标题.课件/教案/练习题
        /// </summary>
        public String title { get; set; }

        /// <summary>
        /// 资源标题.课件/教案/练习题
        /// </summary>
        public String pdfTitle { get; set; }
        /// <summary>
        /// 资源标题.课件/教案/练习题
        /// </summary>
        public String subTitle { get; set; }
        /// <summary>
        /// 存储附件的名称（下载附件同学看到的名称）
        /// </summary>
        public String fileName { get; set; }

        /// <summary>
        /// 存储附件的id
        /// </summary>
        public String attachmentId { get; set; }

        /// <summary>
        /// 文件类型(对应图片路径)
        /// </summary>
        public String Type
        {
            get { return type; }
            set
            {
                // A null or empty value is ignored and the previous path kept; a keyword not
                // listed in the switch is ignored as well.
                if (!string.IsNullOrEmpty(value))
                {
                    switch (value)
                    {
                        // The folder rows that the window builds arrive here with "folder".
                        case "folder":
                            type = "/image/folder.png";
                            break;
                        case "word":
                            type = "/image/word.png";
                            break;
                        case "pdf":
                            type = "/image/pdf.png";
                            break;
                        case "ppt":
                            type = "/image/ppt.png";
                            break;
                        case "excel":
                            type = "/image/excel.png";
                            break;
                        case "video":
                            type = "/image/mp4.png";
                            break;
                        case "image":
                            type = "/image/pic.png";
                            break;
                        case "jpg":
                            type = "/image/pic.png";
                            break;
                        case "png":
                            type = "/image/pic.png";
                            break;
                        case "txt":
                            type = "/image/txt.png";
                            break;
                        // "other", which choseType returns for unknown extensions, shares the text
                        // icon.
                        case "other":
                            type = "/image/txt.png";
                            break;

                    }
                }

            }
        }

        /// <summary>
        /// 资源类型.课件/教案/练习题
        /// </summary>
        public String resourceType { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        public String introduce { get; set; }

        /// <summary>
        /// 知识点详细?
        /// </summary>
        public String description { get; set; }

        /// <summary>
        /// 富文本内容
        /// </summary>
        public String detail { get; set; }
        /// <summary>
        /// The raw byte count as text, set on upload and carried over by copy; unlike Size, it is
        /// not converted.
        /// </summary>
        public String size2 { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        public String Size
        {
            get { return size; }
            set
            {
                // A null or empty value is ignored, keeping the old text.
                if (!string.IsNullOrEmpty(value))
                {
                    // "0" becomes empty, so folder rows with no files show no size.
                    if(value.Equals("0"))
                    {
                        size = "";
                    }

                    else
                    {
                        double megabytes =((Convert.ToDouble(value)) / 1048576);
                        // The format "0.00 " ends in a literal space, so one space separates the
                        // number from the unit; the decimal separator follows the current culture.
                        size = megabytes.ToString("0.00 ") + "M";
                    }
                }


            }
        }
        /// <summary>
        /// 文件大小
        /// </summary>
        public String materialPdfSize { get; set; }
        /// <summary>
        /// 文件地址
        /// </summary>
        public string savePath { get; set; }

        public string savePdfPath { get; set; }
        public string filePdfName { get; set; }

        /// <summary>
        /// 封面url
        /// </summary>
        public string coverImage { get; set; }

        /// <summary>
        /// 分数
        /// </summary>
        public int? score { get; set; }

        /// <summary>
        /// download下载权限
        /// </summary>
        public String downloadType { get; set; }

        /// <summary>
        /// favourite收藏
        /// </summary>
        public Int64? favouriteCount { get; set; }

        /// <summary>
        /// download下载次数
        /// </summary>
        public Int64? downloadCount { get; set; }

        /// <summary>
        /// view浏览次数
        /// </summary>
        public Int64? hit { get; set; }
        /// <summary>
        /// 点赞
        /// </summary>
        public Int64? upVote { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public String createTime { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public String updateTime { get; set; }

        public string tagIds { get; set; }
        /// <summary>
        /// The folder tag this resource belongs to; the window selects files by this value in
        /// GetTagResources, ShowRes and DeleteFold.
        /// </summary>
        public Int64? tagId { get; set; }
        public string xTagName { get; set; }
        public Int64? categoryId { get; set; }

        public String categoryName { get; set; }

        public String downloadUrl { get; set; }
        public Int64[] tagIdArray { get; set; }
        public string[] idArray { get; set; }


        public string[] typeArray { get; set; }

        public String recommendType { get; set; }

        public String analysisText { get; set; }
        public String analysisVideo { get; set; }
        public String html { get; set; }
        public Int64? examKnowledgeId { get; set; }
        public Int64? chaptersId { get; set; }
        public String moreVideo { get; set; }
        public int? status { get; set; }

        public string userName { get; set; }

        /// <summary>
        /// Compared directly with GlobalAll.user.userId as text, whereas XTag.userId is numeric and
        /// is compared through ToString.
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        /// 文件地址返回的信息
        /// </summary>
        public string fileUrl { get; set; }

        public string fileId { get; set; }

        public Resource()
        {

        }

    }
}
