/*
 * Sets up a dialog sized from the open MainWindow and binds a new MyViewModel to sp. Its date and
 * combo-box handlers clear the firstTime flag, which is set through the MyViewModel type name
 * rather than the bound instance. Hovering a combo box drops the "自定义" entry from
 * MyViewModel.TimePeriods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// share.xaml 的交互逻辑
    /// </summary>
    public partial class Share : LayuiWPFStyle.LayWindow
    {
        public Share()
        {
            InitializeComponent();

            //取当前已打开的主窗体
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            // Sizing reads mainWindow, so a MainWindow must already be open; the dialog takes 85%
            // of its height and 90% of its width.
            this.Height = mainWindow.Height * 0.85;
            this.Width = mainWindow.Width * 0.9;
            // A fresh view model for each dialog; sp and the elements under it inherit it as their
            // data context.
            sp.DataContext = new MyViewModel();
        }
        private MainWindow mainWindow;

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MyViewModel.firstTime = false;
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            MyViewModel.firstTime = false;
        }

        private void DatePicker_SelectedDateChanged_1(object sender, SelectionChangedEventArgs e)
        {
            MyViewModel.firstTime = false;
        }

        private void ComboBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Checked first, so hovers after the entry is gone change nothing.
            if (MyViewModel.TimePeriods.Contains("自定义"))
            {
                MyViewModel.TimePeriods.Remove("自定义");
            }
        }
    }
}
