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
        MainWindow newWindow;
        /// <summary>
        /// A MainWindow must already be open, because its size is copied once, at construction.
        /// </summary>
        public Backgroud_Window()
        {
            InitializeComponent();
            newWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            this.Height = newWindow.Height;
            this.Width = newWindow.Width;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            flag = true;
        }
    }
}
