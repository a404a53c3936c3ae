/*
 * Sizes this LayWindow to the open MainWindow's height and width when it is constructed, and sets
 * flag to true once the window has loaded.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LayuiWPFStyle;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Backgroud_Window.xaml 的交互逻辑
    /// </summary>
    public partial class Backgroud_Window:LayWindow
    {
        MainWindow mainWindow;
        public Backgroud_Window()
        {
            InitializeComponent();
            // Takes the first open window of type MainWindow, whose height and width are read
            // right after.
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            this.Height = mainWindow.Height;
            this.Width = mainWindow.Width;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            flag = true;
        }
    }
}
