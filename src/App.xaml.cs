using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// The start: Login is the first window, and only Login builds MainWindow. Login closes once
    /// MainWindow exists, so the application runs until its last window closes.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Windows shared across windows and threads: "loading", "SplashWindow" and "Fx".
        /// </summary>
        public static IDictionary<string, object> Dic = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// The log of the teacher's clicks.
        /// </summary>
        public static StringBuilder stringbuilder = new StringBuilder();
    }
}
