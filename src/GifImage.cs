using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// An Image that plays a gif file, one frame after another at the gif's own pace, over and
    /// over until StopAnimate.
    /// </summary>
    public class GifImage : Image
    {
        private readonly GifBitmapDecoder decoder;
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private int frame;

        /// <summary>
        /// Shows the first frame of the gif at path, relative to the program's folder.
        /// </summary>
        public GifImage(string path)
        {
            decoder = new GifBitmapDecoder(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            Source = decoder.Frames[0];
            // The delay of the first frame, in hundredths of a second, paces every frame.
            object delay = (decoder.Frames[0].Metadata as BitmapMetadata)?.GetQuery("/grctlext/Delay");
            timer.Interval = TimeSpan.FromMilliseconds(delay is ushort && (ushort)delay > 0 ? (ushort)delay * 10 : 100);
            timer.Tick += Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            frame = (frame + 1) % decoder.Frames.Count;
            Source = decoder.Frames[frame];
        }

        public void StartAnimate()
        {
            timer.Start();
        }

        public void StopAnimate()
        {
            timer.Stop();
        }
    }
}
