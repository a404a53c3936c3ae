/*
 * Shows one group's members as selectable cards and opens a score dialog for either the whole
 * group or the selected members. The constructor filters the group rows and serialises two card
 * layouts to XAML strings. On load, each member gets a fresh card parsed from one of those
 * strings, chosen by how many score records that member has in mainWindow.personalScoresAll.
 * Selection lives in each card's check image source (its path contains "unchecked" or not) and is
 * mirrored by selectedCount, which card clicks, touches and the select-all box keep in step with
 * the send button's caption, colour and enabled state. Sending closes this window, disables the
 * main window, shows a background window and then a modal ScoreWindow; closing this window
 * re-enables the main window 0.3 seconds later.
 */
using LayuiWPFStyle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Windows.Markup;
using System.IO;
using System.Windows.Input;
using RJ_Academic_Situation.model;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Bitmap = System.Drawing.Bitmap;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// group_detail.xaml 的交互逻辑
    /// </summary>
    public partial class Group_Detail : LayWindow
    {
        /// <summary>
        /// Card last tapped or clicked.
        /// </summary>
        public Grid g_student = null;
        /// <summary>
        /// Rows whose id matches the detail_id given to the constructor, one per member. It is
        /// empty, not null, when nothing matches, and is left null by the parameterless
        /// constructor.
        /// </summary>
        private List<GroupDetail> list;
        /// <summary>
        /// Member count taken from list at construction, and 0 when no rows matched. It is compared
        /// with selectedCount to tell whole-group sending from sending to a subset.
        /// </summary>
        private int totalCount;
        /// <summary>
        /// Starts equal to totalCount, so everyone is selected. Each card toggle moves it by one,
        /// and the select-all box sets it to 0 or totalCount.
        /// </summary>
        private int selectedCount;  //记录选中的学生数量
        /// <summary>
        /// Serialised XAML of the student1 card, used for members with more than one score record.
        /// Each card is parsed fresh from this string, so every member gets its own element tree.
        /// </summary>
        private string xaml1;
        /// <summary>
        /// Serialised XAML of the student2 card, used for members with one score record or none.
        /// </summary>
        private string xaml2;
        /// <summary>
        /// First open MainWindow, found once in the constructor. It supplies students, scores, the
        /// screen mode and image conversion, and is disabled while a score dialog is up.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Builds only the XAML-defined UI. list, the counts, the XAML strings and mainWindow stay
        /// at their defaults.
        /// </summary>
        public Group_Detail()
        {
            InitializeComponent();
        }
        public Group_Detail(string detail_id, List<GroupDetail> groupDetails)
        {
            InitializeComponent();
            // Ids are compared as strings, so detail_id must match id's ToString form exactly.
            this.list = groupDetails.FindAll(c => c.id.ToString().Equals(detail_id));
            if (list != null && list.Count > 0)
            {
                // The title falls back to the group-number label only when groupDetailName is
                // null; an empty name is used as is.
                this.Title = (list[0].groupDetailName == null ? "第" + list[0].groupNumber + "组" : list[0].groupDetailName);
                totalCount = list.Count;
                selectedCount = totalCount;
            }
            // Both cards are captured before any card is built. XamlWriter.Save records the
            // element as it stands at this moment, so later changes to student1 or student2 do not
            // reach new cards.
            this.xaml1 = XamlWriter.Save(this.student1);
            this.xaml2 = XamlWriter.Save(this.student2);
            mainWindow = (MainWindow)Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow);
            // On big screens the window is sized to 80% of the main window; for example, 1600×900
            // gives 1280×720.
            if (mainWindow.is_big_screen)
            {
                this.Width = 0.8 * mainWindow.Width;
                this.Height = 0.8 * mainWindow.Height;
            }
        }

        /// <summary>
        /// Sends for the whole group when every card is selected, and otherwise hands off to
        /// MultiSend. The window is closed first, and is_add_group_score is set on the main window
        /// in both branches.
        /// </summary>
        private void button5_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            mainWindow.is_add_group_score = true;
            if (selectedCount == totalCount)
            {

                // Appends a log line to the shared App.stringbuilder before the group dialog is
                // prepared.
                App.stringbuilder.AppendLine("点击给小组发送点评");
                string name = null;
                // Picks every student in mainWindow.stuList whose studentId matches a member row,
                // comparing as strings. As a side effect, each matched student's avatar is
                // replaced by the member's img. name ends up as the label of the last matched
                // member, with the group-number label used when groupDetailName is null or empty.
                List<Student> students = mainWindow.stuList.FindAll(c =>
                {
                    if (list != null && list.Count > 0)
                    {
                        GroupDetail member = list.Find(l => l.studentId.ToString().Equals(c.studentId.ToString()));
                        if (member != null)
                        {
                            name = string.IsNullOrEmpty(member.groupDetailName) ? "第" + member.groupNumber + "组" : member.groupDetailName;
                            c.avatar = member.img;
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                });
                // The main window and its choose1 control are disabled while scoring. IsEnabled is
                // set back to true by the timer that LayWindow_Closed starts.
                mainWindow.IsEnabled = false;
                mainWindow.choose1.IsEnabled = false;
                mainWindow.img = "image" + mainWindow.imgpath;
                ScoreWindow score_window = new ScoreWindow(name, students, list);
                score_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                score_window.Owner = this.mainWindow;
                // The background window is owned by the main window, placed at its top-left corner
                // and kept out of the taskbar. It is shown non-modally just before ShowDialog
                // blocks this handler until the score window closes.
                Backgroud_Window backgroud_Window = new Backgroud_Window();
                backgroud_Window.Owner = this.mainWindow;
                backgroud_Window.Top = this.mainWindow.Top;
                backgroud_Window.Left = this.mainWindow.Left;
                backgroud_Window.ShowInTaskbar = false;
                backgroud_Window.Show();
                score_window.ShowDialog();
            }
            else
            {
                // With a partial selection, the students are read back from the cards instead of
                // from list.
                MultiSend();
            }
        }

        /// <summary>
        /// Rebuilds the selection from the cards themselves. A card counts as selected when its
        /// check image source does not contain "unchecked", and its student id is read from the
        /// text block filled at load time. Ids not found in mainWindow.stuList are skipped.
        /// </summary>
        private void MultiSend()
        {
            List<Student> selectedStudentList = new List<Student>();
            for (int i = 0; i < group_Panel.Children.Count; i++)
            {
                Grid grid = group_Panel.Children[i] as Grid;
                // check1 and tb5 exist only on cards built from xaml1, and check2 and tb6 only on
                // xaml2 cards, so a missing check1 means the other layout.
                Image image = Common.GetChildObject<Image>(grid, "check1");
                if (image != null)
                {
                    if (!image.Source.ToString().Contains("unchecked"))
                    {
                        TextBlock textBlock1 = Common.GetChildObject<TextBlock>(grid, "tb5");
                        if (textBlock1 != null)
                        {
                            string id = textBlock1.Text;
                            Student student = mainWindow.stuList.Find(c => c.studentId.ToString().Equals(id));
                            if (student != null)
                            {
                                selectedStudentList.Add(student);
                            }
                        }
                    }
                }
                else
                {
                    Image image2 = Common.GetChildObject<Image>(grid, "check2");
                    if (image2 != null)
                    {
                        if (!image2.Source.ToString().Contains("unchecked"))
                        {
                            TextBlock textBlock1 = Common.GetChildObject<TextBlock>(grid, "tb6");
                            if (textBlock1 != null)
                            {
                                string id = textBlock1.Text;
                                Student student = mainWindow.stuList.Find(c => c.studentId.ToString().Equals(id));
                                if (student != null)
                                {
                                    selectedStudentList.Add(student);
                                }
                            }
                        }
                    }
                }
            }
            // The dialog opens only if at least one selected card resolved to a student.
            if (selectedStudentList != null && selectedStudentList.Count > 0)
            {
                if (selectedStudentList != null && selectedStudentList.Count > 0)
                {
                    mainWindow.IsEnabled = false;
                    mainWindow.choose1.IsEnabled = false;
                    mainWindow.img = "image" + mainWindow.imgpath;
                    // The dialog title is built from list[0] the same way as the window title. The
                    // whole member list is passed along with only the selected students.
                    ScoreWindow score_window2 = new ScoreWindow(
                        this.list[0].groupDetailName == null ? "第" + list[0].groupNumber + "组" : list[0].groupDetailName
                        , selectedStudentList, this.list);
                    score_window2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    score_window2.Owner = this.mainWindow;
                    // Same background-window and modal-dialog sequence as the whole-group branch
                    // of button5_Click.
                    Backgroud_Window backgroud_Window = new Backgroud_Window();
                    backgroud_Window.Owner = this.mainWindow;
                    backgroud_Window.Top = this.mainWindow.Top;
                    backgroud_Window.Left = this.mainWindow.Left;
                    backgroud_Window.ShowInTaskbar = false;
                    backgroud_Window.Show();
                    score_window2.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Builds one card per member, then sizes the panel and, on big screens, wraps the
        /// scrolling area in a Viewbox.
        /// </summary>
        private void LayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps group_Panel.Children[i] aligned with list[i], which the grid
            // lookup a few lines below relies on.
            group_Panel.Children.Clear();
            if (list != null && list.Count > 0)
            {
                try
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Score records are matched on identityId against the member's studentId,
                        // as strings. Two or more records select the two-button xaml1 card; one
                        // record or none selects xaml2.
                        List<PersonalScore> personalScores = mainWindow.personalScoresAll.FindAll(c => c.identityId.ToString().Equals(list[i].studentId.ToString()));
                        string xaml;
                        if (personalScores != null && personalScores.Count > 0)
                        {
                            if (personalScores.Count > 1)
                            {
                                xaml = this.xaml1;
                            }
                            else
                            {
                                xaml = this.xaml2;
                            }
                        }
                        else
                        {
                            xaml = this.xaml2;
                        }
                        //set界面
                        StringReader stringReader = new StringReader(xaml);
                        XmlReader xmlReader = XmlReader.Create(stringReader);
                        // XamlReader.Load builds a brand-new element tree from the string each
                        // time, so cards share no elements.
                        UIElement element = (UIElement)XamlReader.Load(xmlReader);
                        group_Panel.Children.Add(element);
                        Grid grid = group_Panel.Children[i] as Grid;
                        // Every card gets both the mouse and touch handlers. Grid_TouchDown
                        // coordinates the two so that one touch toggles once.
                        grid.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
                        grid.TouchDown += Grid_TouchDown;
                        // The card layout is recognised by comparing the string chosen above with
                        // xaml1.
                        if (xaml.Equals(xaml1))
                        {
                            TextBlock textBlock1 = Common.GetChildObject<TextBlock>(grid, "tb1");
                            TextBlock textBlock2 = Common.GetChildObject<TextBlock>(grid, "tb2");
                            TextBlock textBlock5 = Common.GetChildObject<TextBlock>(grid, "tb5");
                            Image image1 = Common.GetChildObject<Image>(grid, "img1");
                            Button button1 = Common.GetChildObject<Button>(grid, "button1");
                            Button button2 = Common.GetChildObject<Button>(grid, "button2");
                            if (list[i].img != null)
                            {
                                string imagepath = list[i].img;
                                BitmapSource bitmapSource;
                                // The whole file is read into memory before decoding, so the
                                // Bitmap is built from a MemoryStream rather than from the open
                                // file. The stream and Bitmap are released once
                                // mainWindow.ToBitmapSource has produced the BitmapSource.
                                byte[] imageBytes = File.ReadAllBytes(imagepath);
                                MemoryStream ms = new MemoryStream(imageBytes);
                                Bitmap bitmap = new Bitmap(ms);
                                bitmapSource = mainWindow.ToBitmapSource(bitmap);
                                ms.Close();
                                bitmap.Dispose();
                                image1.Source = bitmapSource;
                            }
                            textBlock1.Text = list[i].userName;
                            textBlock2.Text = list[i].stuNo == null ? "" : list[i].stuNo.ToString();
                            // The student id written into tb5 is what MultiSend later reads back
                            // to find the student.
                            textBlock5.Text = list[i].studentId.ToString();
                            // assessmentType "1" fills button1 and "0" fills button2, each showing
                            // "0" when that type has no record. If two records share a type, Find
                            // returns the first, and the other button shows "0".
                            PersonalScore personalScore = personalScores.Find(c => c.assessmentType.ToString().Equals("1"));
                            if (personalScore != null)
                            {
                                button1.Content = personalScore.score;
                            }
                            else
                            {
                                button1.Content = "0";
                            }
                            PersonalScore personalScore1 = personalScores.Find(c => c.assessmentType.ToString().Equals("0"));
                            if (personalScore1 != null)
                            {
                                button2.Content = personalScore1.score;
                            }
                            else
                            {
                                button2.Content = "0";
                            }

                        }
                        else
                        {
                            // xaml2 cards use tb3, tb4, tb6, img2 and button3 in place of the
                            // xaml1 names.
                            TextBlock textBlock1 = Common.GetChildObject<TextBlock>(grid, "tb3");
                            TextBlock textBlock2 = Common.GetChildObject<TextBlock>(grid, "tb4");
                            TextBlock textBlock6 = Common.GetChildObject<TextBlock>(grid, "tb6");
                            Image image1 = Common.GetChildObject<Image>(grid, "img2");
                            Button button3 = Common.GetChildObject<Button>(grid, "button3");

                            textBlock1.Text = list[i].userName;
                            textBlock2.Text = list[i].stuNo == null ? "" : list[i].stuNo.ToString();
                            textBlock6.Text = list[i].studentId.ToString();
                            if (list[i].img != null)
                            {
                                string imagepath = list[i].img;
                                BitmapSource bitmapSource;
                                byte[] imageBytes = File.ReadAllBytes(imagepath);
                                MemoryStream ms = new MemoryStream(imageBytes);
                                Bitmap bitmap = new Bitmap(ms);
                                bitmapSource = mainWindow.ToBitmapSource(bitmap);
                                ms.Close();
                                bitmap.Dispose();
                                image1.Source = bitmapSource;
                            }
                            // The single button3 shows the type "1" score if present, else the
                            // type "0" score, else "0". With no score records at all, button3
                            // keeps the content it had in the card layout.
                            if (personalScores != null && personalScores.Count > 0)
                            {
                                PersonalScore personalScore = personalScores.Find(c => c.assessmentType.ToString().Equals("1"));
                                if (personalScore != null)
                                {
                                    button3.Content = personalScore.score;
                                }
                                else
                                {
                                    PersonalScore personalScore1 = personalScores.Find(c => c.assessmentType.ToString().Equals("0"));
                                    if (personalScore1 != null)
                                    {
                                        button3.Content = personalScore1.score;
                                    }
                                    else
                                    {
                                        button3.Content = "0";
                                    }
                                }
                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unreadable image file, ends the loop. Cards already
                    // added stay, and the sizing below still runs.
                    if (ex != null)
                    {
                        GlobalAll.HandleException(ex);
                    }
                }
            }
            // Each card is reckoned at 150 units wide, with 48 left for margins. For example, 5
            // cards give 750; in a 700-wide window that exceeds 652, so the panel is clamped to
            // 652 and r1's height is set to 10. 3 cards give 450, which is used as is, with r1 at
            // 100.
            double panelWidth = 150 * group_Panel.Children.Count;
            if (panelWidth > this.Width - 48)
            {
                group_Panel.Width = this.Width - 48;
                r1.Height = new GridLength(10);
            }
            else
            {
                group_Panel.Width = panelWidth;
                r1.Height = new GridLength(100);
            }
            if (mainWindow.is_big_screen)
            {
                // The first child of grid1 is cast to ScrollViewer, detached, and re-parented into
                // a new Viewbox in row 1. It has to be removed before becoming the Viewbox's
                // child, because an element can have only one logical parent.
                ScrollViewer scrollViewer = grid1.Children[0] as ScrollViewer;
                grid1.Children.RemoveAt(0);
                Viewbox viewBox = new Viewbox();
                grid1.Children.Add(viewBox);
                viewBox.SetValue(Grid.RowProperty, 1);
                viewBox.Child = scrollViewer;
            }
            // Setting IsChecked in code does not raise Click, so check_all_Click does not run
            // here; selectedCount already equals totalCount from the constructor.
            this.check_all.IsChecked = true;
        }
        /// <summary>
        /// Toggles the touched card directly, and removes the card's mouse handler for 0.3 seconds
        /// so that a mouse press arriving in that span does not toggle it again.
        /// </summary>
        private void Grid_TouchDown(object sender, TouchEventArgs e)
        {
            this.g_student = sender as Grid;
            this.g_student.MouseLeftButtonDown -= this.Grid_MouseLeftButtonDown;
            //创建计时器   
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.3);   //0.3秒执行一次
            timer.Tick += this.Timer_Tick;     //Tick是个事件
            // The card is kept in the timer's Tag, so each timer restores its own card even if
            // g_student has changed since.
            timer.Tag = this.g_student;
            timer.Start();
            e.Handled = true;
            // The mouse handler is called with null event args, which it never reads.
            Grid_MouseLeftButtonDown(this.g_student, null);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Re-attaches to the card this timer's touch detached it from, kept in the timer's Tag,
            // and only once however many touches came. The timer stops and unhooks itself so it
            // fires only once.
            DispatcherTimer dispatcherTimer = (DispatcherTimer)sender;
            ((Grid)dispatcherTimer.Tag).MouseLeftButtonDown -= Grid_MouseLeftButtonDown;
            ((Grid)dispatcherTimer.Tag).MouseLeftButtonDown += Grid_MouseLeftButtonDown;
            dispatcherTimer.Stop();   //timer.Stop()计时器停止
            dispatcherTimer.Tick -= Timer_Tick;    //“-=”代表事件的移除
        }

           /// <summary>
           /// Toggles one card's selection, then refreshes the send button and the select-all box.
           /// A card's layout is recognised by which text block exists: tb1 for xaml1, tb3 for
           /// xaml2.
           /// </summary>
           private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            this.g_student = grid;
            string name = null;
            string txt1 = null;
            string txt2 = null;
            TextBlock textBlock1 = Common.GetChildObject<TextBlock>(grid, "tb1");
            if (textBlock1 != null)
            {
                name = textBlock1.Text;
                TextBlock textBlock3 = Common.GetChildObject<TextBlock>(grid, "tb2");
                TextBlock textBlock5 = Common.GetChildObject<TextBlock>(grid, "tb5");
                txt1 = textBlock3.Text;
                txt2 = textBlock5.Text;
                Image image = Common.GetChildObject<Image>(grid, "check1");
                if (image != null)
                {
                    string imgname = "image/circle.png";
                    // State is read from the current image URI: a source whose string contains
                    // "unchecked" counts as unselected, and anything else as selected, so
                    // selectedCount moves by one to match the flip.
                    if (image.Source.ToString().Contains("unchecked"))
                    {
                        imgname = "image/checked.png";
                        this.selectedCount++;
                    }
                    else
                    {
                        imgname = "image/unchecked.png";
                        this.selectedCount--;
                    }
                    image.Source = new BitmapImage(new Uri(imgname, UriKind.Relative));
                }
            }
            else
            {
                TextBlock textBlock2 = Common.GetChildObject<TextBlock>(grid, "tb3");
                if (textBlock2 != null)
                {
                    name = textBlock2.Text;
                    TextBlock textBlock4 = Common.GetChildObject<TextBlock>(grid, "tb4");
                    TextBlock textBlock6 = Common.GetChildObject<TextBlock>(grid, "tb6");
                    txt1 = textBlock4.Text;
                    txt2 = textBlock6.Text;
                    Image image = Common.GetChildObject<Image>(grid, "check2");
                    if (image != null)
                    {
                        string imgname = "image/circle.png";
                        if (image.Source.ToString().Contains("unchecked"))
                        {
                            imgname = "image/checked.png";
                            this.selectedCount++;
                        }
                        else
                        {
                            imgname = "image/unchecked.png";
                            this.selectedCount--;
                        }
                        image.Source = new BitmapImage(new Uri(imgname, UriKind.Relative));
                    }

                }
            }
            // Example: with 4 members all selected, one tap gives 3 of 4, so the button switches
            // to the multi-person caption showing (3) and select-all clears. Tapping the same card
            // again restores 4 and the group caption.
            if (this.totalCount == this.selectedCount)
            {
                button5.Content = "给小组发送点评";
                this.check_all.IsChecked = true;
            }
            else
            {
                button5.Content = "点评多人(" + this.selectedCount + ")";
                this.check_all.IsChecked = false;
            }
            BrushConverter brushConverter = new BrushConverter();
            // At zero selections the button is disabled and shown grey; otherwise it is enabled in
            // the accent colour.
            if (this.selectedCount == 0)
            {
                button5.IsEnabled = false;
                button5.Background = (Brush)brushConverter.ConvertFrom(("#E6E6E6")); ;
            }
            else
            {
                button5.IsEnabled = true;
                button5.Background = (Brush)brushConverter.ConvertFrom(("#0bc99d")); ;
            }

        }


        /// <summary>
        /// Closes the first background window still open. It then re-enables the main window
        /// through a one-shot 0.3-second timer rather than at once.
        /// </summary>
        private void LayWindow_Closed(object sender, EventArgs e)
        {
            Backgroud_Window backgroud_Window = (Backgroud_Window)Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Backgroud_Window);
            if (backgroud_Window != null)
            {
                backgroud_Window.Close();
            }
            //创建计时器   
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.3);   //0.3秒执行一次
            timer.Tick += this.Timer_Tick1;     //Tick是个事件
            timer.Start();
        }

        /// <summary>
        /// Runs once: it stops and unhooks itself after re-enabling the main window.
        /// </summary>
        private void Timer_Tick1(object sender, EventArgs e)
        {
            this.mainWindow.IsEnabled = true;
            DispatcherTimer dispatcherTimer = (DispatcherTimer)sender;
            dispatcherTimer.Stop();   //timer.Stop()计时器停止
            dispatcherTimer.Tick -= Timer_Tick1;    //“-=”代表事件的移除
        }

        /// <summary>
        /// A touch on the send button runs the same path as a click; button5_Click never reads the
        /// null arguments.
        /// </summary>
        private void button5_TouchDown(object sender, TouchEventArgs e)
        {
            button5_Click(null, null);
        }

        /// <summary>
        /// Applies the select-all box to every card. IsChecked has already flipped when Click
        /// fires, so false means the user just cleared it: all cards become unchecked, the count
        /// becomes 0, and the button is disabled with caption (0). Any other value, including null,
        /// checks every card.
        /// </summary>
        private void check_all_Click(object sender, RoutedEventArgs e)
        {
            if (check_all.IsChecked == false)
            {
                this.selectedCount = 0;
                BrushConverter brushConverter = new BrushConverter();
                for (int i = 0; i < group_Panel.Children.Count; i++)
                {
                    Grid grid = group_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check1");
                    if (image != null)
                    {
                        string imgname = "image/unchecked.png";
                        image.Source = new BitmapImage(new Uri(imgname, UriKind.Relative));
                    }
                    else
                    {
                        Image image2 = Common.GetChildObject<Image>(grid, "check2");
                        if (image2 != null)
                        {
                            string imgname = "image/unchecked.png";
                            image2.Source = new BitmapImage(new Uri(imgname, UriKind.Relative));
                        }

                    }
                }
                button5.IsEnabled = false;
                button5.Content = "点评多人(0)";
                button5.Background = (Brush)brushConverter.ConvertFrom(("#E6E6E6")); ;
            }
            else
            {
                // totalCount comes from list.Count, not from the number of cards actually built.
                this.selectedCount = this.totalCount;
                BrushConverter brushConverter = new BrushConverter();
                for (int i = 0; i < group_Panel.Children.Count; i++)
                {
                    Grid grid = group_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check1");
                    if (image != null)
                    {
                        string imgname = "image/checked.png";
                        image.Source = new BitmapImage(new Uri(imgname, UriKind.Relative));
                    }
                    else
                    {
                        Image image2 = Common.GetChildObject<Image>(grid, "check2");
                        if (image2 != null)
                        {
                            string imgname = "image/checked.png";
                            image2.Source = new BitmapImage(new Uri(imgname, UriKind.Relative));
                        }
                    }
                }
                button5.Content = "给小组发送点评";
                button5.IsEnabled = true;
                button5.Background = (Brush)brushConverter.ConvertFrom(("#0bc99d")); ;
                // Re-asserting true also turns an indeterminate null into checked.
                this.check_all.IsChecked = true;

            }
        }
    }
}
