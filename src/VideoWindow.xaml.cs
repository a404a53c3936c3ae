/*
 * Plays one video file through a VLC source provider and keeps a playback window's controls in
 * step with it. The constructors size the window to 80% of the main window and subscribe to the
 * player's length, time, position and end events. Each player event posts its UI update through
 * the Dispatcher, and stopping or reaching the end resets the controls to their "play" state. In
 * full screen, a one-second timer polls the cursor and hides the control grid and cursor after
 * three still ticks. Window_Closing unsubscribes the handlers, stops the timer and resets the
 * media.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Vlc.DotNet.Core;
using Vlc.DotNet.Core.Interops.Signatures;
using Vlc.DotNet.Wpf;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// VideoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VideoWindow : Window
    {
        /// <summary>
        /// Located by scanning the application's open windows; only its size is read here, to size
        /// this window.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// True while the progress thumb is being dragged, so position events do not move the
        /// slider under the user's hand.
        /// </summary>
        private volatile bool m_isDrag = false;
        public VlcVideoSourceProvider sourceProvider;

        /// <summary>
        /// Size restored when leaving full screen; the constructors and InitSize overwrite these
        /// defaults.
        /// </summary>
        double windowedWidth = 600;
        double windowedHeight = 440;
        DispatcherTimer Timer_MouseMove;//统计鼠标移动与否
        /// <summary>
        /// Last cursor position in screen pixels seen by HaveUsedTo; static, so every VideoWindow
        /// shares it.
        /// </summary>
        static Point mousePosition;//记录移动的位置

        /// <summary>
        /// Count of consecutive idle timer ticks; static and shared across instances, reset to 0 on
        /// movement or when it reaches 3.
        /// </summary>
        public static int CheckCount = 0;
        /// <summary>
        /// Kept between calls so OpenPlayer("") can restart the same file after it ended.
        /// </summary>
        string filePath = "";
        public delegate void SetFullScreenEvent(bool isFull);

        /// <summary>
        /// 全屏事件
        /// </summary>
        public event SetFullScreenEvent SetFullScreen;

        public VideoWindow()
        {
            InitializeComponent();
            // Example: a 1000×800 main window gives this window 800×640, which also becomes the
            // windowed size.
            mainWindow = (System.Windows.Application.Current.Windows.Cast<System.Windows.Window>().FirstOrDefault(window => window is MainWindow) as MainWindow);
            Height = mainWindow.Height * 0.8;
            Width = mainWindow.Width * 0.8;
            windowedWidth = Width;
            windowedHeight = Height;
            CreateMedia();
        }

        public VideoWindow(VlcVideoSourceProvider sourceProvider)
        {
            InitializeComponent();
            mainWindow = (System.Windows.Application.Current.Windows.Cast<System.Windows.Window>().FirstOrDefault(window => window is MainWindow) as MainWindow);
            Height = mainWindow.Height * 0.8;
            Width = mainWindow.Width * 0.8;
            windowedWidth = Width;
            windowedHeight = Height;
            this.sourceProvider = sourceProvider;
            CreateMedia();
        }

        /// <summary>
        /// 创建视频播放组件
        /// </summary>
        private void CreateMedia()
        {
            try
            {
                // The provider must already be set here; these four subscriptions are removed
                // again in Window_Closing.
                sourceProvider.MediaPlayer.PositionChanged += MediaPlayer_PositionChanged;
                sourceProvider.MediaPlayer.EndReached += MediaPlayer_EndReached;
                sourceProvider.MediaPlayer.TimeChanged += MediaPlayer_TimeChanged;
                sourceProvider.MediaPlayer.LengthChanged += MediaPlayer_LengthChanged;

                volumeSlider.Value = 100;
                // Tag "pause" means the video is playing and the button shows the pause icon;
                // "play" means the opposite.
                imgPlay.Tag = "pause";
                imgPlay.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/Pause.png"));
                this.WindowStyle = WindowStyle.SingleBorderWindow;
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
            }
        }

        public void DisposePlayer()
        {
            try
            {
                if (sourceProvider != null)
                {
                    sourceProvider.Dispose();
                    sourceProvider = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only changes the size restored on leaving full screen; the current size is left as is.
        /// </summary>
        public void InitSize(double width, double height)
        {
            windowedWidth = width;
            windowedHeight = height;
        }

        public void InitFullSize(double width, double height)
        {

        }

        /// <summary>
        /// 播放视频
        /// </summary>
        /// <param name="path"></param>
        public void OpenPlayer(string path = "")
        {
            // An empty path keeps the previous filePath, which is how the play button restarts
            // after the end.
            if (!String.IsNullOrEmpty(path))
                filePath = path;
            // A fresh or finished player needs the media loaded again from the path; any other
            // state, such as paused, just resumes.
            if (sourceProvider.MediaPlayer.State == MediaStates.NothingSpecial || sourceProvider.MediaPlayer.State == MediaStates.Ended)
            {
                sourceProvider.MediaPlayer.Play(new Uri(filePath), new string[] { });

                // Binds the image to the provider's VideoSource so frames appear, marshalled onto
                // the image's own thread.
                VideoImg.Dispatcher.Invoke(new Action(() =>
                {
                    VideoImg.SetBinding(Image.SourceProperty, new Binding("VideoSource") { Source = sourceProvider });
                }));
            }
            else
            {
                sourceProvider.MediaPlayer.Play();
            }
        }

        /// <summary>
        /// 复原控件初始化状态
        /// </summary>
        private void InitControls()
        {
            // Called after the end is reached or Stop; it clears the picture, rewinds the progress
            // display, shows the play icon and restores normal speed.
            VideoImg.Source = null;
            playProgressSlider.Value = 0;
            lblCurTime.Content = "00:00:00";
            if (imgPlay.Tag.ToString() != "play")
            {
                imgPlay.Tag = "play";
                imgPlay.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/Play.png"));
            }

            if (sourceProvider.MediaPlayer != null)
                sourceProvider.MediaPlayer.Rate = 1;
        }

        /// <summary>
        /// 总长度发生变化事件
        /// </summary>
        private void MediaPlayer_LengthChanged(object sender, VlcMediaPlayerLengthChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // TimeSpan.ToString gives "hh:mm:ss" plus any fraction, and the first 8 characters
                // keep "hh:mm:ss"; e.g. 83500 ms gives "00:01:23.5000000" and then "00:01:23".
                lblTotalTime.Content = TimeSpan.FromMilliseconds(e.NewLength).ToString().Substring(0, 8);
            }));
        }

        /// <summary>
        /// 时间发生变化事件
        /// </summary>
        private void MediaPlayer_TimeChanged(object sender, VlcMediaPlayerTimeChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                lblCurTime.Content = TimeSpan.FromMilliseconds(e.NewTime).ToString().Substring(0, 8);
            }));
        }

        /// <summary>
        /// 播放结束事件
        /// </summary>
        private void MediaPlayer_EndReached(object sender, VlcMediaPlayerEndReachedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                InitControls();
            }));
        }

        /// <summary>
        /// 当前播放比例变化事件
        /// </summary>
        private void MediaPlayer_PositionChanged(object sender, VlcMediaPlayerPositionChangedEventArgs e)
        {
            // VLC raises this event off the UI thread, so the slider update is posted to the
            // Dispatcher; the value is the fraction of the media played.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!m_isDrag)
                {
                    playProgressSlider.Value = e.NewPosition;
                }
            }));
        }


        /// <summary>
        /// 音量改变事件
        /// </summary>
        private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sourceProvider.MediaPlayer.Audio.Volume = (int)e.NewValue;
        }

        /// <summary>
        /// 进度条拖动完成事件
        /// </summary>
        private void playProgressSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // The slider value is written back as the playback fraction, then the flag lets
            // position events drive the slider again.
            sourceProvider.MediaPlayer.Position = (float)playProgressSlider.Value;
            m_isDrag = false;
        }

        /// <summary> 
        /// 进度条开始拖动事件
        /// </summary>
        private void playProgressSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            m_isDrag = true;
        }

        /// <summary>
        /// 快退
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Each click changes speed by 0.1, e.g. 1.0 to 0.9; InitControls resets it to 1.
            sourceProvider.MediaPlayer.Rate -= 0.1F;
        }

        /// <summary>
        /// 停止
        /// </summary>
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            sourceProvider.MediaPlayer.ResetMedia();
            InitControls();
        }

        /// <summary>
        /// 快进
        /// </summary>
        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            sourceProvider.MediaPlayer.Rate += 0.1F;
        }

        /// <summary>
        /// 开始/暂停图片点击事件
        /// </summary>
        private void imgPlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tag "play" means stopped or paused, so the click starts or resumes; otherwise it
            // pauses and swaps the icon.
            if (imgPlay.Tag.ToString() == "play")
            {
                OpenPlayer("");
                imgPlay.Tag = "pause";
                imgPlay.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/Pause.png"));
            }
            else
            {
                sourceProvider.MediaPlayer.Pause();
                imgPlay.Tag = "play";
                imgPlay.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/Play.png"));
            }
        }

        /// <summary>
        /// 全屏/退出全屏图片点击事件（双击VideoImg与单击全屏相同）
        /// </summary>
        private void imgFullScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tag "full" means the window is windowed and the icon offers full screen; entering
            // sets it to "exit", which is also what lets the idle timer hide controls.
            if (imgFullScreen.Tag.ToString() == "full")
            {
                imgFullScreen.Tag = "exit";
                imgFullScreen.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/fullscreen_exit.png"));
                this.WindowState = WindowState.Normal;
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.NoResize;
                this.Topmost = true;
                // 必须指定位置从(0,0)开始,并且宽高要采用专用手段获取,用 ActualWidth获取不了实际宽高,用 SystemParameters.PrimaryScreenWidth 获取主屏幕宽度/高度
                this.Left = 0;
                this.Top = 0;
                this.Width = System.Windows.SystemParameters.PrimaryScreenWidth;
                this.Height = System.Windows.SystemParameters.PrimaryScreenHeight;
                // Listeners receive true on entering and false on leaving full screen.
                SetFullScreen?.Invoke(true);
            }
            else
            {
                // Controls and cursor hidden by the idle timer are shown again when leaving full
                // screen.
                grid1.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = null;
                imgFullScreen.Tag = "full";
                imgFullScreen.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/fullscreen.png"));

                // The window is centred in the work area by hand; e.g. a 1920×1040 work area and a
                // 960×600 window give Top 220 and Left 480.
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.Width = windowedWidth;
                this.Height = windowedHeight;
                double screenHeight = System.Windows.SystemParameters.WorkArea.Height;
                double screenWidth = System.Windows.SystemParameters.WorkArea.Width;
                //设置窗体离桌面顶部距离
                this.Top = (screenHeight - this.Height) / 2;
                //设置窗体离桌面左侧距离
                this.Left = (screenWidth - this.Width) / 2;
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.ResizeMode = ResizeMode.CanResize;
                this.Topmost = false;
                SetFullScreen?.Invoke(false);
            }
        }

        /// <summary>
        /// Sequential layout matches the native POINT struct that GetCursorPos fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MPoint
        {
            public int X;
            public int Y;

            public MPoint(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool GetCursorPos(out MPoint mpt);//必须创建结构

        /// <summary>
        /// 窗口加载完成响应事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered with handledEventsToo set to true, because the slider handles the left
            // button up itself and a plain handler would not run.
            playProgressSlider.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(playProgressSlider_MouseLeftButtonUp), true);
            Timer_MouseMove = new DispatcherTimer();
            Timer_MouseMove.Tick += new EventHandler(Timer_MouseMove_Tick);
            Timer_MouseMove.Interval = new TimeSpan(0, 0, 1);
            Timer_MouseMove.Start();//启动timer监控鼠标左右
            // A loading window left in App.Dic is closed on its own dispatcher and its entry
            // removed once the video window is shown.
            if (App.Dic.ContainsKey("loading"))
            {
                Loading w = App.Dic["loading"] as Loading;
                if (w != null)
                {
                    w.Dispatcher.Invoke(new Action(() => w.Close()));
                    App.Dic.Remove("loading");
                }
            }
        }

        /// <summary>
        /// 实现鼠标停止三秒后影藏组件
        /// </summary>
        private void Timer_MouseMove_Tick(object sender, EventArgs e)
        {
            // Controls are hidden only in full screen; with a one-second interval, three still
            // ticks give about three seconds.
            if (imgFullScreen.Tag.ToString() == "exit")
            {
                if (!HaveUsedTo())//鼠标位置不变
                {
                    CheckCount++;
                    if (CheckCount == 3)
                    {
                        CheckCount = 0;
                        Mouse.OverrideCursor = Cursors.None;
                        grid1.Visibility = Visibility.Collapsed;
                    }
                }
                else CheckCount = 0;
            }
        }

        /// <summary>
        /// 播放进度条控制播放进度
        /// </summary>
        private void playProgressSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The click's share of the slider width scales the range; e.g. X 100 on a 400-wide
            // slider with range 1 gives 0.25.
            double clickedPosition = e.GetPosition(playProgressSlider).X / playProgressSlider.ActualWidth * (playProgressSlider.Maximum - playProgressSlider.Minimum);
            sourceProvider.MediaPlayer.Position = (float)clickedPosition;
        }

        /// <summary>
        /// 双击后最大化视频控件，与单击全屏相同
        /// </summary>
        private void VideoImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                e.Handled = true;
                // The full screen handler reads neither argument, so a double-click toggles
                // exactly like a click on the icon.
                imgFullScreen_MouseLeftButtonDown(null, null);
            }
        }

        /// <summary>
        /// 判断鼠标之前是否运动过
        /// </summary>
        public static bool HaveUsedTo()
        {
            // Comparing with the stored position reports movement since the previous call and
            // updates the stored value, so each call compares against the last tick.
            Point newPosition = GetMousePoint();//获取移动的位置
            if (newPosition == mousePosition)
                return false;
            else
            {
                mousePosition = newPosition;
                return true;
            }
        }
        /// <summary>
        /// 获取鼠标的坐标
        /// </summary>
        public static Point GetMousePoint()
        {
            MPoint pt;
            // Fills pt with the cursor's screen position in pixels.
            GetCursorPos(out pt);
            return new Point(pt.X, pt.Y);
        }

        /// <summary>
        /// 鼠标移动后，开启三秒规则
        /// </summary>
        private void VideoImg_MouseMove(object sender, MouseEventArgs e)
        {
            // Any movement over the video shows the controls and cursor again; the idle count
            // itself only resets on the next tick.
            grid1.Visibility = Visibility.Visible;
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Removing the handlers stops the provider from posting updates to this closed window.
            sourceProvider.MediaPlayer.PositionChanged -= MediaPlayer_PositionChanged;
            sourceProvider.MediaPlayer.EndReached -= MediaPlayer_EndReached;
            sourceProvider.MediaPlayer.TimeChanged -= MediaPlayer_TimeChanged;
            sourceProvider.MediaPlayer.LengthChanged -= MediaPlayer_LengthChanged;

            Timer_MouseMove.Stop();//关闭窗口后，释放鼠标定时器
            Timer_MouseMove.Tick -= Timer_MouseMove_Tick;

            // The override is app-wide, so it has to be cleared here or a cursor hidden in full
            // screen would stay hidden after the window closes.
            Mouse.OverrideCursor = null;

            // Stops playback on close; DisposePlayer is a separate call that releases the
            // provider.
            sourceProvider.MediaPlayer.ResetMedia();

            GlobalAll.FlushMemory();
        }
    }
}
