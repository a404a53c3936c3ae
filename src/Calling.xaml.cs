/*
 * Picks students or groups at random for MainWindow. A start action plays a sound and starts a
 * timer whose first tick cycles random names on screen for about three seconds, then settles on
 * the final pick. Student draws take candidates from MainWindow.stuList, and the final pick skips
 * anyone already in MainWindow.exceptList until too few remain; each result is then added to that
 * list. Group draws pick one distinct group from MainWindow.groupDetails. Several picked students
 * become clickable cards cloned from the student1 template, whose check marks drive selectedCount,
 * and button3 closes this window and opens a ScoreWindow for the group, the checked students or
 * the single pick.
 */
using LayuiWPFStyle;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Ink;
using System.Windows.Threading;
using Size = System.Drawing.Size;
using Brush = System.Windows.Media.Brush;
using Image = System.Windows.Controls.Image;
using System.Xml;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Calling.xaml 的交互逻辑
    /// </summary>
    public partial class Calling : LayWindow
    {

        /// <summary>
        /// Pool for the student draw. It is refilled from mainWindow.stuList in the constructor, on
        /// each start and on a student redraw, and its size minus one is the highest pick count the
        /// add control allows.
        /// </summary>
        private List<Student> list = new List<Student>();
        /// <summary>
        /// One entry per distinct group id. StartGroup rebuilds it from mainWindow.groupDetails,
        /// which can hold several rows with the same id.
        /// </summary>
        private List<GroupDetail> groupList = new List<GroupDetail>();
        /// <summary>
        /// Final students of the latest draw. It is cleared when a draw settles and is then read by
        /// LoadStu and button3_Click.
        /// </summary>
        public List<Student> selectedList;
        /// <summary>
        /// Final group of the latest group draw; button3_Click reads only its first entry.
        /// </summary>
        public List<GroupDetail> selectedList2;
        /// <summary>
        /// totalCount is the number of cards LoadStu built and selectedCount is how many count as
        /// checked. When the two are equal, button3 shows its group label and button3_Click passes
        /// selectedList unchanged.
        /// </summary>
        private int totalCount = 0;
        private int selectedCount = 0;

        private MainWindow mainWindow;
        /// <summary>
        /// Time the draw began. Both draw loops stop when the clock, read to the whole second,
        /// reaches this value plus three seconds.
        /// </summary>
        private DateTime drawStart;
        /// <summary>
        /// timer drives the student draw and timer2 the group draw. Each handler stops its timer at
        /// once, so only the first tick is used, and that tick runs the draw to its end.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private DispatcherTimer timer2 = new DispatcherTimer();
        /// <summary>
        /// The student1 card saved as XAML text, so LoadStu can parse a fresh copy of it for each
        /// pick.
        /// </summary>
        private string xaml;
        private Grid g_student;
        /// <summary>
        /// is_group forces group mode even when mainWindow.group1 is hidden. is_open_music tells
        /// Mp_MediaEnded whether a draw is still running.
        /// </summary>
        private bool is_group = false;
        private bool is_open_music = false;
        public Calling(bool isGroup = false)
        {
            InitializeComponent();
            if (!GlobalAll.StylusDevice)
            {
                big = true;
            }
            is_group = isGroup;
            // sub starts disabled with its tb1 glyph set to #E5EEF2, the same state
            // sub_MouseLeftButtonDown sets when the count reaches 1.
            sub.IsEnabled = false;
            var bc = new BrushConverter();
            tb1.Foreground = (Brush)bc.ConvertFrom("#E5EEF2");
            // The constructor needs an open MainWindow, because mainWindow.stuList is read right
            // after this lookup.
            mainWindow = (MainWindow)Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow);
            list.AddRange(mainWindow.stuList);
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += selectStudent;
            timer2.Interval = TimeSpan.FromMilliseconds(500);
            timer2.Tick += selectGroup;
            selectedList = new List<Student>();
            selectedList2 = new List<GroupDetail>();
            // The template is serialised here, before any draw has changed it.
            xaml = System.Windows.Markup.XamlWriter.Save(student1);

            mp.MediaEnded += Mp_MediaEnded;
            // On a big screen the window takes 64% of the work area in each direction. For
            // example, a 1920×1040 work area gives a 1228.8×665.6 window.
            if (mainWindow.is_big_screen)
            {
                this.Height = SystemParameters.WorkArea.Height * 0.64;
                this.Width = SystemParameters.WorkArea.Width * 0.64;
            }
            // The count controls are hooked for both touch and mouse. The touch handlers call the
            // mouse handlers themselves.
            sub.TouchDown += sub_TouchDown;
            add.TouchDown += add_TouchDown;
            sub.MouseLeftButtonDown += sub_MouseLeftButtonDown;
            add.MouseLeftButtonDown += add_MouseLeftButtonDown;
            // Group mode skips the start button: the group draw begins as soon as the window is
            // built.
            if (mainWindow.group1.Visibility == Visibility.Visible || is_group)
            {
                StartGroup();
            }
        }
        private void StartGroup()
        {
            // Switches to the draw view and hides the avatar column and the picture, which
            // selectGroup never sets.
            button1.Visibility = Visibility.Hidden;
            grid2.Visibility = Visibility.Visible;
            option1.Visibility = Visibility.Hidden;
            option2.Visibility = Visibility.Visible;
            scr.Visibility = Visibility.Hidden;
            person1.Visibility = Visibility.Visible;
            person1.ColumnDefinitions[0].Width = new GridLength(0);
            pic.Visibility = Visibility.Hidden;
            // button2 and button3 stay disabled until the draw settles, so a redraw or scoring
            // can't start in the middle of a draw.
            button2.IsEnabled = false;
            button3.IsEnabled = false;
            drawStart = DateTime.Now;
            is_open_music = true;
            mp.Source = new Uri("music/calling.mp3", UriKind.Relative);
            mp.Play();
            groupList.Clear();
            // Ids are compared as strings, and the first row of each id is kept. For example, rows
            // with ids 1, 1, 2, 2, 2 give groupList two entries.
            foreach (var item in mainWindow.groupDetails)
            {
                if (!groupList.Exists(c => c.id.ToString().Equals(item.id.ToString())))
                {
                    groupList.Add(item);
                }
            }
            timer2.Start();
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Starts a student draw: it shows the draw view, refreshes list from
            // mainWindow.stuList, plays the sound and starts timer, whose first tick runs
            // selectStudent.
            App.stringbuilder.AppendLine("点击开始抽选");
            button1.Visibility = Visibility.Hidden;
            grid2.Visibility = Visibility.Visible;
            option1.Visibility = Visibility.Hidden;
            option2.Visibility = Visibility.Visible;
            scr.Visibility = Visibility.Hidden;
            person1.Visibility = Visibility.Visible;
            button2.IsEnabled = false;
            button3.IsEnabled = false;
            drawStart = DateTime.Now;
            is_open_music = true;
            list.Clear();
            list.AddRange(mainWindow.stuList);
            mp.Source = new Uri("music/calling.mp3", UriKind.Relative);
            mp.Play();
            timer.Start();
        }

        private void Mp_MediaEnded(object sender, RoutedEventArgs e)
        {
            // While a draw is running, the track is stopped and rewound to its start; otherwise it
            // is only stopped.
            if (!is_open_music)
            {
                mp.Stop();
            }
            else
            {
                mp.Stop();
                mp.Position = TimeSpan.Zero;
            }
        }

        private void selectStudent(object sender, EventArgs e)
        {
            // The first tick runs the whole draw in the loop below. The timer stops here, so no
            // later tick enters the loop again while DoEvents lets the dispatcher run.
            timer.Stop();
            while (true)
            {
                // The loop ends when the current time, formatted to whole seconds, equals
                // drawStart plus 3 s. For example, a drawStart of 10:00:05.7 gives the target
                // 10:00:08, which arrives 2.3 to 3.3 s after the start.
                if (drawStart.AddSeconds(3).ToString("yyyy-MM-dd HH:mm:ss").Equals(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")))
                {
                    {
                        // When the draw settles, the music flag is cleared and the player is
                        // emptied before the pick is made.
                        is_open_music = false;
                        mp.Source = null;
                        mp.Stop();
                        selectedList.Clear();
                        timer.Stop();
                        // num.Text must hold a whole number, or Convert.ToInt32 throws.
                        int requestedCount = Convert.ToInt32(num.Text);
                        // Candidates are list minus everyone already drawn. For example, with 40
                        // students, 38 already drawn and 3 requested, only 2 remain, so exceptList
                        // is emptied and all 40 become candidates again.
                        List<Student> copyList = list.Except(mainWindow.exceptList).ToList();
                        if (copyList.Count < requestedCount)//不够用，重置已抽取名单
                        {
                            mainWindow.exceptList = new List<Student>();
                            copyList = list.Except(mainWindow.exceptList).ToList();
                        }
                        // A single pick is shown in the large view and its name and avatar are
                        // passed to mainWindow. Several picks are shown as cards through LoadStu.
                        if (num.Text.Equals("1"))
                        {
                            Random rd = new Random();
                            int index = rd.Next(copyList.Count);
                            string name = copyList[index].userName;
                            string imgpath = copyList[index].avatar;
                            mainWindow.img = imgpath;
                            mainWindow.stu_name = name;
                            student.Text = name;
                            // The avatar file is read fully into a byte array and decoded from a
                            // MemoryStream, and the stream and Bitmap are closed right after
                            // conversion.
                            byte[] bt = File.ReadAllBytes(imgpath);
                            MemoryStream ms = new MemoryStream(bt);
                            Bitmap bit = new Bitmap(ms);
                            BitmapSource bs = mainWindow.ToBitmapSource(bit);
                            ms.Close();
                            bit.Dispose();
                            pic.Source = bs;
                            button2.IsEnabled = true;
                            button3.IsEnabled = true;
                            selectedList.Add(copyList[index]);
                            // Adding the pick to exceptList keeps it out of later final picks
                            // until the pool runs short.
                            mainWindow.exceptList.AddRange(selectedList);
                            // DoEvents lets the window repaint with the result before the handler
                            // returns.
                            Common.DoEvents();
                            return;
                        }
                        Random ra = new Random();
                        for (int j = 0; j < requestedCount; j++)
                        {
                            int indexRa = ra.Next(copyList.Count);
                            selectedList.Add(copyList[indexRa]);
                            // Each pick is removed from the pool, so one draw never holds the same
                            // student twice. This needs requestedCount to be no more than
                            // copyList.Count, which the reset above provides.
                            copyList.Remove(copyList[indexRa]);
                        }
                        mainWindow.exceptList.AddRange(selectedList);
                        // LoadStu builds one card per picked student, and person1, the single-pick
                        // view, is then hidden.
                        LoadStu();
                        person1.Visibility = Visibility.Hidden;
                        button2.IsEnabled = true;
                        button3.IsEnabled = true;
                        break;
                    }
                }
                {
                    // Before the deadline, each pass shows a random student from the full list,
                    // with repeats allowed, then repaints and waits 100 ms.
                    Random rd = new Random();
                    int index = rd.Next(list.Count);
                    string name = list[index].userName;
                    string imgpath = list[index].avatar;
                    student.Text = name;
                    byte[] bt = File.ReadAllBytes(imgpath);
                    MemoryStream ms = new MemoryStream(bt);
                    Bitmap bit = new Bitmap(ms);
                    BitmapSource bs = mainWindow.ToBitmapSource(bit);
                    ms.Close();
                    bit.Dispose();
                    pic.Source = bs;
                    Common.DoEvents();
                }
                Thread.Sleep(100);
            }
        }
        private void selectGroup(object sender, EventArgs e)
        {
            // As in selectStudent, one tick runs the whole draw.
            timer2.Stop();
            while (true)
            {
                // The deadline is the same as in selectStudent. Group draws never touch
                // exceptList, so the same group can come up in the next draw.
                if (drawStart.AddSeconds(3).ToString("yyyy-MM-dd HH:mm:ss").Equals(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")))
                {
                    is_open_music = false;
                    mp.Source = null;
                    mp.Stop();
                    selectedList2.Clear();
                    timer2.Stop();
                    if (num.Text.Equals("1"))
                    {
                        // The settled group's name goes to mainWindow.stu_name, and the entry goes
                        // to selectedList2 for button3_Click.
                        Random rd = new Random();
                        int index = rd.Next(groupList.Count);
                        string name = groupList[index].groupDetailName;
                        mainWindow.stu_name = name;
                        student.Text = name;
                        button2.IsEnabled = true;
                        button3.IsEnabled = true;
                        selectedList2.Add(groupList[index]);
                        Common.DoEvents();
                        return;
                    }
                }
                {
                    // Before the deadline, a random group name is shown about every 100 ms.
                    Random rd = new Random();
                    int index = rd.Next(groupList.Count);
                    string name = groupList[index].groupDetailName;
                    student.Text = name;
                    Common.DoEvents();
                }
                Thread.Sleep(100);
            }
        }

        private void LoadStu()
        {
            // Fills group_Panel with one card per selected student and sets selectedCount to the
            // full count.
            group_Panel.Children.Clear();
            totalCount = selectedList.Count;
            selectedCount = totalCount;
            check_all.Visibility = Visibility.Visible;
            for (int i = 0; i < selectedList.Count; i++)
            {
                // Each card is a new element tree parsed from the saved XAML, so cards share no
                // elements with student1 or with each other.
                StringReader stringReader = new StringReader(xaml);
                XmlReader xmlReader = XmlReader.Create(stringReader);
                Grid grid = (Grid)System.Windows.Markup.XamlReader.Load(xmlReader);
                group_Panel.Children.Add(grid);
                // The card just added sits at index i because the panel was cleared at the start.
                Grid i_s = group_Panel.Children[i] as Grid;
                i_s.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
                i_s.TouchDown += Grid_TouchDown;
                TextBlock tbName = Common.GetChildObject<TextBlock>(i_s, "tb_1");
                TextBlock tbStuNo = Common.GetChildObject<TextBlock>(i_s, "tb_2");
                // tb_id keeps the studentId on the card, and button3_Click uses it to map checked
                // cards back to mainWindow.stuList.
                TextBlock tbId = Common.GetChildObject<TextBlock>(i_s, "tb_id");
                Image img = Common.GetChildObject<Image>(i_s, "img1");
                string path = selectedList[i].avatar;
                byte[] bt = File.ReadAllBytes(path);
                MemoryStream ms = new MemoryStream(bt);
                Bitmap bit = new Bitmap(ms);
                BitmapSource bs = mainWindow.ToBitmapSource(bit);
                ms.Close();
                bit.Dispose();
                img.Source = bs;
                tbName.Text = selectedList[i].userName;
                // A null stuNo shows as empty text.
                tbStuNo.Text = selectedList[i].stuNo == null ? "" : selectedList[i].stuNo.ToString();
                tbId.Text = selectedList[i].studentId.ToString();
            }
            // Each card is given 150 units of width. For example, 6 cards need 900; in an 800-wide
            // window that exceeds 752, so the panel is capped at 752 with a top margin of 10. 4
            // cards (600) keep their width and get a top margin of 100.
            int panelWidth = 150 * group_Panel.Children.Count;
            if (panelWidth > this.Width - 48)
            {
                group_Panel.Width = this.Width - 48;
                scr.Margin = new Thickness(0, 10, 0, 0);
            }
            else
            {
                group_Panel.Width = panelWidth;
                scr.Margin = new Thickness(0, 100, 0, 0);
            }
            // On a big screen the card ScrollViewer is moved into a Viewbox, so the cards scale
            // with the enlarged window. That is done on the first draw only; later draws find it
            // in the Viewbox already.
            if (mainWindow.is_big_screen && scr.Parent == option2)
            {
                ScrollViewer scrollViewer = option2.Children[0] as ScrollViewer;
                option2.Children.RemoveAt(0);
                Viewbox box = new Viewbox();
                option2.Children.Add(box);
                box.SetValue(Grid.RowProperty, 0);
                box.Child = scrollViewer;
            }
            scr.Visibility = Visibility.Visible;
        }
        private void Grid_TouchDown(object sender, TouchEventArgs e)
        {
            // One tap toggles the card once. The card's mouse handler is detached, the toggle is
            // called directly, and a 0.3 s timer that carries the card in its Tag reattaches the
            // handler.
            g_student = sender as Grid;
            g_student.MouseLeftButtonDown -= Grid_MouseLeftButtonDown;
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(0.3);
            dt.Tag = g_student;
            dt.Tick += Timer_Tick;
            dt.Start();
            e.Handled = true;
            // Passing null for the event args is fine, because Grid_MouseLeftButtonDown reads only
            // sender.
            Grid_MouseLeftButtonDown(g_student, null);
        }
        /// <summary>
        /// This puts the mouse handler back, once, on the card the timer's touch was on.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            Grid g = (Grid)((DispatcherTimer)sender).Tag;
            // Removing the handler before adding it keeps a single subscription even if the
            // handler is already attached.
            g.MouseLeftButtonDown -= Grid_MouseLeftButtonDown;
            g.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
            DispatcherTimer dt = (DispatcherTimer)sender;
            dt.Stop();
            // Stopping and unhooking the timer makes it fire only once.
            dt.Tick -= Timer_Tick;
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the card's check1 image and keeps selectedCount, check_all and button3 in
            // step. For example, with 3 cards all checked, one click leaves 2 checked, so button3
            // reads 点评多人(2) and check_all clears.
            Grid g = sender as Grid;
            Image check = Common.GetChildObject<Image>(g, "check1");
            if (check != null)
            {
                String s = "image/circle.png";
                // The state is read from the image path. A source containing "unchecked" becomes
                // checked and adds one; any other source becomes unchecked and subtracts one.
                if (check.Source.ToString().Contains("unchecked"))
                {
                    s = "image/checked.png";
                    selectedCount++;
                }
                else
                {
                    s = "image/unchecked.png";
                    selectedCount--;
                }
                check.Source = new BitmapImage(new Uri(s, UriKind.Relative));
            }
            if (totalCount == selectedCount)
            {
                button3.Content = "给小组发送点评";
                check_all.IsChecked = true;
            }
            else
            {
                button3.Content = "点评多人(" + selectedCount + ")";
                check_all.IsChecked = false;
            }
            var bc = new BrushConverter();
            // With no cards checked, button3 is disabled and given the #E6E6E6 background.
            if (selectedCount == 0)
            {
                button3.IsEnabled = false;
                button3.Background = (Brush)bc.ConvertFrom("#E6E6E6");
            }
            else
            {
                button3.IsEnabled = true;
                button3.Background = (Brush)bc.ConvertFrom("#0bc99d");
            }
        }
        private void sub_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lowers the pick count by one but never below 1. On reaching 1 it disables sub and
            // sets tb1 to #E5EEF2, and tb2 is always set back to #00E8B6. For example, a count of
            // 2 becomes 1 and sub is disabled.
            int count = Convert.ToInt32(num.Text);
            if (count > 1)
            {
                add.IsEnabled = true;
                sub.IsEnabled = true;
                count--;
                num.Text = count.ToString();
                var bc = new BrushConverter();
                if (num.Text.Equals("1"))
                {
                    tb1.Foreground = (Brush)bc.ConvertFrom("#E5EEF2");
                    sub.IsEnabled = false;
                }
                else
                {
                    tb1.Foreground = (Brush)bc.ConvertFrom("#00E8B6");
                }
                tb2.Foreground = (Brush)bc.ConvertFrom("#00E8B6");
            }
            else
            {
                add.IsEnabled = true;
                sub.IsEnabled = false;
                var bc = new BrushConverter();
                tb1.Foreground = (Brush)bc.ConvertFrom("#E5EEF2");
                tb2.Foreground = (Brush)bc.ConvertFrom("#00E8B6");
            }
        }
        private void add_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int count = Convert.ToInt32(num.Text);
            // The pick count is capped at list.Count - 1. For example, 30 students give a maximum
            // of 29; a count of 28 becomes 29, add is disabled and tb2 is set to #E5EEF2.
            var maxCount = list.Count - 1;
            if (count < maxCount)
            {
                add.IsEnabled = true;
                sub.IsEnabled = true;
                count++;
                num.Text = count.ToString();
                var bc = new BrushConverter();
                if (num.Text.Equals((maxCount).ToString()))
                {
                    tb2.Foreground = (Brush)bc.ConvertFrom("#E5EEF2");
                    add.IsEnabled = false;
                }
                else
                {
                    tb2.Foreground = (Brush)bc.ConvertFrom("#00E8B6");
                }
                tb1.Foreground = (Brush)bc.ConvertFrom("#00E8B6");
            }
            else
            {
                add.IsEnabled = false;
                sub.IsEnabled = true;
                var bc = new BrushConverter();
                tb1.Foreground = (Brush)bc.ConvertFrom("#00E8B6");
                tb2.Foreground = (Brush)bc.ConvertFrom("#E5EEF2");
            }
        }
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Redraw: resets button3 to its group label and hides check_all. Group mode restarts
            // the draw at once, while student mode returns to the start view with list refreshed.
            var bc = new BrushConverter();
            button3.Content = "给小组发送点评";
            button3.IsEnabled = true;
            check_all.Visibility = Visibility.Hidden;
            button3.Background = (Brush)bc.ConvertFrom("#0bc99d");
            if (mainWindow.group1.Visibility == Visibility.Visible || is_group)
            {
                StartGroup();
            }
            else
            {
                button1.Visibility = Visibility.Visible;
                grid2.Visibility = Visibility.Hidden;
                option1.Visibility = Visibility.Visible;
                option2.Visibility = Visibility.Hidden;
                list.Clear();
                list.AddRange(mainWindow.stuList);
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            // Closes this window and opens a modal ScoreWindow owned by mainWindow, for the drawn
            // group, all cards, the checked cards or the single student.
            this.Close();
            mainWindow.IsEnabled = false;
            if (mainWindow.group1.Visibility == Visibility.Visible)
            {
                mainWindow.choose1.IsEnabled = false;
            }
            ScoreWindow scoreWindow;
            if (mainWindow.group1.Visibility == Visibility.Visible || is_group)
            {
                mainWindow.img = mainWindow.imgpath;
                mainWindow.stu_name = selectedList2[0].groupDetailName;
                // listGroup holds every groupDetails row with the chosen group's id, and
                // listStudent holds the students whose studentId appears in those rows.
                List<GroupDetail> listGroup = mainWindow.groupDetails.FindAll(c => c.id.ToString().Equals(selectedList2[0].id.ToString()));
                List<Student> listStudent = mainWindow.stuList.FindAll(c =>
                {
                    if (listGroup != null && listGroup.Count > 0)
                    {
                        GroupDetail group_detail = listGroup.Find(l => l.studentId.ToString().Equals(c.studentId.ToString()));
                        if (group_detail != null)
                            return true;
                        else
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                });
                scoreWindow = new ScoreWindow("随机", listStudent, listGroup);
            }
            else
            {
                // When several students were picked and every card is checked, selectedList is
                // passed unchanged; otherwise the checked cards are collected through their tb_id.
                if (selectedList.Count > 1)
                {
                    if (selectedCount == totalCount)
                    {
                        mainWindow.img = "image" + mainWindow.imgpath;
                        scoreWindow = new ScoreWindow("随机", selectedList, null);
                    }
                    else
                    {
                        // This local list shadows the list field.
                        List<Student> list = new List<Student>();
                        for (int i = 0; i < group_Panel.Children.Count; i++)
                        {
                            Grid g_student = group_Panel.Children[i] as Grid;
                            Image check = Common.GetChildObject<Image>(g_student, "check1");
                            if (check != null)
                            {
                                if (!check.Source.ToString().Contains("unchecked"))
                                {
                                    TextBlock tb3 = Common.GetChildObject<TextBlock>(g_student, "tb_id");
                                    if (tb3 != null)
                                    {
                                        string id = tb3.Text;
                                        Student s = mainWindow.stuList.Find(c => c.studentId.ToString().Equals(id));
                                        if (s != null)
                                        {
                                            list.Add(s);
                                        }
                                    }
                                }
                            }
                        }
                        // If no checked card maps to a student, the method returns without opening
                        // a ScoreWindow.
                        if (list != null && list.Count > 0)
                        {
                            mainWindow.img = "image" + mainWindow.imgpath;
                            string name = string.Empty;
                            // Two or more checked students use the list form of ScoreWindow,
                            // titled with the first name plus 等...; exactly one uses the
                            // single-student form, as a single draw does.
                            if (list.Count > 1)
                            {
                                name = list[0].userName + "等...";
                                scoreWindow = new ScoreWindow(name, list, null);
                            }
                            else
                            {
                                name = list[0].userName;
                                mainWindow.img = list[0].avatar;
                                mainWindow.stu_name = name;
                                scoreWindow = new ScoreWindow(list[0].studentId.ToString(), mainWindow.class_id, mainWindow.subject_id, name, false);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    mainWindow.img = selectedList[0].avatar;
                    scoreWindow = new ScoreWindow(selectedList[0].studentId.ToString(), mainWindow.class_id, mainWindow.subject_id, selectedList[0].userName, false);
                }
            }
            scoreWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            scoreWindow.Owner = mainWindow;
            // When no Glory window is open, a Backgroud_Window is shown at mainWindow's top-left
            // before the dialog opens.
            Glory glory = (Glory)Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory);
            if (glory == null)
            {
                Backgroud_Window back = new Backgroud_Window();
                back.Owner = mainWindow;
                back.Top = mainWindow.Top;
                back.Left = mainWindow.Left;
                back.ShowInTaskbar = false;
                back.Show();
            }
            // ShowDialog blocks here until the score window closes.
            scoreWindow.ShowDialog();
        }

        private void LayWindow_Closed(object sender, EventArgs e)
        {
            // Stops the music and re-enables mainWindow through a one-shot 0.3 s timer that runs
            // Timer_Tick1.
            mp.Stop();
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(0.3);
            dt.Tick += Timer_Tick1;
            dt.Start();
        }
        private void Timer_Tick1(object sender, EventArgs e)
        {
            // Re-enables mainWindow, and also choose1 when the group view is showing.
            mainWindow.IsEnabled = true;
            if (mainWindow.group1.Visibility == Visibility.Visible)
            {
                mainWindow.choose1.IsEnabled = true;
            }
            // Stopping and unhooking the timer makes this handler run only once.
            DispatcherTimer dt = (DispatcherTimer)sender;
            dt.Stop();
            dt.Tick -= Timer_Tick1;
        }
        private void sub_TouchDown(object sender, TouchEventArgs e)
        {
            // Uses the same one-tap pattern as Grid_TouchDown for the minus control. The mouse
            // handler is off for 0.3 s, focus moves to selectCount, and the step runs directly.
            sub.MouseLeftButtonDown -= sub_MouseLeftButtonDown;
            selectCount.Focus();
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(0.3);
            dt.Tick += Timer_Tick2;
            dt.Start();
            e.Handled = true;
            sub_MouseLeftButtonDown(null, null);
        }
        private void Timer_Tick2(object sender, EventArgs e)
        {
            // Reattaches the minus handler with a single subscription, then stops and unhooks its
            // own timer.
            sub.MouseLeftButtonDown -= sub_MouseLeftButtonDown;
            sub.MouseLeftButtonDown += sub_MouseLeftButtonDown;
            DispatcherTimer dt = (DispatcherTimer)sender;
            dt.Stop();
            dt.Tick -= Timer_Tick2;
        }
        private void Timer_Tick3(object sender, EventArgs e)
        {
            // Reattaches the plus handler with a single subscription, then stops and unhooks its
            // own timer.
            add.MouseLeftButtonDown -= add_MouseLeftButtonDown;
            add.MouseLeftButtonDown += add_MouseLeftButtonDown;
            DispatcherTimer dt = (DispatcherTimer)sender;
            dt.Stop();
            dt.Tick -= Timer_Tick3;
        }
        private void add_TouchDown(object sender, TouchEventArgs e)
        {
            // Uses the same one-tap pattern for the plus control, with Timer_Tick3 reattaching the
            // mouse handler after 0.3 s.
            add.MouseLeftButtonDown -= add_MouseLeftButtonDown;
            selectCount.Focus();
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(0.3);
            dt.Tick += Timer_Tick3;
            dt.Start();
            e.Handled = true;
            add_MouseLeftButtonDown(null, null);
        }

        private void button1_TouchDown(object sender, TouchEventArgs e)
        {
            // Marking the touch handled stops WPF from promoting it to mouse input, so the click
            // handler runs once, from here; button3_TouchDown and button2_TouchDown work the same
            // way.
            e.Handled = true;
            button1_Click(null, null);
        }

        private void button3_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            button3_Click(null, null);
        }

        private void button2_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            button2_Click(null, null);
        }

        private void check_all_Click(object sender, RoutedEventArgs e)
        {
            // Sets every card to match check_all, using a check2 image when a card has no check1,
            // and sets selectedCount to 0 or to totalCount.
            if (check_all.IsChecked == false)//取消
            {
                selectedCount = 0;
                var bc = new BrushConverter();
                for (int i = 0; i < group_Panel.Children.Count; i++)
                {
                    Grid i_s = group_Panel.Children[i] as Grid;
                    Image check = Common.GetChildObject<Image>(i_s, "check1");
                    if (check != null)
                    {
                        string s = "image/unchecked.png";
                        check.Source = new BitmapImage(new Uri(s, UriKind.Relative));
                    }
                    else
                    {
                        Image check2 = Common.GetChildObject<Image>(i_s, "check2");
                        if (check2 != null)
                        {
                            string s = "image/unchecked.png";
                            check2.Source = new BitmapImage(new Uri(s, UriKind.Relative));
                        }
                    }
                }
                // With nothing checked, button3 is disabled and its label shows a count of 0.
                button3.IsEnabled = false;
                button3.Content = "点评多人(0)";
                button3.Background = (Brush)bc.ConvertFrom("#E6E6E6");
            }
            else
            {
                // Checking all restores the full count, so button3 gets its group label and
                // button3_Click passes selectedList as it is.
                selectedCount = totalCount;
                var bc = new BrushConverter();
                for (int i = 0; i < group_Panel.Children.Count; i++)
                {
                    Grid i_s = group_Panel.Children[i] as Grid;
                    Image check = Common.GetChildObject<Image>(i_s, "check1");
                    if (check != null)
                    {
                        String s = "image/checked.png";
                        check.Source = new BitmapImage(new Uri(s, UriKind.Relative));
                    }
                    else
                    {
                        Image check2 = Common.GetChildObject<Image>(i_s, "check2");
                        if (check2 != null)
                        {
                            String s = "image/checked.png";
                            check2.Source = new BitmapImage(new Uri(s, UriKind.Relative));
                        }
                    }
                }
                button3.Content = "给小组发送点评";
                button3.IsEnabled = true;
                button3.Background = (Brush)bc.ConvertFrom("#0bc99d");
                check_all.IsChecked = true;
            }
        }
    }
}
