/*
 * Implements a small floating button window placed near the bottom-right of the work area. Moving
 * the mouse with the left button held, or touching down once, drags the window. A left-button
 * release that did not end a drag, or two touch-downs under 300 ms apart, runs a toggle. The
 * toggle shows an open Glory window if there is one. Otherwise it hides or restores MainWindow
 * together with every other window except this button.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// ButtonImage.xaml 的交互逻辑
    /// </summary>
    public partial class ButtonImage :Window
    {
        MainWindow mainWindow;
        /// <summary>
        /// Cleared when a drag starts in Image_MouseMove, so the release that ends the drag does
        /// not toggle windows; that release sets it back to true.
        /// </summary>
        bool mouseUpIsClick = true;
        private uint _currentTouchCount = 0; // 当前触控点数量
        /// <summary>
        /// Milliseconds timestamp of the last touch-down that was not treated as a double tap; at
        /// its starting value of 0, a first touch only counts as a double tap if its own timestamp
        /// is below 300.
        /// </summary>
        private int lastTouchTimestamp = 0;

        public ButtonImage()
        {
            InitializeComponent();
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                mouseUpIsClick = false;
                DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            double workAreaHeight = SystemParameters.WorkArea.Height;
            double workAreaWidth = SystemParameters.WorkArea.Width;
            // Leaves a gap of 10% of the work area height below the window: a 1000-high work area
            // and an 80-high window give Top = 1000 - 80 - 100 = 820.
            this.Top = workAreaHeight - this.Height - workAreaHeight * 0.1;
            // The left edge sits 100 units in from the right of the work area, e.g. 1820 for a
            // width of 1920.
            this.Left = workAreaWidth - 100;

            img.TouchUp += Img_TouchUp;
            img.TouchDown += Img_TouchDown;
            img.MouseMove += Image_MouseMove;
            img.MouseLeftButtonUp += img_MouseLeftButtonUp;
        }
        private void Img_TouchDown(object sender, TouchEventArgs e)
        {
            int currentTouchTimestamp = e.Timestamp;
            // Example: a previous tap at 5000 and this one at 5200 differ by 200, so the toggle
            // runs; at 5400 the gap is 400 and this tap starts a drag instead.
            if (currentTouchTimestamp - lastTouchTimestamp < 300) // 300毫秒内有两次点击，视为双击
            {
                // An open Glory window takes priority: the button hides itself and Glory is shown
                // in the normal window state.
                Glory glory = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
                if (glory != null)
                {   
                    this.Hide();              
                    glory.Show();
                    glory.WindowState = WindowState.Normal;
                }
                else
                {
                    MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
                    if (mainWindow == null)
                    {
                        return;
                    }
                    // A visible MainWindow means hide everything; otherwise everything is shown
                    // again.
                    if (mainWindow.Visibility == Visibility.Visible)
                    {   
                            Topmost = true;
                        this.IsEnabled = true;
                        mainWindow.Hide();
                        foreach (Window window in Application.Current.Windows)
                        {
                            // Every window except MainWindow and this button is hidden, and all of
                            // them but Assistant are set to appear in the taskbar.
                            if (window.GetType() != typeof(MainWindow) && window.GetType() != typeof(ButtonImage))
                            {
                                window.Hide();
                                if(window.GetType() != typeof(Assistant))
                                {
                                    window.ShowInTaskbar = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        Topmost= true;
                       
                        mainWindow.IsEnabled = true;
                        mainWindow.Visibility = Visibility.Visible;
                        mainWindow.Activate();
                        mainWindow.WindowState = WindowState.Normal;
                        // Makes every other window visible again, including those hidden by the
                        // previous toggle.
                        foreach (Window window in Application.Current.Windows)
                        {
                            if (window.GetType() != typeof(MainWindow) && window.GetType() != typeof(ButtonImage))
                            {
                                window.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            else
            {
                // Only a tap that is not a double tap updates the stored time, so the next tap is
                // measured against this one.
                lastTouchTimestamp = currentTouchTimestamp;
                // Capturing the touch device sends its later touch events to this window while it
                // is dragged.
                this.CaptureTouch(e.TouchDevice);
                if(_currentTouchCount == 0)
                {
                   
                    DragMoveWindowHelper.DragMove(this);
                }
            }
        }

        private void Img_TouchUp(object sender, TouchEventArgs e)
        {            
        }

        private void img_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
          // True unless this release ends a drag started in Image_MouseMove.
          if( mouseUpIsClick ) 
          {
                
                // Same toggle as the double tap in Img_TouchDown.
                Glory glory = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
                if (glory != null)
                {
                    this.Hide();
                    glory.Show();
                    glory.WindowState = WindowState.Normal;
                }
                else
                {
                    MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
                    if(mainWindow == null)
                    {
                        return;
                    }
                    if(mainWindow.Visibility == Visibility.Visible)
                    {
                        Topmost=true;
                        this.IsEnabled = true;
                        mainWindow.Hide();
                        foreach (Window window in Application.Current.Windows)
                        {
                            if (window.GetType() != typeof(MainWindow) && window.GetType() != typeof(ButtonImage))
                            {
                                window.Hide();
                                if (window.GetType() != typeof(Assistant))
                                {
                                    window.ShowInTaskbar = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        Topmost=true;
                        mainWindow.Visibility = Visibility.Visible;
                        mainWindow.Activate();
                        mainWindow.IsEnabled = true;
                        mainWindow.WindowState = WindowState.Normal;
                        foreach (Window window in Application.Current.Windows)
                        {
                            if (window.GetType() != typeof(MainWindow) && window.GetType() != typeof(ButtonImage))
                            {
                                window.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
          }
          else
          {
                // Resets the flag so the next release counts as a click again.
                mouseUpIsClick = true;
          }
        }
    }
}
