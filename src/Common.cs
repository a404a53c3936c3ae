using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Helpers shared by the windows: named elements in the visual tree, letting the dispatcher
    /// run, and files fetched from the platform.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The first element of type T named name below obj in the visual tree, depth first; null
        /// when there is none.
        /// </summary>
        public static T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && ((T)child).Name == name)
                {
                    return (T)child;
                }
                T grandChild = GetChildObject<T>(child, name);
                if (grandChild != null)
                {
                    return grandChild;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest element of type T named name above obj in the visual tree; null when there
        /// is none.
        /// </summary>
        public static T GetParentObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                if (parent is T && ((T)parent).Name == name)
                {
                    return (T)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// Runs everything the dispatcher of this thread has queued above Background priority
        /// (layout, input, rendering) before returning.
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(f => null), null);
        }

        /// <summary>
        /// Downloads the picture at url and writes it to path in the given format, creating the
        /// folder when it is missing.
        /// </summary>
        public static void SaveImage(string url, string path, ImageFormat format)
        {
            using (MemoryStream ms = new MemoryStream(GetImageFromResponse(url)))
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                image.Save(path, format);
            }
        }

        /// <summary>
        /// Downloads the file at url to path, replacing it.
        /// </summary>
        public static void DownLoadFileMethod(string url, string path)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, path);
            }
        }

        /// <summary>
        /// The bytes of the response to a GET of url, such as an image.
        /// </summary>
        public static byte[] GetImageFromResponse(string url)
        {
            WebRequest request = WebRequest.Create(url);
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
