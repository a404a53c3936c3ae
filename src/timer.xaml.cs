/*
 * Runs a stopwatch and a minutes:seconds countdown in one window, both driven by the single
 * one-second DispatcherTimer m_Timer1s. Window_Loaded starts that timer with Timer1s_Tick
 * attached. button11_Click and button21_Click swap which tick handler is attached, and record the
 * attached mode in eventList so each handler is hooked once. The stopwatch adds seconds to
 * _timeSpan while _state is Start, and the countdown forwards each tick through the CountDown
 * event to a ProcessCount built from the four digit boxes. Start, pause and restart mostly enable
 * or disable the timer and swap grid11 and grid2, and closing re-enables MainWindow after a short
 * delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static RJ_Academic_Situation.Timer;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// timer.xaml 的交互逻辑
    /// </summary>
    public partial class Timer : LayuiWPFStyle.LayWindow
    {
        public Timer()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Shared by both modes; what a tick does depends on which handler the mode buttons have
        /// attached.
        /// </summary>
        private DispatcherTimer m_Timer1s = null; //定义一个定时器
        /// <summary>
        /// Stopwatch elapsed time; only Timer1s_Tick advances it, and restart zeroes it.
        /// </summary>
        TimeSpan _timeSpan = new TimeSpan(0, 0, 0, 0, 0); // 初始化起始时间秒表工作
        private string selectedMode;
        /// <summary>
        /// Content strings of the modes whose tick handlers are attached; the same instance is
        /// stored in m_Timer1s.Tag.
        /// </summary>
        List<String> eventList = new List<string>();
        /// <summary>
        /// Null until the first countdown start; replaced on every start.
        /// </summary>
        private ProcessCount processCount;

        /// <summary>
        /// Becomes Start on the first stopwatch start and is not changed back, so a pause only
        /// disables the timer and the next start resumes from the kept _timeSpan.
        /// </summary>
        private State _state = State.End; // 秒表状态

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An open MainWindow is required, since is_big_screen and the close handlers read it.
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            //定时间隔我们设定1s,定时器走1秒就执行Timer1s_Tick
            m_Timer1s = new DispatcherTimer();
            m_Timer1s.Interval = new TimeSpan(0, 0, 0, 1);
            //初始化页面时间区
            string stringTemp = String.Format("{0:00} : {1:00} : {2:00}",
              _timeSpan.Hours, _timeSpan.Minutes, _timeSpan.Seconds);
            //把时间显示到txtShowTime文本框里
            tb_timer.Text = stringTemp;

            selectedMode = "秒表";
            eventList.Add(selectedMode);
            m_Timer1s.IsEnabled = false;
            // Start enables the timer despite the line above, so ticks run from load; while _state
            // is End, each tick just redraws zero.
            m_Timer1s.Start();
            m_Timer1s.Tick += new EventHandler(Timer1s_Tick);
            m_Timer1s.Tag = eventList;

            if (mainWindow.is_big_screen)
            {
                this.Height = SystemParameters.WorkArea.Height*0.32;
                this.Width = SystemParameters.WorkArea.Width * 0.32;
            }
            // On big screens tb_timer is moved into a Viewbox in row 1 of option1, so its text
            // scales with the window.
            if (mainWindow.is_big_screen)
            {
                TextBlock mTextBlock = tb_timer;
                option1.Children.Remove(tb_timer);
                Viewbox viewbox = new Viewbox();
                option1.Children.Add(viewbox);
                viewbox.SetValue(Grid.RowProperty, 1);
                viewbox.Child = mTextBlock;
                viewbox.Visibility = mTextBlock.Visibility;
            }
            
        }
        public delegate bool CountDownHandler();
        /// <summary>
        /// 倒计时
        /// </summary>
        public event CountDownHandler CountDown;
        public bool OnCountDown()
        {
            // With no subscriber the result is false, which makes timer_Tick stop the timer.
            return CountDown?.Invoke() ?? false;
        }
        /// <summary>
        /// 秒表
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // A true result refreshes the four digit boxes from processCount and keeps ticking;
            // false stops m_Timer1s until a start enables it again.
            if (OnCountDown())
            {
                a1.Text = processCount.GetMinute()[0].ToString();
                a2.Text = processCount.GetMinute()[1].ToString();
                a3.Text = processCount.GetSecond()[0].ToString();
                a4.Text = processCount.GetSecond()[1].ToString();
                return;
            }
            m_Timer1s.Stop();
        }
        /// <summary>
        /// 计时
        /// </summary>
        private void Timer1s_Tick(object sender, EventArgs e)
        {
            // Start adds one second per tick, Pause keeps the value, and End resets it to zero.
            switch (_state)
            {
                case State.Start:
                    {
                        _timeSpan += new TimeSpan(0, 0, 0, 1);//timeSpan表示一个时间
                    }
                    break;
                case State.Pause:
                    break;
                case State.End:
                    _timeSpan = new TimeSpan(0, 0, 0, 0, 0);
                    break;
            }
            //初始化页面时间区
            string stringTemp = String.Format("{0:00} : {1:00} : {2:00}",
              _timeSpan.Hours, _timeSpan.Minutes, _timeSpan.Seconds);
            //把时间显示到txtShowTime文本框里
            tb_timer.Text = stringTemp;
        }

         
        /// <summary>
        /// 开始按钮点击触发事件
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // selectedMode holds the selected mode; matching button21 means countdown.
            if (selectedMode.Equals(button21.Content.ToString()))
            {
                App.stringbuilder.AppendLine("倒计时");
                // Digits 1, 5, 3, 0 give 15 minutes and 30 seconds, so ProcessCount receives 930.
                int minutes = Convert.ToInt32(a1.Text) * 10 + Convert.ToInt32(a2.Text);
                int seconds = Convert.ToInt32(a3.Text) * 10 + Convert.ToInt32(a4.Text);
                // A new count is built from the digits on each start, so a paused countdown
                // resumes from whatever they show; the count of the earlier start is unhooked.
                if (processCount != null)
                {
                    CountDown -= processCount.ProcessCountDown;
                }
                processCount = new ProcessCount(minutes * 60 + seconds);
                CountDown += processCount.ProcessCountDown;
                // The arrow images stay hidden while counting; restart shows them again.
                s1.Visibility = Visibility.Hidden;
                s2.Visibility = Visibility.Hidden;
                s3.Visibility = Visibility.Hidden;
                s4.Visibility = Visibility.Hidden;
                d1.Visibility = Visibility.Hidden;
                d2.Visibility = Visibility.Hidden;
                d3.Visibility = Visibility.Hidden;
                d4.Visibility = Visibility.Hidden;
            }
            else
            {
                App.stringbuilder.AppendLine("计时");
                _state = State.Start;//开始
            }
            // Enables the timer for either mode; the attached tick handler decides what advances.
            m_Timer1s.IsEnabled = true;
            grid11.Visibility = Visibility.Collapsed;
            grid2.Visibility = Visibility.Visible;
        }

        private void buttonPause_Click(object sender, RoutedEventArgs e)
        {
            // Only the timer stops; _state and the digits are kept, so the next start continues
            // from what is shown.
            m_Timer1s.IsEnabled = false;
            grid11.Visibility = Visibility.Visible;
            grid2.Visibility = Visibility.Collapsed;
        }

        private void buttonReStart_Click(object sender, RoutedEventArgs e)
        {
            // Zeroes both the stopwatch and the countdown digits, disables the timer and shows
            // grid11, leaving _state as it is.
            _timeSpan = new TimeSpan(0, 0, 0, 0, 0);
            //初始化页面时间区
            string stringTemp = String.Format("{0:00} : {1:00} : {2:00}",
              _timeSpan.Hours, _timeSpan.Minutes, _timeSpan.Seconds);
            //把时间显示到txtShowTime文本框里
            tb_timer.Text = stringTemp;
            a1.Text = "0";
            a2.Text = "0";
            a3.Text = "0";
            a4.Text = "0";
            m_Timer1s.IsEnabled = false;
            grid11.Visibility = Visibility.Visible;
            grid2.Visibility = Visibility.Collapsed;
            // The arrows return only in countdown mode, which is why button21_Click sets
            // selectedMode before calling here.
            if (selectedMode.Equals(button21.Content.ToString()))
            {
                s1.Visibility = Visibility.Visible;
                s2.Visibility = Visibility.Visible;
                s3.Visibility = Visibility.Visible;
                s4.Visibility = Visibility.Visible;
                d1.Visibility = Visibility.Visible;
                d2.Visibility = Visibility.Visible;
                d3.Visibility = Visibility.Visible;
                d4.Visibility = Visibility.Visible;
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image arrow = sender as Image;
            switch (arrow.Name)
            {
                case "s1":
                    {
                        // Tens digits wrap within 0-5 and ones digits within 0-9, so the highest
                        // settable value is 59:59; pressing up at 5 gives 0.
                        a1.Text = Convert.ToInt32(a1.Text) < 5 ? (Convert.ToInt32(a1.Text) + 1).ToString() : "0";
                        break;
                    }
                case "s2":
                    {
                        a2.Text = Convert.ToInt32(a2.Text) < 9 ? (Convert.ToInt32(a2.Text) + 1).ToString() : "0";
                        break;
                    }
                case "s3":
                    {
                        a3.Text = Convert.ToInt32(a3.Text) < 5 ? (Convert.ToInt32(a3.Text) + 1).ToString() : "0";
                        break;
                    }
                case "s4":
                    {
                        a4.Text = Convert.ToInt32(a4.Text) < 9 ? (Convert.ToInt32(a4.Text) + 1).ToString() : "0";
                        break;
                    }
                default:
                    break;
            }
        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            Image arrow = sender as Image;
            switch (arrow.Name)
            {
                case "d1":
                    {
                        // Down arrows wrap the other way: 0 becomes 5 for tens digits and 9 for
                        // ones digits.
                        a1.Text = Convert.ToInt32(a1.Text) != 0 ? (Convert.ToInt32(a1.Text) - 1).ToString() : "5";
                        break;
                    }
                case "d2":
                    {
                        a2.Text = Convert.ToInt32(a2.Text) != 0 ? (Convert.ToInt32(a2.Text) - 1).ToString() : "9";
                        break;
                    }
                case "d3":
                    {
                        a3.Text = Convert.ToInt32(a3.Text) != 0 ? (Convert.ToInt32(a3.Text) - 1).ToString() : "5";
                        break;
                    }
                case "d4":
                    {
                        a4.Text = Convert.ToInt32(a4.Text) != 0 ? (Convert.ToInt32(a4.Text) - 1).ToString() : "9";
                        break;
                    }
                default:
                    break;
            }
        }

        private void button21_Click(object sender, RoutedEventArgs e)
        {
            //保存事件
            eventList = m_Timer1s.Tag as List<string>;
            selectedMode = this.button21.Content.ToString();
            BrushConverter brushConverter = new BrushConverter();
            button21.Background = (Brush)brushConverter.ConvertFrom("#00E8B6");
            button11.Background = new SolidColorBrush(Colors.White);
            // timer_Tick is attached once and Timer1s_Tick is detached if present, so only the
            // countdown handler runs; removal matches the delegate by method and target.
            if (!eventList.Contains(selectedMode))
            {
                m_Timer1s.Tick += timer_Tick;
                eventList.Add(selectedMode);
            }
            if (eventList.Contains(button11.Content.ToString()))
            {
                m_Timer1s.Tick -= new System.EventHandler(Timer1s_Tick);
                eventList.Remove(button11.Content.ToString());
            }
            // Called after selectedMode changes, so the reset also reveals the arrows.
            buttonReStart_Click(null, null);
            tb_timer.Visibility = Visibility.Collapsed;
            grid8.Visibility = Visibility.Visible;
        }

        private void button11_Click(object sender, RoutedEventArgs e)
        {
            //保存事件
            selectedMode = this.button11.Content.ToString();
            // Mirrors button21_Click but does not reset, so _timeSpan and _state keep their
            // values.
            if (!eventList.Contains(selectedMode))
            {
                m_Timer1s.Tick += Timer1s_Tick;
                eventList.Add(selectedMode);
            }
            if (eventList.Contains(button21.Content.ToString()))
            {
                m_Timer1s.Tick -= timer_Tick;
                eventList.Remove(button21.Content.ToString());
            }
            BrushConverter brushConverter = new BrushConverter();
            button11.Background = (Brush)brushConverter.ConvertFrom("#00E8B6");
            button21.Background = new SolidColorBrush(Colors.White);
            tb_timer.Visibility = Visibility.Visible;
            grid8.Visibility = Visibility.Collapsed;
            m_Timer1s.IsEnabled = false;
        }
         
        private MainWindow mainWindow;

        private void LayWindow_Closed(object sender, EventArgs e)
        {
            mainWindow.Topmost = false;
            m_Timer1s.Stop();
            m_Timer1s.Tick -= Timer1s_Tick;
            //父窗口开启延时
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            // A separate one-shot timer re-enables mainWindow 0.3 s after this window closes.
            dispatcherTimer.Interval = TimeSpan.FromSeconds(0.3);
            dispatcherTimer.Tick += Timer_Tick1;
            dispatcherTimer.Start();
        }

        private void Timer_Tick1(object sender, EventArgs e)
        {
            mainWindow.IsEnabled = true;
            // It stops and unhooks itself through sender, so it fires only once.
            DispatcherTimer dispatcherTimer = sender as DispatcherTimer;
            dispatcherTimer.Stop();//计时器停止
            dispatcherTimer.Tick -= Timer_Tick1;
        }

        /// <summary>
        /// Read by Timer1s_Tick to choose how a tick changes _timeSpan.
        /// </summary>
        private enum State
        {
            Start,
            Pause,
            End
        }
    }
}
