/*
 * Reads and writes flat XML files whose root holds one level of named child elements, used for a
 * string-to-string settings file and for update version records. Saving builds an "AutoConfig"
 * root in memory and overwrites the target file. Reading by path returns null for a missing or
 * unloadable file, and ReadFromXml(XDocument) turns a null document into a null root, so the
 * callers chain them and check only the root. One shared instance is available through Instance.
 */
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
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// check stops two threads from both creating one.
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
            // A null or empty path or a null dictionary writes nothing and raises no error.
            if (string.IsNullOrEmpty(path) || dic == null)
                return;
            XElement xRoot = new XElement("AutoConfig");

            foreach (var item in dic)
            {
                // Each key becomes a child element name, so keys must be valid XML names; a null
                // value leaves that element out.
                xRoot.SetElementValue(item.Key, item.Value);
            }
            // Overwrites any existing file; save errors are not caught here.
            xRoot.Save(path);
        }

        public void SaveToXml(string path, List<UpdateInfo> info)
        {
            if (string.IsNullOrEmpty(path) || info == null)
                return;
            XElement xRoot = new XElement("AutoConfig");

            // Every item adds its own ten elements after those of the items before it, so the file
            // holds every item in list order; a null value gives an empty element.
            foreach (var item in info)
            {
                xRoot.Add(new XElement("Version", item.Version));
                xRoot.Add(new XElement("UpdateContent", item.UpdateContent));
                xRoot.Add(new XElement("DownLoadUrl", item.DownLoadUrl));
                xRoot.Add(new XElement("Time", item.Time));
                xRoot.Add(new XElement("Size", item.Size));
                xRoot.Add(new XElement("DownloadFileUnit", item.DownloadFileUnit));
                xRoot.Add(new XElement("SoftName", item.SoftName));
                xRoot.Add(new XElement("AutoUpdateToolUrl", item.AutoUpdateToolUrl));
                xRoot.Add(new XElement("ToolVersion", item.ToolVersion));
                xRoot.Add(new XElement("VersionXml", item.VersionXml));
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
                // A missing file and any load or parse failure both yield null instead of
                // throwing.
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

            return document.Root;
        }

        /// <summary>
        /// 读取稿件上传默认选择项配置文件(存储为字典)
        /// </summary>
        public Dictionary<string, string> ReadConfigOfManuscript(string path)
        {
            // The result maps each child element's name to its text, in file order.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            XDocument doc = ReadFromXml(path);
            XElement root = ReadFromXml(doc);
            // A missing or unreadable file yields null rather than an empty dictionary; a root
            // with no children yields an empty one.
            if (root == null)
                return null;
            var elements = root.Elements();
            foreach (var child in elements)
            {
                // A repeated element name makes Add throw, so every name in the file must be
                // unique.
                dic.Add(child.Name.ToString(), child.Value);
            }

            return dic;
        }

        /// <summary>
        /// 读取更新版本文件
        /// </summary>
        public UpdateInfo ReadVersionConfig(Stream s)
        {
            // Unlike ReadFromXml(path), loading from the stream is not wrapped in try, so
            // malformed XML throws to the caller.
            var doc = XDocument.Load(s);
            XElement root = ReadFromXml(doc);
            if (root == null)
                return null;
            var elements = root.Elements();
            // A missing element leaves its field null, and of a repeated one the last is taken, so
            // a list saved by SaveToXml reads back as its last item.
            UpdateInfo update = new UpdateInfo
            {
                DownLoadUrl = elements.Where(p => p.Name == "DownLoadUrl").Select(x => x.Value).LastOrDefault(),
                Version = elements.Where(p => p.Name == "Version").Select(x => x.Value).LastOrDefault(),
                Size = elements.Where(p => p.Name == "Size").Select(x => x.Value).LastOrDefault(),
                Time = elements.Where(p => p.Name == "Time").Select(x => x.Value).LastOrDefault(),
                UpdateContent = elements.Where(p => p.Name == "UpdateContent").Select(x => x.Value).LastOrDefault(),
                DownloadFileUnit = elements.Where(p => p.Name == "DownloadFileUnit").Select(x => x.Value).LastOrDefault(),
                SoftName = elements.Where(p => p.Name == "SoftName").Select(x => x.Value).LastOrDefault(),
                AutoUpdateToolUrl = elements.Where(p => p.Name == "AutoUpdateToolUrl").Select(x => x.Value).LastOrDefault(),
                ToolVersion = elements.Where(p => p.Name == "ToolVersion").Select(x => x.Value).LastOrDefault(),
                VersionXml = elements.Where(p => p.Name == "VersionXml").Select(x => x.Value).LastOrDefault(),
            };
            return update;
        }

        #endregion
    }
}
