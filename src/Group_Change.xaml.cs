/*
 * Lets the user split a class's students into group columns, move students between columns by
 * mouse or touch drag, add or delete groups, and save the result to the server. Loaded turns a
 * template ListBox into saved XAML, builds the columns from it and points parent at the visible
 * panel's children. It then fills them through one of two ShowGroup overloads: one for a fresh
 * even split of stuList, one for a saved grouping in groupDetails. The drag handlers share
 * dragSource, dragSourceStudents and isDrop, so the source must be recorded before Lb_Drop runs.
 * Saving walks parent in column order, skips the read-only 未分组 column, and posts through AddGroup
 * (new split) or AddGroup2 (edited grouping).
 */
using LayuiWPFStyle;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace RJ_Academic_Situation
{
    public partial class Group_Change : LayWindow
    {
        /// <summary>
        /// The students handed in by the caller. Loaded divides its count by number, and
        /// ShowGroup(stuList) splits it into columns.
        /// </summary>
        public ObservableCollection<model.Student> stuList = null;

        /// <summary>
        /// The slice ShowGroup is currently putting into a column. It is replaced on each pass of
        /// the split loop.
        /// </summary>
        private ObservableCollection<model.Student> students1 = null;
        /// <summary>
        /// Drag state set when a mouse or touch drag starts and read by Lb_Drop. It holds the
        /// column the student leaves and that column's own ItemsSource collection.
        /// </summary>
        private ObservableCollection<model.Student> dragSourceStudents = null;
        private ObservableCollection<model.Student> dropTargetStudents = null;
        /// <summary>
        /// DragOver and TouchMove arm it. Mouse down, touch down and the end of every drop clear
        /// it. Lb_Drop moves nothing while it is false.
        /// </summary>
        private bool isDrop = true;//允许拖拽动作发生

        /// <summary>
        /// hasUnassignedColumn is true when the last column in parent is the read-only 未分组 column.
        /// </summary>
        private bool hasUnassignedColumn = false;//判定最后一个队伍已创建
        /// <summary>
        /// XAML text of the template column, saved in Loaded. Every column made later is parsed
        /// from it: in Loaded, in btn_add_Click and for a new unassigned column in
        /// Img_MouseLeftButtonDown.
        /// </summary>
        private string xaml = null;
        private ListBox dragSource = null;

        /// <summary>
        /// Replaced in Loaded by the template column's ItemTemplate, which is then set on each
        /// parsed column.
        /// </summary>
        DataTemplate template = new DataTemplate();

        /// <summary>
        /// The saved grouping to edit, or null for a fresh split. It picks both the ShowGroup
        /// overload and the save path in button2_Click.
        /// </summary>
        private List<GroupDetail> groupDetails = null;
        /// <summary>
        /// Starts as every student of the main window. ShowGroup() removes each student it places
        /// in a saved group, so what remains fills the unassigned column.
        /// </summary>
        private List<model.Student> listStudent = new List<model.Student>();
        /// <summary>
        /// Maps "groupNumber&amp;groupDetailName&amp;id" to the students of that saved group.
        /// AddGroup2 uses it to tell which columns still match a saved group.
        /// </summary>
        private Dictionary<string, List<model.Student>> dicSource = new Dictionary<string, List<model.Student>>();
        /// <summary>
        /// When true, every group starts empty and all students begin in the unassigned column.
        /// </summary>
        private bool isEmpty = false;

        MainWindow mainWindow;
        /// <summary>
        /// Children of sp or sp2, whichever panel Loaded shows. All column indexing goes through
        /// it.
        /// </summary>
        UIElementCollection parent;
        /// <summary>
        /// How many groups were asked for. ShowGroup and Loaded divide by it, so a fresh split
        /// needs it above zero.
        /// </summary>
        private int number = 0;
        public Group_Change()
        {
            InitializeComponent();
        }

        public Group_Change(int count, ObservableCollection<model.Student> stu, bool is_empty = false, List<GroupDetail> details = null)
        {
            InitializeComponent();

            number = count;
            stuList = stu;
            flag = true;
            isEmpty = is_empty;
            groupDetails = details;

            // The main window must already be open: its Height is read on the next line, and later
            // code uses its screen mode, ids and student list.
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            this.Height = mainWindow.Height;
            this.Width = mainWindow.Width;
        }

        /// <summary>
        /// Splits students into number groups of total / number each, in list order. Each pass
        /// takes the first groupSize of what is left and removes them. Example: 23 students in 4
        /// groups gives groupSize = 5, four columns of 5, and the 3 left over go to the last column,
        /// titled 未分组. With isEmpty every group starts empty and all students stay for that last
        /// column.
        /// </summary>
        void ShowGroup(ObservableCollection<model.Student> students)
        {
            int total = students.Count;
            // Integer division drops the remainder. For example 23 / 4 gives 5. The remainder is
            // what ends up unassigned.
            int groupSize = total / number;
            if (total > number)
            {
                for (int i = 0; i < number; i++)
                {
                    // Takes a full group while more than groupSize students are left. When exactly
                    // groupSize are left, as on the last pass of 20 in 4 (total 5), the else
                    // branch takes all 5.
                    if (total > groupSize)
                    {
                        students1 = new ObservableCollection<model.Student>(students.Take(groupSize).ToList());
                        total -= groupSize;
                    }
                    else
                    {
                        students1 = new ObservableCollection<model.Student>(students.Take(total).ToList());
                    }

                    ListBox lb = parent[i] as ListBox;
                    lb.TouchDown += Lb_TouchDown;
                    lb.TouchMove += Lb_TouchMove;
                    lb.TouchUp += Lb_TouchUp;
                    lb.Drop += Lb_Drop;
                    lb.PreviewMouseLeftButtonDown += Lb_PreviewMouseLeftButtonDown;
                    // Registered with handledEventsToo = true, so Lb_MouseLeftButtonDown still
                    // clears isDrop when the ListBox or an item has already handled the press.
                    lb.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(Lb_MouseLeftButtonDown), true);
                    lb.DragOver += Lb_DragOver;
                    lb.AllowDrop = true;

                    if (!isEmpty)
                    {
                        lb.ItemsSource = students1;
                        // Rebuilds the remaining list without the students just placed, so the
                        // next pass's Take starts after them.
                        List<model.Student> alls = new List<model.Student>(students.ToList());
                        alls.RemoveAll(s => students1.Contains(s));
                        students = new ObservableCollection<model.Student>(alls);

                        // FindName on the control template only works because Loaded called
                        // ApplyTemplate on every column.
                        TextBlock tb = lb.Template.FindName("tb_group2", lb) as TextBlock;
                        tb.Text = students1.Count.ToString() + "人";
                    }
                    else
                    {
                        lb.ItemsSource = new ObservableCollection<model.Student>();

                        TextBlock tb = lb.Template.FindName("tb_group2", lb) as TextBlock;
                        tb.Text = "0人";
                    }

                    TextBox tb_group = lb.Template.FindName("tb_group1", lb) as TextBox;
                    Image img = lb.Template.FindName("btn_img", lb) as Image;
                    img.MouseLeftButtonDown += Img_MouseLeftButtonDown;
                    tb_group.Text = "第" + (i + 1).ToString() + "组";
                }

                // Each column gets 200 pixels on the big screen and 150 otherwise. Five columns
                // make the panel 1000 or 750 wide.
                if (mainWindow.is_big_screen)
                {
                    sp2.Width = parent.Count * 200;
                }
                else
                {
                    sp.Width = parent.Count * 150;
                }
            }
            else
            {
                // With no more students than groups, the whole list goes into the first column and
                // none is left for the unassigned one. The other groups start empty.
                for (int i = 0; i < number; i++)
                {
                    ListBox lb1 = parent[i] as ListBox;

                    if (!isEmpty && i == 0)
                    {
                        // Binds stuList itself rather than a copy, so drags into or out of this
                        // column add to or remove from stuList.
                        lb1.ItemsSource = stuList;
                        // Emptied so that the unassigned column below shows 0人 or is not set up at
                        // all.
                        students = new ObservableCollection<model.Student>();
                        TextBlock tb = lb1.Template.FindName("tb_group2", lb1) as TextBlock;
                        tb.Text = stuList.Count.ToString() + "人";
                    }
                    else
                    {
                        lb1.ItemsSource = new ObservableCollection<model.Student>();
                        TextBlock tb = lb1.Template.FindName("tb_group2", lb1) as TextBlock;
                        tb.Text = "0人";
                    }

                    lb1.Drop += Lb_Drop;
                    lb1.TouchDown += Lb_TouchDown;
                    lb1.TouchMove += Lb_TouchMove;
                    lb1.TouchUp += Lb_TouchUp;
                    lb1.DragOver += Lb_DragOver;
                    lb1.PreviewMouseLeftButtonDown += Lb_PreviewMouseLeftButtonDown;
                    lb1.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(Lb_MouseLeftButtonDown), true);

                    lb1.AllowDrop = true;
                    lb1.ApplyTemplate();
                    TextBox tb_group = lb1.Template.FindName("tb_group1", lb1) as TextBox;
                    Image img = lb1.Template.FindName("btn_img", lb1) as Image;
                    img.MouseLeftButtonDown += Img_MouseLeftButtonDown;
                    tb_group.Text = "第" + (i + 1).ToString() + "组";
                }

                if (mainWindow.is_big_screen)
                {
                    sp2.Width = parent.Count * 200;
                }
                else
                {
                    sp.Width = parent.Count * 150;
                }
            }

            // The last column becomes the unassigned column when Loaded reserved one (hasUnassignedColumn) or when
            // some students are left over.
            if (hasUnassignedColumn || students.Count > 0)
            {
                ListBox lb1 = parent[parent.Count - 1] as ListBox;
                // The last column's ItemTemplate is set to the first column's so all columns
                // render students the same way.
                lb1.ItemTemplate = (parent[0] as ListBox).ItemTemplate;
                lb1.ApplyTemplate();
                // The leftover collection becomes this column's ItemsSource, and later drops edit
                // it in place.
                lb1.ItemsSource = students;

                lb1.Drop += Lb_Drop;
                lb1.TouchDown += Lb_TouchDown;
                lb1.TouchMove += Lb_TouchMove;
                lb1.TouchUp += Lb_TouchUp;
                lb1.PreviewMouseLeftButtonDown += Lb_PreviewMouseLeftButtonDown;
                lb1.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(Lb_MouseLeftButtonDown), true);
                lb1.DragOver += Lb_DragOver;
                lb1.AllowDrop = true;

                TextBox tb_group = lb1.Template.FindName("tb_group1", lb1) as TextBox;
                TextBlock tb_count = lb1.Template.FindName("tb_group2", lb1) as TextBlock;
                tb_group.Text = "未分组";
                tb_group.IsReadOnly = true;
                tb_count.Text = students.Count.ToString() + "人";

                lb1.Visibility = Visibility.Visible;

                if (mainWindow.is_big_screen)
                {
                    sp2.Width = parent.Count * 200;
                }
                else
                {
                    sp.Width = parent.Count * 150;
                }
            }
        }

        /// <summary>
        /// Turns drop back on for every column in the shown panel. This undoes Lb_TouchMove, which
        /// turns it off on the column a touch drag starts from.
        /// </summary>
        private void Lb_TouchUp(object sender, TouchEventArgs e)
        {
            if (mainWindow.is_big_screen)
            {
                for (int i = 0; i < sp2.Children.Count; i++)
                {
                    ListBox lb = sp2.Children[i] as ListBox;
                    lb.AllowDrop = true;
                }
            }
            else
            {
                for (int i = 0; i < sp.Children.Count; i++)
                {
                    ListBox lb = sp.Children[i] as ListBox;
                    lb.AllowDrop = true;
                }
            }
        }

        private void Lb_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }

        /// <summary>
        /// Deletes the clicked group's column without losing its students. If there is an
        /// unassigned column, they are put in front of its students. If there is none, a nonempty
        /// deleted group creates a new read-only unassigned column at the end and sets hasUnassignedColumn. An empty
        /// group with no unassigned column just disappears.
        /// </summary>
        private void Img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            ListBox lb;
            if (mainWindow.is_big_screen)
            {
                // The delete image sits inside a column's template, so the column is found by
                // walking up to the ListBox named lb3 (big screen) or lb1.
                lb = Common.GetParentObject<ListBox>(img, "lb3");
            }
            else
            {
                lb = Common.GetParentObject<ListBox>(img, "lb1");
            }

            // The deleted column's own student collection. Depending on the branch below it is
            // merged into, or reused as, the unassigned column's list.
            ObservableCollection<model.Student> s3 = lb.ItemsSource as ObservableCollection<model.Student>;
            TextBox tb_group1 = lb.Template.FindName("tb_group1", lb) as TextBox;
            // Records the action in the application-wide log buffer.
            App.stringbuilder.AppendLine("点击删除分组：" + tb_group1.Text);
            // The column is removed first, so parent[parent.Count - 1] below is the unassigned
            // column whenever hasUnassignedColumn is true.
            parent.Remove(lb);
            if (hasUnassignedColumn)
            {
                ListBox lb2 = parent[parent.Count - 1] as ListBox;
                ObservableCollection<model.Student> s2 = lb2.ItemsSource as ObservableCollection<model.Student>;
                TextBox tb_group = lb2.Template.FindName("tb_group1", lb2) as TextBox;
                TextBlock tb_group2 = lb2.Template.FindName("tb_group2", lb2) as TextBlock;
                if (s2 != null && s2.Count > 0)
                {
                    // Builds a new collection, deleted group first, and rebinds the column to it.
                    // Its old collection object is no longer shown.
                    var all = new List<model.Student>(s3.ToList());
                    List<model.Student> ss2 = new List<model.Student>(s2.ToList());
                    all.AddRange(ss2);
                    ObservableCollection<model.Student> students = new ObservableCollection<model.Student>(all);

                    lb2.ItemsSource = students;
                    tb_group2.Text = students.Count.ToString() + "人";
                }
                else
                {
                    // An empty unassigned column takes over the deleted column's collection object
                    // directly.
                    lb2.ItemsSource = s3;
                    tb_group2.Text = s3.Count.ToString() + "人";
                }
            }
            else
            {
                if (s3 != null && s3.Count > 0)
                {
                    // The new unassigned column is parsed from the saved XAML like every other
                    // column. Its handlers are wired below because the parsed XAML carries none.
                    StringReader sr = new StringReader(xaml);
                    XmlReader xr = XmlReader.Create(sr);
                    UIElement rootElement = (UIElement)XamlReader.Load(xr);

                    ListBox lb2 = rootElement as ListBox;
                    parent.Add(lb2);
                    // The ItemTemplate is copied from the first remaining column.
                    lb2.ItemTemplate = (parent[0] as ListBox).ItemTemplate;
                    lb2.ApplyTemplate();
                    lb2.ItemsSource = s3;

                    lb2.Drop += Lb_Drop;
                    lb2.TouchDown += Lb_TouchDown;
                    lb2.TouchMove += Lb_TouchMove;
                    lb2.TouchUp += Lb_TouchUp;
                    lb2.PreviewMouseLeftButtonDown += Lb_PreviewMouseLeftButtonDown;
                    lb2.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(Lb_MouseLeftButtonDown), true);
                    lb2.DragOver += Lb_DragOver;
                    lb2.AllowDrop = true;

                    TextBox tb_group = lb2.Template.FindName("tb_group1", lb2) as TextBox;
                    TextBlock tb_group2 = lb2.Template.FindName("tb_group2", lb2) as TextBlock;
                    tb_group.Text = "未分组";
                    tb_group.IsReadOnly = true;
                    tb_group2.Text = s3.Count.ToString() + "人";

                    lb2.Visibility = Visibility.Visible;

                    // From here on, btn_add_Click inserts new groups in front of this column and
                    // deletes merge into it.
                    hasUnassignedColumn = true;
                }
            }

            if (mainWindow.is_big_screen)
            {
                sp2.Width = parent.Count * 200;
            }
            else
            {
                sp.Width = parent.Count * 150;
            }
        }

        private void Lb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Because handled events are included, this runs for every press on a column, even
            // after the preview handler's drag has finished. So a drop needs a fresh DragOver to
            // be armed again.
            isDrop = false;
        }

        private void Lb_DragOver(object sender, DragEventArgs e)
        {
            // Every drag movement over a column arms the next drop.
            isDrop = true;
        }

        #region list拖拽事件
        private void Lb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            // Recorded before the drag begins because Lb_Drop reads the source column and its
            // collection from these fields.
            dragSource = lb;
            dragSourceStudents = lb.ItemsSource as ObservableCollection<model.Student>;
            object data = GetDataFromListBox(dragSource, e.GetPosition(lb));
            if (data != null)
            {
                // DoDragDrop blocks until the drop or cancel. The data is the Student object under
                // the pointer, which Lb_Drop reads back by type.
                DragDrop.DoDragDrop(lb, data, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Moves one student from the column where the drag started (dragSource, dragSourceStudents) to this
        /// one and refreshes both headcounts. It is ignored unless DragOver armed isDrop. isDrop is
        /// cleared again at the end, so each drag moves at most one student.
        /// </summary>
        private void Lb_Drop(object sender, DragEventArgs e)
        {
            if (isDrop)
            {
                ListBox lb = (ListBox)sender;

                model.Student student = (e.Data.GetData(typeof(model.Student)) as model.Student);
                // The student is removed from the source before being added to the target. A drop
                // on the same column therefore moves the student to the end of that column, and
                // its headcount stays the same.
                dragSourceStudents.Remove(student);
                dropTargetStudents = lb.ItemsSource as ObservableCollection<model.Student>;
                // Edits the target's bound collection in place, so the column updates without
                // rebuilding its items.
                dropTargetStudents.Add(student);
                lb.ItemsSource = dropTargetStudents;

                dragSource.ItemsSource = dragSourceStudents;

                TextBlock tb = dragSource.Template.FindName("tb_group2", dragSource) as TextBlock;
                tb.Text = dragSourceStudents.Count.ToString() + "人";

                TextBlock tb_1 = lb.Template.FindName("tb_group2", lb) as TextBlock;

                // Lets the source column receive drops again after a touch drag turned its drop
                // off.
                dragSource.AllowDrop = true;

                tb_1.Text = dropTargetStudents.Count.ToString() + "人";

                Common.DoEvents();
            }
            isDrop = false;
        }
        #endregion

        /// <summary>
        /// 获取选择的item的数据
        /// </summary>
        private static object GetDataFromListBox(ListBox source, Point point)
        {
            // Hit-tests the point in the ListBox's own coordinates. The element hit is usually a
            // part inside an item container, not the container itself.
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    // ItemFromContainer returns UnsetValue for any element that is not an item
                    // container, so the loop keeps climbing the visual tree until it reaches one.
                    data = source.ItemContainerGenerator.ItemFromContainer(element);

                    if (data == DependencyProperty.UnsetValue)
                    {
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }

                    // Reaching the ListBox itself means the point was on an empty area or the
                    // header, not on an item, so there is nothing to drag.
                    if (element == source)
                    {
                        return null;
                    }
                }
                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }
            }
            return null;
        }

        private void LayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (mainWindow.is_big_screen)
            {
                // The height is set before saving so every parsed column inherits the window
                // height minus 260.
                lb3.Height = this.Height - 260;
                // XamlWriter output keeps no event handlers. That is why every handler is attached
                // in code to each parsed column.
                xaml = XamlWriter.Save(lb3);
                template = (sp2.Children[0] as ListBox).ItemTemplate;
                // Removes the design-time column so the panel holds only the parsed columns added
                // below.
                sp2.Children.Clear();
            }
            else
            {
                lb1.Height = this.Height - 260;
                xaml = XamlWriter.Save(lb1);
                template = (sp.Children[0] as ListBox).ItemTemplate;
                sp.Children.Clear();
            }

            int groupNumber = 0;

            if (groupDetails != null)
            {
                // Details are grouped by id, so groupCollects.Count is the number of saved groups.
                // For example, 3 groups with every student placed give groupNumber 2 and 3
                // columns, and 3 groups with some students unplaced give 4 columns.
                var groupCollects = groupDetails.GroupBy(c => c.id).ToList();
                // Only details that carry a studentId count as placed students when compared with
                // the main window's student list.
                var listDetail = groupDetails.FindAll(c => c.studentId != null);

                if (listDetail != null)
                {
                    // If every student already appears in a detail, no unassigned column is needed
                    // and there is one column per group. Otherwise one more column is made, and hasUnassignedColumn
                    // marks it as the unassigned one.
                    if (listDetail.Count == mainWindow.stuList.Count)
                    {
                        groupNumber = groupCollects.Count - 1;
                    }
                    else
                    {
                        groupNumber = groupCollects.Count;
                        hasUnassignedColumn = true;
                    }
                }
                else
                {
                    groupNumber = groupCollects.Count;
                    hasUnassignedColumn = true;
                }
            }
            else
            {
                // d.ToString contains "." only when the students don't divide evenly. For example,
                // 23/4 = 5.75 gives groupNumber = 4 and hasUnassignedColumn = true: four groups plus the unassigned
                // column, 5 columns in all. 20/4 = 5 gives groupNumber = 3, so 4 columns and no
                // unassigned one.
                double d = stuList.Count / (number * 1.0);
                if (!isEmpty)
                {
                    // InvariantCulture makes "." the decimal separator whatever the user's locale,
                    // so the test does not depend on regional settings.
                    if (d.ToString(System.Globalization.CultureInfo.InvariantCulture).Contains("."))
                    {
                        groupNumber = number;
                        hasUnassignedColumn = true;
                    }
                    else
                    {
                        groupNumber = number - 1;
                    }
                }
                else
                {
                    // With isEmpty, 30 students in 5 groups give groupNumber 5: five empty groups
                    // plus the unassigned column holding all 30.
                    groupNumber = number;
                    hasUnassignedColumn = true;
                }
            }

            // Makes groupNumber + 1 columns, each parsed anew so that each one is a separate
            // ListBox. groupNumber 4 gives 5 columns.
            for (int i = 0; i < groupNumber + 1; i++)
            {
                StringReader sr = new StringReader(xaml);
                XmlReader xr = XmlReader.Create(sr);
                UIElement rootElement = (UIElement)XamlReader.Load(xr);
                if (mainWindow.is_big_screen)
                {
                    // ApplyTemplate right after adding makes the template parts (tb_group1,
                    // tb_group2, tb_group3, btn_img) findable when ShowGroup fills the column.
                    sp2.Children.Add(rootElement);
                    (sp2.Children[i] as ListBox).ItemTemplate = template;
                    (sp2.Children[i] as ListBox).ApplyTemplate();
                }
                else
                {
                    sp.Children.Add(rootElement);
                    (sp.Children[i] as ListBox).ItemTemplate = template;
                    (sp.Children[i] as ListBox).ApplyTemplate();
                }
            }

            // With groupNumber 0 the loop made only one column, so a second one is added and hasUnassignedColumn
            // keeps it as the unassigned column, which ShowGroup then sets up.
            if (groupNumber == 0)
            {
                hasUnassignedColumn = true;
                StringReader sr = new StringReader(xaml);
                XmlReader xr = XmlReader.Create(sr);
                UIElement rootElement = (UIElement)XamlReader.Load(xr);
                if (mainWindow.is_big_screen)
                {
                    sp2.Children.Add(rootElement);
                    (sp2.Children[1] as ListBox).ItemTemplate = template;
                    (sp2.Children[1] as ListBox).ApplyTemplate();
                }
                else
                {
                    sp.Children.Add(rootElement);
                    (sp.Children[1] as ListBox).ItemTemplate = template;
                    (sp.Children[1] as ListBox).ApplyTemplate();
                }
            }

            // parent points at the Children of whichever panel is shown. All later code indexes
            // columns through it, and the unassigned column is last whenever hasUnassignedColumn is true.
            if (mainWindow.is_big_screen)
            {
                parent = sp2.Children;
                scr2.Visibility = Visibility.Visible;
                scr.Visibility = Visibility.Collapsed;
            }
            else
            {
                parent = sp.Children;
                scr2.Visibility = Visibility.Collapsed;
                scr.Visibility = Visibility.Visible;
            }

            // A saved grouping is shown as saved. Otherwise stuList is split evenly.
            if (groupDetails != null)
            {
                ShowGroup();
            }
            else
            {
                ShowGroup(stuList);
            }
        }

        private void ShowGroup()
        {
            // Each distinct id is one saved group. Its details list the students in it.
            var groupCollect = groupDetails.GroupBy(c => c.id);
            int i = 0;

            // Starts with every student. Each group's members are removed below, so only unplaced
            // students remain.
            listStudent.AddRange(mainWindow.stuList);
            foreach (var item in groupCollect)
            {
                List<model.Student> list = mainWindow.stuList.FindAll(c =>
               {
                   // Student ids are matched as strings, so a student belongs to this group when
                   // any of its details has the same id text.
                   GroupDetail t = item.ToList().Find(z => z.studentId.ToString().Equals(c.studentId.ToString()));
                   if (t != null)
                   {
                       return true;
                   }
                   else
                   {
                       return false;
                   }
               });
                var d = item.ToList();
                if (list != null)
                {
                    // The key joins number, name and id with "&". The id differs per group, so Add
                    // does not meet a duplicate key.
                    dicSource.Add(d[0].groupNumber.ToString() + "&" + d[0].groupDetailName + "&" + d[0].id, list);
                }
                else
                {
                    dicSource.Add(d[0].groupNumber.ToString() + "&" + d[0].groupDetailName + "&" + d[0].id, new List<model.Student>());
                }

                listStudent.RemoveAll(c => list.Contains(c));

                // Columns are filled in grouping order, one per saved group, from index 0.
                ListBox lb = parent[i] as ListBox;
                if (list != null && list.Count > 0)
                {
                    ObservableCollection<model.Student> studentList = new ObservableCollection<model.Student>(list);
                    lb.ItemsSource = studentList;

                    TextBlock tb_group = lb.Template.FindName("tb_group2", lb) as TextBlock;
                    tb_group.Text = studentList.Count.ToString() + "人";
                }
                else
                {
                    lb.ItemsSource = new ObservableCollection<model.Student>();

                    TextBlock tb_group = lb.Template.FindName("tb_group2", lb) as TextBlock;
                    tb_group.Text = "0人";
                }

                // The saved group id is put in tb_group3. AddGroup2 reads it back to match the
                // column with its dicSource entry.
                TextBlock tb_id = lb.Template.FindName("tb_group3", lb) as TextBlock;
                tb_id.Text = d[0].id.ToString();

                lb.Drop += Lb_Drop;
                lb.TouchDown += Lb_TouchDown;
                lb.TouchMove += Lb_TouchMove;
                lb.TouchUp += Lb_TouchUp;
                lb.PreviewMouseLeftButtonDown += Lb_PreviewMouseLeftButtonDown;
                lb.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(Lb_MouseLeftButtonDown), true);
                lb.DragOver += Lb_DragOver;
                lb.AllowDrop = true;

                TextBox tb_group_name = lb.Template.FindName("tb_group1", lb) as TextBox;
                Image img = lb.Template.FindName("btn_img", lb) as Image;
                img.MouseLeftButtonDown += Img_MouseLeftButtonDown;
                // A saved name is shown as is. A group without one is named by its position, for
                // example 第2组 for the second column.
                tb_group_name.Text = string.IsNullOrEmpty(d[0].groupDetailName) ? "第" + (i + 1).ToString() + "组" : d[0].groupDetailName;

                i++;
            }

            // The last column becomes the unassigned column when Loaded reserved one (hasUnassignedColumn) or when
            // some students belong to no group.
            if (hasUnassignedColumn || listStudent.Count > 0)
            {
                ListBox lb1 = parent[parent.Count - 1] as ListBox;
                lb1.ItemTemplate = (parent[0] as ListBox).ItemTemplate;
                lb1.ApplyTemplate();
                       
                // Shows a copy of listStudent, so drags change the column's collection but not
                // listStudent.
                lb1.ItemsSource = new ObservableCollection<model.Student>(listStudent);

                lb1.Drop += Lb_Drop;
                lb1.TouchDown += Lb_TouchDown;
                lb1.TouchMove += Lb_TouchMove;
                lb1.TouchUp += Lb_TouchUp;
                lb1.PreviewMouseLeftButtonDown += Lb_PreviewMouseLeftButtonDown;
                lb1.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(Lb_MouseLeftButtonDown), true);
                lb1.DragOver += Lb_DragOver;
                lb1.AllowDrop = true;

                TextBox tb_group = lb1.Template.FindName("tb_group1", lb1) as TextBox;
                TextBlock tb_count = lb1.Template.FindName("tb_group2", lb1) as TextBlock;
                tb_group.Text = "未分组";
                tb_group.IsReadOnly = true;
                tb_count.Text = listStudent.Count.ToString() + "人";

                lb1.Visibility = Visibility.Visible;

                if (mainWindow.is_big_screen)
                {
                    sp2.Width = parent.Count * 200;
                }
                else
                {
                    sp.Width = parent.Count * 150;
                }
            }

            if (mainWindow.is_big_screen)
            {
                sp2.Width = parent.Count * 200;
            }
            else
            {
                sp.Width = parent.Count * 150;
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Cancel: nothing is posted. The background window is closed if one is open, and the
            // main window is brought forward.
            App.stringbuilder.AppendLine("取消分组");
            Backgroud_Window w = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Backgroud_Window) as Backgroud_Window;
            if (w != null)
            {
                w.Close();
            }
            this.Close();

            MainWindow m = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            m.Activate();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("保存分组");
            if (groupDetails != null)
            {
                // Editing a saved grouping posts with AddGroup2. A fresh split posts with AddGroup
                // after the UI thread sleeps 300 ms.
                AddGroup2();
            }
            else
            {
                Thread.Sleep(300);
                AddGroup();
            }

            Backgroud_Window w = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Backgroud_Window) as Backgroud_Window;
            if (w != null)
            {
                w.Close();
            }

            this.Close();

            // Calls the main window's button2_Click after the save and after this window is
            // closed.
            mainWindow.button2_Click(null, null);
            mainWindow.Activate();
        }

        private void AddGroup2()
        {
            // Columns are read in on-screen order, so a column's index + 1 is the groupNumber
            // sent.
            int c = parent.Count;
            List<GroupDetail> groupDetails1 = new List<GroupDetail>();
            ClassGroup group = new ClassGroup();
            // Only the existing group id is sent for the group itself.
            group.id = mainWindow.group_id;
            for (int i = 0; i < c; i++)
            {
                ListBox lb = parent[i] as ListBox;
                TextBox tb_group = lb.Template.FindName("tb_group1", lb) as TextBox;
                TextBlock tb_id = lb.Template.FindName("tb_group3", lb) as TextBlock;
                // The unassigned column is never saved. Its students are sent in no group.
                if (tb_group.Text.Equals("未分组"))
                {
                    continue;
                }
                else
                {
                    ObservableCollection<model.Student> stus = lb.ItemsSource as ObservableCollection<model.Student>;

                    bool matchedSavedGroup = false;
                    foreach (var item in dicSource)
                    {
                        // Splits the key at its first and last "&". "2&A&B&17" gives number 2,
                        // name "A&B" and id "17", so an "&" inside a name still parses.
                        int number = Convert.ToInt32(item.Key.Substring(0, item.Key.IndexOf("&")));
                        string name = item.Key.Substring(item.Key.IndexOf("&") + 1, item.Key.LastIndexOf("&") - item.Key.IndexOf("&") - 1);
                        string id = item.Key.Substring(item.Key.LastIndexOf("&") + 1);

                        // Same name and same id as a saved group means the column is still that
                        // group under its old name.
                        if (name.Equals(tb_group.Text) && id.Equals(tb_id.Text))
                        {
                            if (stus != null && stus.Count > 0)
                            {
                                // The students must equal the saved set exactly: every one
                                // contained and the same count. An empty column never matches.
                                if (stus.All(item.Value.Contains) && stus.Count == item.Value.Count)
                                {
                                    GroupDetail groupDetail = new GroupDetail();
                                    // Each detail's id is its group id, so the detail of the first
                                    // saved student gives the group id to send.
                                    groupDetail.id = groupDetails.Find(g => item.Value[0].studentId.Equals(g.studentId)).id;
                                    groupDetails1.Add(groupDetail);
                                    // groupNumber is sent only when the column has moved. A saved
                                    // group 2 now in the third column (i = 2) sends 3. If it is
                                    // still second, no number is set.
                                    if (i + 1 != number)
                                    {
                                        groupDetail.groupNumber = i + 1;
                                    }

                                    matchedSavedGroup = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // A column whose name or id differs but whose students equal a saved
                            // group's is sent as that group, with the new position and name.
                            if (stus != null && stus.Count > 0)
                            {
                                if (stus.All(item.Value.Contains) && stus.Count == item.Value.Count)
                                {
                                    GroupDetail groupDetail = new GroupDetail();
                                    groupDetail.id = groupDetails.Find(g => item.Value[0].studentId.Equals(g.studentId)).id;
                                    groupDetail.groupNumber = i + 1;
                                    groupDetail.groupDetailName = tb_group.Text;
                                    groupDetails1.Add(groupDetail);

                                    matchedSavedGroup = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (matchedSavedGroup)
                    {
                        continue;
                    }

                    // Any other column, including an empty one, is sent as a new detail under the
                    // current group id, listing its students by identityId.
                    GroupDetail groupDetail1 = new GroupDetail();
                    groupDetail1.groupId = mainWindow.group_id;
                    groupDetail1.groupNumber = i + 1;
                    groupDetail1.groupDetailName = tb_group.Text;
                    groupDetails1.Add(groupDetail1);

                    if (stus != null && stus.Count > 0)
                    {
                        List<GroupDetailTo> groupDetailTos = new List<GroupDetailTo>();
                        foreach (var item in stus)
                        {
                            GroupDetailTo groupDetailTo = new GroupDetailTo();
                            groupDetailTo.identityId = item.studentId;
                            groupDetailTos.Add(groupDetailTo);
                        }

                        groupDetail1.groupDetailTos = groupDetailTos;
                    }
                }
            }

            // Nothing is posted when every column is the unassigned one.
            if (groupDetails1.Count > 0)
            {
                GroupBean groupBean = new GroupBean();
                groupBean.group = group;
                groupBean.groupDetailBeans = groupDetails1;

                string action = "schoolApp/v1/hdkt_pc/addGroupDetail";
                ResponseModel<List<object>> result ;
                while (true)
                {
                    // The post runs on the thread pool and .Result waits for it. The UI thread
                    // stays blocked, but the continuation doesn't need it. Code 2001 is handled as
                    // an expired login: the token is refreshed and the post is repeated. If no
                    // user is stored, or renewal gives back the refused token, the main window's
                    // StackPanel_MouseLeftButtonDown_3 runs and saving stops. Any other code ends
                    // the loop.
                    result = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<object>>>(action, groupBean)).Result;
                    if (result.Code.Equals(2001))
                    {
                        UserBean userBean = GlobalAll.GetUserInfoPC();
                        if (userBean == null || userBean.acctToken == HttpRequest.token)
                        {
                            mainWindow.StackPanel_MouseLeftButtonDown_3(null, null);
                            break;
                        }
                        HttpRequest.token = userBean.acctToken;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        private void AddGroup()
        {
            int c = parent.Count;
            List<GroupDetail> groupDetails1 = new List<GroupDetail>();
            ClassGroup group = null;
            // With an existing group only its id is sent. Otherwise a new ClassGroup is built from
            // the first group column below.
            if (mainWindow.is_have_group)
            {
                group = new ClassGroup();
                group.id = mainWindow.group_id;
            }
           
            for (int i = 0; i < c; i++)
            {
                // Each column is visited once, left to right, and i + 1 becomes that column's
                // groupNumber.
                ListBox lb = parent[i] as ListBox;
                TextBox tb_group = lb.Template.FindName("tb_group1", lb) as TextBox;
                if (tb_group.Text.Equals("未分组"))
                {
                    continue;
                }

                ObservableCollection<model.Student> stus = lb.ItemsSource as ObservableCollection<model.Student>;
                if (mainWindow.is_have_group)
                {
                    GroupDetail groupDetail = new GroupDetail();
                    groupDetail.groupId = mainWindow.group_id;
                    groupDetail.groupNumber = i + 1;
                    groupDetail.groupDetailName = tb_group.Text;
                    groupDetails1.Add(groupDetail);

                    if (stus != null && stus.Count > 0)
                    {
                        List<GroupDetailTo> groupDetailTos = new List<GroupDetailTo>();
                        foreach (var item in stus)
                        {
                            GroupDetailTo groupDetailTo = new GroupDetailTo();
                            groupDetailTo.identityId = item.studentId;
                            groupDetailTos.Add(groupDetailTo);
                        }

                        groupDetail.groupDetailTos = groupDetailTos;
                    }
                }
                else
                {
                    // Setting is_have_group on the main window here sends every later column
                    // through the branch above. The ClassGroup built here is the one posted.
                    mainWindow.is_have_group = true;
                    group = new ClassGroup();
                    // long.Parse throws FormatException if the main window's class or teacher id
                    // is not numeric text.
                    group.classId = long.Parse(mainWindow.class_id);
                    group.subjectId = Convert.ToInt32(mainWindow.subject_id);
                    group.createBy = long.Parse(mainWindow.teacherUserId);

                    GroupDetail groupDetail = new GroupDetail();
                    groupDetail.groupId = mainWindow.group_id;
                    groupDetail.groupDetailName = tb_group.Text;
                    groupDetail.groupNumber = i + 1;
                    groupDetails1.Add(groupDetail);

                    if (stus != null && stus.Count > 0)
                    {
                        List<GroupDetailTo> groupDetailTos = new List<GroupDetailTo>();
                        foreach (var item in stus)
                        {
                            GroupDetailTo groupDetailTo = new GroupDetailTo();
                            groupDetailTo.identityId = item.studentId;
                            groupDetailTos.Add(groupDetailTo);
                        }

                        groupDetail.groupDetailTos = groupDetailTos;
                    }
                }
            }

            if (groupDetails1.Count > 0)
            {
                GroupBean groupBean = new GroupBean();
                groupBean.group = group;
                groupBean.groupDetailBeans = groupDetails1;

                string action = "schoolApp/v1/hdkt_pc/addGroup";
                ResponseModel<List<object>> result ;
                while (true)
                {
                    // Posts to the addGroup action with the same 2001 token-renewal loop as
                    // AddGroup2.
                    result = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<object>>>(action, groupBean)).Result;
                    if (result.Code.Equals(2001))
                    {
                        UserBean userBean = GlobalAll.GetUserInfoPC();
                        if (userBean == null || userBean.acctToken == HttpRequest.token)
                        {
                            mainWindow.StackPanel_MouseLeftButtonDown_3(null, null);
                            break;
                        }
                        HttpRequest.token = userBean.acctToken;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        private void btn_sub_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("点击减少分组");
            // Enters delete mode: each column gets the 删除分组 tooltip on its delete image, and only
            // columns not named 未分组 have that image made visible.
            int count = parent.Count;
            for (int i = 0; i < count; i++)
            {
                ListBox lb = parent[i] as ListBox;
                Image img = lb.Template.FindName("btn_img", lb) as Image;
                TextBox tb_group = lb.Template.FindName("tb_group1", lb) as TextBox;
                if (!tb_group.Text.Equals("未分组"))
                {
                    img.Visibility = Visibility.Visible;
                }
                img.ToolTip = "删除分组";
            }
        }

        /// <summary>
        /// Adds an empty group. When hasUnassignedColumn is true it goes in front of the unassigned column, which
        /// must stay last, and is numbered Count - 1. Otherwise it goes at the end.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("点击增加分组");
            // The new group column is parsed from the saved XAML. ApplyTemplate is called so its
            // template parts exist before FindName.
            StringReader sr = new StringReader(xaml);
            XmlReader xr = XmlReader.Create(sr);
            UIElement rootElement = (UIElement)XamlReader.Load(xr);

            ListBox lb1 = rootElement as ListBox;
            ListBox lb2 = null;
            lb1.ApplyTemplate();

           
            if (hasUnassignedColumn)
            {
                // The unassigned column is taken off and added back after the new one, so it stays
                // last.
                ListBox lb = parent[parent.Count - 1] as ListBox;
                parent.Remove(lb);
                parent.Add(lb1);
                parent.Add(lb);
                lb.ApplyTemplate();
                // lb2 is the same new column as lb1, found by position. Its delete image gets the
                // delete handler.
                lb2 = parent[parent.Count - 2] as ListBox;
            }
            else
            {
                parent.Add(lb1);
                lb2 = parent[parent.Count - 1] as ListBox;
            }

            Image img = lb2.Template.FindName("btn_img", lb2) as Image;
            img.MouseLeftButtonDown += Img_MouseLeftButtonDown;

            lb1.ItemTemplate = template;
            TextBox tb_group = lb1.Template.FindName("tb_group1", lb1) as TextBox;
            TextBlock tb_count = lb1.Template.FindName("tb_group2", lb1) as TextBlock;
            if (hasUnassignedColumn)
            {
                // The new column is numbered by its position. With 4 groups plus the unassigned
                // column, parent has 6 entries after the insert, and the name is 第5组.
                tb_group.Text = "第" + (parent.Count - 1).ToString() + "组";
            }
            else
            {
                tb_group.Text = "第" + parent.Count.ToString() + "组";
            }
            
            lb1.ItemsSource = new ObservableCollection<model.Student>();

            lb1.Drop += Lb_Drop;
            lb1.TouchDown += Lb_TouchDown;
            lb1.TouchMove += Lb_TouchMove;
            lb1.TouchUp += Lb_TouchUp;
            lb1.PreviewMouseLeftButtonDown += Lb_PreviewMouseLeftButtonDown;
            lb1.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(Lb_MouseLeftButtonDown), true);
            lb1.DragOver += Lb_DragOver;
            lb1.AllowDrop = true;

            tb_count.Text = "0人";

            if (mainWindow.is_big_screen)
            {
                sp2.Width = parent.Count * 200;
            }
            else
            {
                sp.Width = parent.Count * 150;
            }

            // The loop below covers every group column before the new one. It subtracts the new
            // column and, if present, the unassigned column.
            int count = parent.Count;

            if (hasUnassignedColumn)
            {
                count -= 2;
            }
            else
            {
                count -= 1;
            }

            for (int i = 0; i < count; i++)
            {
                ListBox lb = parent[i] as ListBox;
                TextBox tb_name = lb.Template.FindName("tb_group1", lb) as TextBox;
                // Any group column left with an empty name gets its positional name back.
                tb_name.Text = string.IsNullOrEmpty(tb_name.Text) ? "第" + (i + 1).ToString() + "组" : tb_name.Text;
                Image img1 = lb.Template.FindName("btn_img", lb) as Image;
                // Hides every delete image on those columns, which ends delete mode after an add.
                img1.Visibility = Visibility.Hidden;
            }
            Common.DoEvents();
        }

        private void Lb_TouchMove(object sender, TouchEventArgs e)
        {
            // A touch drag arms isDrop itself, so Lb_Drop still accepts it.
            isDrop = true;
            ListBox lb = (ListBox)sender;
            // Drop is turned off on the source column so a touch drag cannot land on the column it
            // left. Lb_TouchUp turns it back on.
            lb.AllowDrop = false;
            dragSource = lb;
            dragSourceStudents = lb.ItemsSource as ObservableCollection<model.Student>;
            Point curPos = e.GetTouchPoint(lb).Position;
            object data = GetDataFromListBox(dragSource, curPos);
            if (data != null)
            {
                // Runs on each touch move that finds an item under the finger, and blocks until
                // that drag is dropped or cancelled.
                DragDrop.DoDragDrop(lb, data, DragDropEffects.Move);
            }
        }

        private void Lb_TouchDown(object sender, TouchEventArgs e)
        {
            // A new touch disarms drops until a move or DragOver arms them again.
            isDrop = false;
        }

        private void btn_sub_TouchDown(object sender, TouchEventArgs e)
        {
            // btn_sub_Click, btn_add_Click, button1_Click and button2_Click read neither sender
            // nor e, so passing null is enough.
            btn_sub_Click(null,null);
        }

        private void btn_add_TouchDown(object sender, TouchEventArgs e)
        {
            btn_add_Click(null, null);
        }

        private void button1_TouchDown(object sender, TouchEventArgs e)
        {
            button1_Click(null, null);
        }

        private void button2_TouchDown(object sender, TouchEventArgs e)
        {
            button2_Click(null, null);
        }

        private void LayWindow_Closed(object sender, EventArgs e)
        {
            // Re-enables the main window whenever this window closes, whether by cancel, by save
            // or otherwise.
            mainWindow.IsEnabled = true;
        }
    }
}
