using RJ_Academic_Situation.model;
using System;
using System.IO;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Reads the version config file of the updater.
    /// </summary>
    public static class DownloadHelper
    {
        /// <summary>
        /// The update information in the file at path, with true; false and null when there is no
        /// such file.
        /// </summary>
        public static Tuple<bool, UpdateInfo> GetConfigInfo(string path)
        {
            if (!File.Exists(path))
            {
                return new Tuple<bool, UpdateInfo>(false, null);
            }
            using (Stream stream = File.OpenRead(path))
            {
                UpdateInfo info = XmlHelper.Instance.ReadVersionConfig(stream);
                return new Tuple<bool, UpdateInfo>(info != null, info);
            }
        }
    }
}
