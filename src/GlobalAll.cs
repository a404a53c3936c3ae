using Newtonsoft.Json;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// State shared by every window of the signed-in teacher, and the helpers they all call.
    /// </summary>
    public static class GlobalAll
    {
        public static UserBean user;
        public static List<ClassTeacher> teacher;
        /// <summary>
        /// The last group score and personal scores that were stored, which the undo removes.
        /// </summary>
        public static GroupScore groupScore;
        public static List<PersonalScore> personalScores;
        public static int score;
        /// <summary>
        /// True when the screen is a touch device.
        /// </summary>
        public static bool StylusDevice;
        public static string BaseUri = ConfigurationManager.AppSettings["ApiUri"];
        public static string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Writes the exception to error.log beside the program.
        /// </summary>
        public static void HandleException(Exception ex)
        {
            try
            {
                File.AppendAllText(Path.Combine(BaseDirectory, "error.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex + Environment.NewLine);
            }
            catch (IOException)
            {
                Debug.WriteLine(ex);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);

        /// <summary>
        /// Collects garbage and hands the freed memory back to the system.
        /// </summary>
        public static void FlushMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }
        }

        /// <summary>
        /// Asks the platform for the signed-in teacher again, through the WeChat account bound to
        /// the teacher, and gives the teacher with a fresh acctToken; null when the teacher has no
        /// bound account or the platform does not know it, and the session is over.
        /// </summary>
        public static UserBean GetUserInfoPC()
        {
            if (user == null || string.IsNullOrEmpty(user.openId))
            {
                return null;
            }
            try
            {
                string body = HttpRequest.Post("schoolApp/v1/api-pc/checkExistsWeChatUser?pcOpenId=" + user.openId, "{}");
                var response = JsonConvert.DeserializeObject<ResponseModel<UserBean>>(body);
                if (response == null || response.Code != 1 || response.Data == null)
                {
                    return null;
                }
                user.acctToken = response.Data.acctToken;
                return user;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
