/*
 * A dialog for choosing how many groups to split students into and a sort order, which then opens
 * the grouping window. The sub and add handlers step num.Text between 1 and the main window's
 * student count minus one, enabling or disabling the buttons and greying tb1 or tb2 at each limit.
 * The popup handlers keep butSetText's checked state in step with rememberChecked, and
 * BtnName_Click stores the chosen sortOrder. button2 closes this dialog, orders a copy of stuList,
 * and shows Group_Change modally over a background window owned by MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LayuiWPFStyle;
using RJ_Academic_Situation.model;

namespace RJ_Academic_Situation;

/// <summary>
/// Interaction logic for Group.xaml
/// </summary>
public partial class Group : LayWindow
{
    /// <summary>
    /// Stays null until a popup button sets it; button2_Click falls back to "学号" when it is null or
    /// empty.
    /// </summary>
    string sortOrder = null;
    /// <summary>
    /// Must be assigned by whoever opens this window before button2 is clicked. The add handler's
    /// limit comes from mainWindow.stuList instead, so the two lists can differ.
    /// </summary>
    public List<Student> stuList = null;
    MainWindow mainWindow;
    /// <summary>
    /// Only ever set to true, never reset, and passed to Group_Change as its third argument.
    /// </summary>
    private bool is_empty = false;
    public Group()
    {
        InitializeComponent();
        // Holds the first open MainWindow, or null if there is none; add_MouseLeftButtonDown reads
        // its student count.
        mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
    }

    private void button1_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void button2_Click(object sender, RoutedEventArgs e)
    {
        // Logs the chosen group count to the shared App.stringbuilder before anything else runs.
        App.stringbuilder.AppendLine("打开分组,选择分" + num.Text + "组");
        Close();
        ObservableCollection<Student> students = new ObservableCollection<Student>(stuList);
        if (string.IsNullOrEmpty(sortOrder))
        {
            sortOrder = "学号";
        }
        // Both named cases order by stuNo. Any other value hits the default case and keeps
        // stuList's own order.
        switch (sortOrder)
        {
            case "学号":
                students = new ObservableCollection<Student>(students.OrderBy(c => c.stuNo));
                break;
            case "空分组":

                students = new ObservableCollection<Student>(students.OrderBy(c => c.stuNo));
                is_empty = true;
                break;
            default:
                break;
        }
        // num.Text only holds numbers written by the sub and add handlers, so the conversion gets
        // a whole number.
        Group_Change group_change = new Group_Change(Convert.ToInt32(num.Text), students, is_empty, null);

        MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        // Shown without blocking and owned by the main window before the modal dialog opens.
        // Nothing in this method closes it afterwards.
        Backgroud_Window background = new Backgroud_Window();
        background.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        background.Owner = mainWindow;
        background.ShowInTaskbar = false;
        background.Show();

        group_change.Owner = mainWindow;

        // Places the dialog at the main window's top-left corner.
        group_change.Top = mainWindow.Top;
        group_change.Left = mainWindow.Left;
        group_change.ShowDialog();
    }

    private void sub_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {

        int groupCount = Convert.ToInt32(this.num.Text);

        // Example: going from "3" to "2" leaves tb1 in the active colour. Going from "2" to "1"
        // greys tb1 and disables sub.
        if (groupCount > 1)
        {
            this.add.IsEnabled = true;
            this.sub.IsEnabled = true;

            this.num.Text = (groupCount - 1).ToString();

            BrushConverter brush = new System.Windows.Media.BrushConverter();

            if (this.num.Text.Equals("1"))
            {
                this.tb1.Foreground = (Brush)brush.ConvertFrom("#E5EEF2");
                this.sub.IsEnabled = false;
            }
            else
            {
                this.tb1.Foreground = (Brush)brush.ConvertFrom("#00E8B6");
            }
            this.tb2.Foreground = (Brush)brush.ConvertFrom("#00E8B6");
        }
        else
        {
            // Already at 1, so the text stays as it is and only the button and colour states are
            // set again.
            this.add.IsEnabled = true;
            this.sub.IsEnabled = false;

            BrushConverter brush = new System.Windows.Media.BrushConverter();

            this.tb1.Foreground = (Brush)brush.ConvertFrom("#E5EEF2");
            this.tb2.Foreground = (Brush)brush.ConvertFrom("#00E8B6");
        }

    }

    private void add_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        int count = mainWindow.stuList.Count;
        // Example: with 5 students the maximum is 4. Stepping from 3 to 4 reaches it, so add is
        // disabled and tb2 is greyed.
        int maxGroupCount = count - 1;
        int groupCount = Convert.ToInt32(this.num.Text);

        // With fewer than three students, maxGroupCount is at most 1 and the starting value 2 goes straight
        // to the else branch.
        if (groupCount < maxGroupCount)
        {
            this.add.IsEnabled = true;
            this.sub.IsEnabled = true;

            this.num.Text = (groupCount + 1).ToString();
            BrushConverter brush = new System.Windows.Media.BrushConverter();
            if (this.num.Text.Equals(maxGroupCount + ""))
            {
                this.tb2.Foreground = (Brush)brush.ConvertFrom("#E5EEF2"); ;
                this.add.IsEnabled = false;
            }
            else
            {
                this.tb2.Foreground = (Brush)brush.ConvertFrom("#00E8B6");
            }

            this.tb1.Foreground = (Brush)brush.ConvertFrom("#00E8B6");
        }
        else
        {
            this.add.IsEnabled = false;
            this.sub.IsEnabled = true;
            BrushConverter brush = new System.Windows.Media.BrushConverter();
            this.tb1.Foreground = (Brush)brush.ConvertFrom("#00E8B6");
            this.tb2.Foreground = (Brush)brush.ConvertFrom("#E5EEF2");
        }
    }
    /// <summary>
    /// Tracks butSetText's checked state, which ButSetText_Click flips on each click.
    /// </summary>
    bool rememberChecked = false;
    /// <summary>
    /// 点击设置按钮时效果
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButSetText_Click(object sender, RoutedEventArgs e)
    {
        if (rememberChecked)
        {
            this.butSetText.IsChecked = false;
            rememberChecked = false;
        }
        else
        {
            this.butSetText.IsChecked = true;
            rememberChecked = true;
        }
    }
    /// <summary>
    /// popup失去焦点时popup关闭
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SetTextelPopup_LostFocus(object sender, RoutedEventArgs e)
    {
        // Resets the button exactly as SetTextelPopup_Closed does.
        butSetText.IsChecked = false;
        butSetText.IsEnabled = true;
        rememberChecked = false;
    }
    /// <summary>
    /// popup关闭时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SetTextelPopup_Closed(object sender, EventArgs e)
    {
        butSetText.IsChecked = false;
        butSetText.IsEnabled = true;
        rememberChecked = false;
    }
    /// <summary>
    /// popup展开时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SetTextelPopup_Opened(object sender, EventArgs e)
    {
        // The button stays disabled while the popup is open; LostFocus and Closed enable it again.
        butSetText.IsEnabled = false;
    }
    private void BtnName_Click(object sender, RoutedEventArgs e)
    {
        var button = sender as Button;
        sortOrder = button.Content.ToString();
        // Calls the Closed handler with null arguments, which it never reads, to uncheck and
        // re-enable butSetText.
        SetTextelPopup_Closed(null, null);    
    }
}
