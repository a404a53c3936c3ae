using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Xml文件操作帮助类
    /// </summary>
    public class XmlHelper : IXmlHelper
    {
        private static object _insLocker = new object();
        private static XmlHelper ins;
        /// <summary>
        /// Double-checked locking creates at most one instance even when several threads ask for it
        /// at once.
        /// </summary>
        public static XmlHelper Instance
        {
            get
            {
                if (ins == null)
                {
                    lock (_insLocker)
                    {
                        if (ins == null)
                        {
                            ins = new XmlHelper();
                        }
                    }
                }
                return ins;
            }
        }

        #region IXmlHelper 成员

        /// <summary>
        /// 保存到xml数据
        /// </summary>
        public void SaveToXml(string path, Dictionary<string, string> dic)
        {
            if (string.IsNullOrEmpty(path) || dic == null)
                return;
            XDocument xDoc = new XDocument();
            XElement xRoot = new XElement("AutoConfig");

            foreach (var item in dic)
            {
                // SetElementValue replaces an element with the same name and removes it when the
                // value is null. Each key must be a valid XML name or this throws.
                xRoot.SetElementValue(item.Key, item.Value);
            }
            // Only the root element is saved, and an empty dictionary writes an empty AutoConfig.
            xRoot.Save(path);
        }

        public void SaveToXml(string path, List<UpdateInfo> info)
        {
            if (string.IsNullOrEmpty(path) || info == null)
                return;
            XDocument xDoc = new XDocument();
            XElement xRoot = new XElement("AutoConfig");

            // Every item writes the same ten element names, so the file ends up holding the values
            // of the last item in the list.
            foreach (var item in info)
            {
                xRoot.SetElementValue("Version", item.Version);
                xRoot.SetElementValue("UpdateContent", item.UpdateContent);
                xRoot.SetElementValue("DownLoadUrl", item.DownLoadUrl);
                xRoot.SetElementValue("Time", item.Time);
                xRoot.SetElementValue("Size", item.Size);
                xRoot.SetElementValue("DownloadFileUnit", item.DownloadFileUnit);
                xRoot.SetElementValue("SoftName", item.SoftName);
                xRoot.SetElementValue("AutoUpdateToolUrl", item.AutoUpdateToolUrl);
                xRoot.SetElementValue("ToolVersion", item.ToolVersion);
                xRoot.SetElementValue("VersionXml", item.VersionXml);
            }
            xRoot.Save(path);
        }

        /// <summary>
        /// 读取xml文件
        /// </summary>
        public XDocument ReadFromXml(string path)
        {
            try
            {
                // A missing file and a file that can't be parsed both give null.
                if (!File.Exists(path))
                    return null;

                return XDocument.Load(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public XElement ReadFromXml(XDocument document)
        {
            if (document == null)
                return null;

            XElement xRoot = document.Root;
            return xRoot;
        }

        /// <summary>
        /// 读取稿件上传默认选择项配置文件(存储为字典)
        /// </summary>
        public Dictionary<string, string> ReadConfigOfManuscript(string path)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            XDocument doc = ReadFromXml(path);
            XElement root = ReadFromXml(doc);
            // This gives null when the file is missing or unreadable, but an empty dictionary when
            // the root has no children. A repeated element name makes Add throw.
            if (root == null)
                return null;
            var vall = root.Elements();
            foreach (var child in vall)
            {
                dic.Add(child.Name.ToString(), child.Value);
            }

            return dic;
        }

        /// <summary>
        /// 读取更新版本文件
        /// </summary>
        public UpdateInfo ReadVersionConfig(Stream s)
        {
            // Invalid XML throws here because this overload has no try/catch.
            var doc = XDocument.Load(s);
            XElement root = ReadFromXml(doc);
            if (root == null)
                return null;
            var vall = root.Elements();
            UpdateInfo update = new UpdateInfo
            {
                DownLoadUrl = vall.Where(p => p.Name == "DownLoadUrl").Select(x => x.Value).First(),
                Version = vall.Where(p => p.Name == "Version").Select(x => x.Value).First(),
                Size = vall.Where(p => p.Name == "Size").Select(x => x.Value).First(),
                Time = vall.Where(p => p.Name == "Time").Select(x => x.Value).First(),
                UpdateContent = vall.Where(p => p.Name == "UpdateContent").Select(x => x.Value).First(),
                DownloadFileUnit = vall.Where(p => p.Name == "DownloadFileUnit").Select(x => x.Value).First(),
                SoftName = vall.Where(p => p.Name == "SoftName").Select(x => x.Value).First(),
                AutoUpdateToolUrl = vall.Where(p => p.Name == "AutoUpdateToolUrl").Select(x => x.Value).First(),
                ToolVersion = vall.Where(p => p.Name == "ToolVersion").Select(x => x.Value).First(),
                VersionXml = vall.Where(p => p.Name == "VersionXml").Select(x => x.Value).First(),
            };
            return update;
        }

        #endregion
    }
}
