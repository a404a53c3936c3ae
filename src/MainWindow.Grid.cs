/*
 * Drives the classroom window's class-card and student-grid screens. It loads the teacher's
 * classes and each class's weekly positive and negative score totals and student counts into class
 * cards, and routes taps on student cells either to toggling selection ticks for a batch comment
 * or to opening a score window for one student or the whole class. Touch handlers call the
 * matching mouse handler directly and suppress the mouse handler for 0.3 s, using one-shot
 * DispatcherTimers that carry the cell in their Tag. The handlers share window fields such as
 * selectedCount, is_big_screen, stuList, images and the visibility of the bottom bars, which
 * decide which branch a tap takes. The file also holds back navigation, launchers for the
 * roll-call and timer windows, and a small animation helper whose targets are hidden again when
 * the storyboard completes.
 */
using LayuiWPFStyle;
using Newtonsoft.Json;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : LayWindow
    {
        /// <summary>
        /// Touch entry point for a student cell: it performs the same action as a mouse click and
        /// keeps the click that WPF raises from this touch from acting a second time.
        /// </summary>
        private void Grid_TouchDown1(object sender, TouchEventArgs e)
        {
            // Keyboard focus moves to the account element before anything else happens on the tap.
            account.Focus();
            // The cell is kept in g_student as well as in the timer's Tag. A second touch before
            // the tick overwrites the field, but each timer still restores the cell it was started
            // for.
            g_student = sender as Grid;
            // The mouse handler is detached so that the mouse event WPF promotes from this same
            // touch does not toggle or open the student a second time. Timer_Tick6 attaches it
            // again when it ticks, to the cell the timer carries in its Tag.
            g_student.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.Student1_MouseLeftButtonDown);
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tag = g_student;
            dispatcherTimer.Interval = TimeSpan.FromSeconds(0.3);
            dispatcherTimer.Tick += new EventHandler(Timer_Tick6);
            dispatcherTimer.Start();

            // Marking the touch handled stops it from routing to parent elements.
            e.Handled = true;
            // The mouse handler is called directly with a null event argument. This works because
            // Student1_MouseLeftButtonDown reads only the sender, so any change that makes it read
            // e would break touch input.
            Student1_MouseLeftButtonDown(g_student, null);
        }

        /// <summary>
        /// One-shot tick: it re-attaches the mouse handler, once, to the cell its timer was started
        /// for, then stops and unhooks itself so it can fire only once per timer.
        /// </summary>
        private void Timer_Tick6(object sender, EventArgs e)
        {
            Grid grid = (Grid)((DispatcherTimer)sender).Tag;
            // Removing the handler before adding it keeps at most one subscription. If two touches
            // land within 0.3 s, both timers tick, and without this removal the cell would end up
            // with the handler attached twice. Removing a handler that is not attached does
            // nothing.
            grid.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.Student1_MouseLeftButtonDown);
            grid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Student1_MouseLeftButtonDown);
            DispatcherTimer dispatcherTimer = (DispatcherTimer)sender;
            dispatcherTimer.Stop();
            dispatcherTimer.Tick -= new EventHandler(Timer_Tick6);
        }
        /// <summary>
        /// Hides every element registered by CreateDoubleAnimation and starts a fresh list. Each
        /// storyboard therefore tracks only its own targets.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            foreach (UIElement element in images)
            {
                element.Visibility = Visibility.Hidden;
            }
            // A new list is assigned instead of clearing the old one, so the next storyboard
            // registers into an empty list.
            images = new List<UIElement>();
            GlobalAll.FlushMemory();
            storyboard = null;
        }
        /// <summary>
        /// Shows the elements that are currently registered. Storyboard_Completed empties the list,
        /// so this has an effect only on targets added since the last completion.
        /// </summary>
        public void VisibleImg()
        {
            foreach (UIElement element in images)
            {
                element.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Builds a 0.8 s DoubleAnimation from 'from' to 'to' on the given property of the element
        /// and registers the element in images, so Storyboard_Completed will hide it afterwards.
        /// With autoReverse true the animation runs forward and back, 1.6 s in total. The caller
        /// adds the returned timeline to a storyboard.
        /// </summary>
        private Timeline CreateDoubleAnimation(UIElement element, bool autoReverse, RepeatBehavior repeatBehavior, object propertyPath, double from, double to)
        {
            images.Add(element);
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.From = new double?(from);
            doubleAnimation.To = new double?(to);
            doubleAnimation.Duration = TimeSpan.FromSeconds(0.8);
            doubleAnimation.RepeatBehavior = new RepeatBehavior(1);
            doubleAnimation.AutoReverse = autoReverse;
            Storyboard.SetTarget(doubleAnimation, element);
            // The propertyPath object is handed to the PropertyPath constructor, so it may be a
            // dependency property or a path string.
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(propertyPath));
            return doubleAnimation;
        }

        /// <summary>
        /// Handles a tap on a student cell. When bottom2 or bottom3 is visible, the grid is in
        /// selection mode and the tap toggles that cell's tick image and the selected count.
        /// Otherwise the tap opens a score window, for the whole class when the cell is student5 or
        /// student6 and for one student for the other cells.
        /// </summary>
        private void Student1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;

            // The quash element is hidden on every tap, whichever mode applies.
            quash.Visibility = Visibility.Collapsed;

            if (bottom2.Visibility == Visibility.Visible || this.bottom3.Visibility == Visibility.Visible)
            {
                // Large screens use the tick images check3 and check4, and other screens use
                // check1 and check2. Within each pair, the second name is looked up only when the
                // cell has no child with the first.
                if (is_big_screen)
                {
                    Image image = Common.GetChildObject<Image>(grid, "check3");
                    if (image != null)
                    {
                        string uri = "image/circle.png";
                        // The state is read from the image's source URI. A source whose text
                        // contains "unchecked" becomes checked and adds one to the count. Any
                        // other source, including the checked image, becomes unchecked and
                        // subtracts one. So the count stays right only while every tick starts as
                        // the unchecked image.
                        if (image.Source.ToString().Contains("unchecked"))
                        {
                            uri = "image/checked.png";
                            selectedCount++;
                        }
                        else
                        {
                            uri = "image/unchecked.png";
                            selectedCount--;
                        }
                        image.Source = new BitmapImage(new Uri(uri, UriKind.Relative));
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check4");
                        if (image1 != null)
                        {
                            string uri = "image/circle.png";
                            if (image1.Source.ToString().Contains("unchecked"))
                            {
                                uri = "image/checked.png";
                                selectedCount++;
                            }
                            else
                            {
                                uri = "image/unchecked.png";
                                selectedCount--;
                            }
                            image1.Source = new BitmapImage(new Uri(uri, UriKind.Relative));
                        }

                    }

                }

                else
                {
                    // Same toggle as the large-screen branch, using the tick names for smaller
                    // screens.
                    Image img1 = Common.GetChildObject<Image>(grid, "check1");
                    if (img1 != null)
                    {
                        string uri1 = "image/circle.png";
                        if (img1.Source.ToString().Contains("unchecked"))
                        {
                            uri1 = "image/checked.png";
                            selectedCount++;
                        }
                        else
                        {
                            uri1 = "image/unchecked.png";
                            selectedCount--;
                        }
                        img1.Source = new BitmapImage(new Uri(uri1, UriKind.Relative));
                    }
                    else
                    {
                        Image img2 = Common.GetChildObject<Image>(grid, "check2");
                        if (img2 != null)
                        {
                            string uri1 = "image/circle.png";
                            if (img2.Source.ToString().Contains("unchecked"))
                            {
                                uri1 = "image/checked.png";
                                selectedCount++;
                            }
                            else
                            {
                                uri1 = "image/unchecked.png";
                                selectedCount--;
                            }
                            img2.Source = new BitmapImage(new Uri(uri1, UriKind.Relative));
                        }
                    }
                }

                // The send button shows the running count, for example "发送点评(3)" after three cells
                // are ticked. It is disabled at zero, so a batch comment cannot be sent with
                // nothing selected.
                send.Content = "发送点评(" + selectedCount + ")";
                if (selectedCount == 0)
                {
                    send.IsEnabled = false;
                }
                else
                {
                    send.IsEnabled = true;
                }
            }
            else
            {
                // Leaving selection mode: canel_Click is called first, then the cell's name picks
                // which child names hold its id, name and avatar. For a name outside student1 to
                // student6, the three names stay null.
                canel_Click(null, null);
                string strid = null;
                string strname = null;
                string stri = null;
                GlobalAll.FlushMemory();
                switch (grid.Name)
                {
                    case "student1":
                        strid = "id1";
                        strname = "name1";
                        stri = "i1";
                        break;
                    case "student2":
                        strid = "id2";
                        strname = "name2";
                        stri = "i2";
                        break;
                    case "student3":
                        strid = "id3";
                        strname= "name3";
                        stri = "i3";
                        break;
                    case "student4":
                        strid = "id4";
                        strname = "name4";
                        stri = "i4";
                        break;
                    case "student5":
                        strid = "id5";
                        strname = "name5";
                        stri = "i5";
                        break;
                    case "student6":
                        strid = "id6";
                        strname = "name6";
                        stri = "i6";
                        break;

                }

                // Children are found by name under the tapped cell. The id and name TextBlocks
                // carry the student's identity, and the Image lookup result is not used further
                // here.
                TextBlock tb_id = Common.GetChildObject<TextBlock>(grid, strid);
                TextBlock tb_name = Common.GetChildObject<TextBlock>(grid, strname);
                Image image = Common.GetChildObject<Image>(grid, stri);
              

                // student5 and student6 stand for the whole class. The class-wide ScoreWindow
                // receives the full stuList, and img is set to the grade picture path that
                // LayWindow_Loaded stored in imgpath.
                if ("student5".Equals(grid.Name) || "student6".Equals(grid.Name))
                {
                    App.stringbuilder.AppendLine("点击全班头像");
                    img = "image" + imgpath;
                    ScoreWindow scoreWindow = new ScoreWindow("全班", stuList, null);
                    // The main window is disabled before the modal score window opens.
                    // Backgroud_Window is shown modelessly at the main window's position first, so
                    // it stays behind the dialog for as long as the dialog is open.
                    this.IsEnabled = false;
                    scoreWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    scoreWindow.Owner = this;
                    Backgroud_Window backgroud_Window = new Backgroud_Window();
                    backgroud_Window.Owner = this;
                    backgroud_Window.Top = this.Top;
                    backgroud_Window.Left = this.Left;
                    backgroud_Window.ShowInTaskbar = false;
                    backgroud_Window.Show();
                    scoreWindow.ShowDialog();
                }
                else
                {
                    App.stringbuilder.AppendLine("点击" + tb_name.Text + "的头像");

                    // The avatar comes from the stuList entry whose studentId, as text, equals the
                    // id shown in the cell. Find returns null when no entry matches, and reading
                    // avatar from that throws.
                    img = stuList.Find(c => c.studentId.ToString().Equals(tb_id.Text)).avatar;
                    // The per-student window gets the student id, the current class and subject
                    // ids, and the displayed name. stu_name records whose window is open.
                    ScoreWindow scoreWindow = new ScoreWindow(tb_id.Text, class_id, subject_id, tb_name.Text, false);
                    stu_name = tb_name.Text;
                    this.IsEnabled = false;
                    scoreWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    scoreWindow.Owner = this;
                    Backgroud_Window backgroud_Window = new Backgroud_Window();
                    backgroud_Window.Owner = this;
                    backgroud_Window.Top = this.Top;
                    backgroud_Window.Left = this.Left;
                    backgroud_Window.ShowInTaskbar = false;
                    backgroud_Window.Show();
                    scoreWindow.ShowDialog();
                }
                
            }





        }

        /// <summary>
        /// Back action. When bottom3 is visible, it closes that bar and restores the normal
        /// class-detail layout. Otherwise it leaves the class and returns to the class-selection
        /// screen.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(bottom3.Visibility == Visibility.Visible)
            {
                // The student list and group details are reset before ShowClassDetail is queued
                // with BeginInvoke. It therefore runs after this handler has finished switching
                // the layout, and it sees the empty collections.
                stuList = new List<model.Student>();
                groupDetails = null;
                this.Dispatcher.BeginInvoke(new Action(() => {

                    ShowClassDetail();

                }));
                bottom1.Visibility = Visibility.Visible;
                bottom3.Visibility = Visibility.Collapsed;
                button1.Visibility = Visibility.Visible;
                button2.Visibility = Visibility.Visible;
                button3.Visibility = Visibility.Visible;
                button4.Visibility = Visibility.Collapsed;
                fold1.Height = new GridLength(65);
                fold.ToolTip = "折叠";
                fold1.Height = new GridLength(65);
                fold2.Height = new GridLength(45);
                fold.Source = new BitmapImage(new Uri("/image/shuo.png", UriKind.Relative));
                fold3.Visibility = Visibility.Visible;
                grid_first2.Background = new SolidColorBrush(Colors.White);
                // Cells in lowScoreList are enabled again when the bar closes.
                foreach (Grid grid in lowScoreList)
                {
                    grid.IsEnabled = true;
                }
            }
            else
            {
                // The week button is highlighted again, and any pending selection is cancelled
                // through canel_Click, before the class view is swapped for the class-selection
                // view.
                ChangeColor(true);
                RightNowColor(btn_week);
                quash.Visibility = Visibility.Collapsed;
                canel_Click(null, null);
                App.stringbuilder.AppendLine("返回班级选择");
            
                grid_first2.Visibility = Visibility.Collapsed;
                grid_first1.Visibility = Visibility.Visible;
                // Column 4 of the tab strip is set to 60 and the back row to zero height, which
                // hides the back control on the selection screen.
                tab.ColumnDefinitions[4].Width = new GridLength(60);
                other.Width = 120;
                back.Height = new GridLength(0);
                BrushConverter brushConverter = new BrushConverter();
                mainGrid.Background = (Brush)brushConverter.ConvertFrom("#d6fef7");
                button1.Background = (Brush)brushConverter.ConvertFrom("#00E8B6");
                button2.Background = new SolidColorBrush(Colors.White);
                group1.Visibility = Visibility.Collapsed;
                lottery.Visibility = Visibility.Collapsed;
                glory.Visibility = Visibility.Collapsed;
                clock.Visibility = Visibility.Collapsed;
                multi.Visibility = Visibility.Collapsed;
                gift.Visibility = Visibility.Collapsed;

                groupDetails = null;
                className.Text = "请选择您的班级";
                // Score changes gathered for the class that was open are discarded.
                changePersonalScores = new List<PersonalScore>();
                // A null Content on button3 triggers button3_Click to put that button back into
                // its default state.
                if (button3.Content == null)
                {
                    button3_Click(null, null);
                }
                // When is_click is set, the class cards are rebuilt by running the load handler
                // again. Invoke on the window's own dispatcher from its UI thread runs the
                // delegate immediately. LayWindow_Loaded clears is_click at its start.
                if (is_click)
                {
                    this.Dispatcher.Invoke(new Action(() => {
                        LayWindow_Loaded(null, null);
                    }));
                }
            }
        }

        /// <summary>
        /// Processes pending dispatcher work, such as input and rendering, before returning. A
        /// nested frame is pushed, and a callback queued at Background priority ends it. Because
        /// Background is below input and render priority, all queued work at those levels runs
        /// first.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke
        (DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object f) {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Opens the roll-call window modally over this window.
        /// </summary>
        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            Calling calling = new Calling(false);
            calling.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            calling.Owner = this;
            calling.ShowDialog();
        }

        /// <summary>
        /// Opens the timer window modally over this window.
        /// </summary>
        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            Timer timer = new Timer();
            timer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            timer.Owner = this;
            timer.ShowDialog();
        }

        /// <summary>
        /// Loads the teacher's classes and fills one card per class. It runs at window load and
        /// again from Grid_MouseLeftButtonDown. Every request is blocked on with .Result from the
        /// UI thread. The async call runs inside Task.Run, so its continuations resume on the
        /// thread pool instead of waiting on the blocked dispatcher.
        /// </summary>
        private void LayWindow_Loaded(object sender, RoutedEventArgs e)
        {
           
            is_click = false;
            beforeButton = btn_week;
            double ScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            // Primary screens wider than 1900 pixels count as large screens. On those the window's
            // top is placed at 20% of the work-area height plus 5, for example 1040 × 0.2 + 5 =
            // 213.
            if (ScreenWidth > 1900)
            {
                is_big_screen = true;
                this.Top = System.Windows.SystemParameters.WorkArea.Height * 0.2 + 5;
            }
            else
            {
                is_big_screen = false;
            }
            
            this.ShowInTaskbar = false;
           
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("userId", this.teacherUserId);

            string action = "schoolApp/v1/hdkt_pc/getClassTeacherList";
            ResponseModel<List<model.ClassTeacher>> response = new ResponseModel<List<model.ClassTeacher>>();
            try
            {
                response = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<model.ClassTeacher>>>(action, dic)).Result;
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    // Any exception in the list request is logged, a failure message is shown, and
                    // loading stops, so the cards keep their previous content.
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("加载数据失败!");
                return;
            }

            // A reply with a failing status comes back as null and is treated as one with no data.
            var list = response?.Data;
            GlobalAll.teacher = list;

            // The user name is set to the first entry's teacher name, or to an empty string when
            // the list is null or empty.
            GlobalAll.user.userName = list == null || list.Count == 0 ? "" : list[0].teacherName;
            // Only on first load is the splash window closed, through its own dispatcher. The
            // class list is passed to SaveCount only when is_save is set and the list has entries.
            if (first_time)
            {
                if (App.Dic.ContainsKey("SplashWindow"))
                {
                    Splashy sw = App.Dic["SplashWindow"] as Splashy;
                    sw.Dispatcher.Invoke(new Action(() => sw.Close()));
                }
                if (is_save)
                {
                    if (list != null && list.Count > 0)
                    {
                        SaveCount(list);
                    }
                }

            }

            // The current week's start and end dates come from MyTool and are shared by every
            // class's score query.
            DateTime weekStart = MyTool.GetTimeStartByType(DateTime.Now, "Week");
            DateTime weekEnd = MyTool.GetTimeEndByType(DateTime.Now, "Week");

            action = "schoolApp/v1/hdkt_pc/getSumByClassId";

            try
            {
                // Any failure inside the per-class loop is caught below, logged and reported the
                // same way as a list failure. Cards filled before the failure keep their values.
                if (list.Count > 0)
                {
                    LoadClass(list);
                    // i counts only classes that have both ids, so wp1's children are filled in
                    // list order, and entries with a missing id are skipped without using up a
                    // card.
                    int i = 0;

                    tb_user_name.Text = list[0].teacherName;
                    foreach (var vm in list)
                    {
                        // Entries with a null subjectClassId or classId get no requests and no
                        // card.
                        if (vm.subjectClassId == null || vm.classId == null)
                        {

                        }

                        else
                        {
                            // One dictionary is reused for all requests. It is cleared before each
                            // set of parameters, so the score query and the student-count query
                            // never share keys.
                            dic.Clear();
                            dic.Add("subjectId", vm.subjectClassId.ToString());
                            dic.Add("classId", vm.classId.ToString());

                            // The format string writes a literal time, so the week runs from the
                            // start day's midnight to 23:59:59 of its end day. The same week range
                            // applies to every class, and startTime and endTime keep it for later
                            // use.
                            dic.Add("startTime", weekStart.ToString("yyyy-MM-dd 00:00:00"));
                            dic.Add("endTime", weekEnd.ToString("yyyy-MM-dd 23:59:59"));

                            startTime = weekStart.ToString("yyyy-MM-dd 00:00:00");
                            endTime = weekEnd.ToString("yyyy-MM-dd 23:59:59");

                            // First request: the class's score totals for the week. The action
                            // string was set to getSumByClassId before the loop.
                            var res = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<model.PersonalScore>>>(action, dic)).Result;

                            var listscore = res.Data;
                            res = null;
                            string stuCountAction = "schoolApp/v1/hdkt_pc/getStuCount";

                            dic.Clear();
                            dic.Add("classIds", vm.classId.ToString());
                            dic.Add("schoolId", vm.schoolId.ToString());
                            // Second request: the number of students in this class at this school.
                            // The reply's Data is shown as text on the card.
                            ResponseModel<string> stuCountResponse = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<string>>(stuCountAction, dic)).Result;

                            var bd = this.wp1.Children[i] as Border;
                            i++;

                            TextBlock tb_name = Common.GetChildObject<TextBlock>(bd, "tbName");
                            TextBlock tb_class_id = Common.GetChildObject<TextBlock>(bd, "tbName1");
                            TextBlock tb_name2 = Common.GetChildObject<TextBlock>(bd, "tbName2");
                            TextBlock tb_subject_class_id = Common.GetChildObject<TextBlock>(bd, "tbName3");
                            TextBlock tb_token = Common.GetChildObject<TextBlock>(bd, "tbName4");
                            TextBlock tb_stu = Common.GetChildObject<TextBlock>(bd, "tbStu");
                            Button btn_score1 = Common.GetChildObject<Button>(bd, "btn_score1");
                            Button btn_score2 = Common.GetChildObject<Button>(bd, "btn_score2");
                            TextBlock tb_grade = Common.GetChildObject<TextBlock>(bd, "tbGrade");
                            Image img_grade = Common.GetChildObject<Image>(bd, "img_grade");

                            // Grade numbers below 7 map straight to a grade picture, for example 3
                            // gives "/grade3.png". From 7 up, the pictures cycle as gradeNum % 7 +
                            // 1, so 7 gives grade1 and 9 gives grade3. imgpath keeps the last
                            // class's value and is reused as the class-wide avatar in
                            // Student1_MouseLeftButtonDown.
                            if (vm.gradeNum < 7)
                            {
                                imgpath = "/grade" + vm.gradeNum + ".png";
                            }
                            else if (vm.gradeNum >= 7)
                            {
                                imgpath = "/grade" + (vm.gradeNum % 7 + 1) + ".png";
                            }
                            else
                            {
                                imgpath = "/grade" + 1 + ".png";
                            }

                            img_grade.Source = new BitmapImage(new Uri("image" + imgpath, UriKind.RelativeOrAbsolute));

                            // Hidden TextBlocks keep the class id, the subject-class id and the
                            // token on the card, so that later handlers can read them back from
                            // the card.
                            tb_class_id.Text = vm.classId.ToString();
                            tb_name2.Text = vm.gradeName + vm.className + vm.subjectName;

                            tb_subject_class_id.Text = vm.subjectClassId.ToString();
                            tb_token.Text = vm.token;

                            // The refresh area of each card gets the touch handler and the mouse
                            // handler. They are added again each time this method runs.
                            Grid gridRefresh = Common.GetChildObject<Grid>(bd, "gridRefresh");
                            gridRefresh.TouchDown += new EventHandler<TouchEventArgs>(this.Grid_TouchDown);
                            gridRefresh.MouseLeftButtonDown += new MouseButtonEventHandler(this.LeftTop_MouseDown);


                            tb_grade.Text = vm.gradeName + vm.className;

                            string roleLabel = vm.subjectName + "老师";
                            // roleId 106 labels the teacher as head teacher (班主任). Any other role
                            // shows the subject name followed by 老师.
                            if (vm.roleId == 106)
                            {
                                roleLabel = "班主任";

                            }

                            // Text from the first "老师" onward is cut from the teacher's name, so
                            // "X老师" becomes "X" before the role label is added.
                            if (vm.teacherName.IndexOf("老师") != -1)
                            {
                                vm.teacherName = vm.teacherName.Substring(0, vm.teacherName.IndexOf("老师"));
                            }
                            tb_name.Text = roleLabel + ": " + vm.teacherName;
                            tb_stu.Text = stuCountResponse.Data + "名学生";
                            var converter = new BrushConverter();
                            // assessmentType 1 is the positive total and is shown with a leading
                            // "+". Type 0 is the negative total and is shown as returned. Only the
                            // first entry of each type is used, and a missing type shows "0".
                            if (listscore.Count > 0)
                            {

                                PersonalScore posit = listscore.Find(s => s.assessmentType.ToString().Equals("1"));
                                PersonalScore neg = listscore.Find(p => p.assessmentType.ToString().Equals("0"));
                                if (posit != null)
                                {
                                    btn_score1.Content = "+" + posit.score;
                                }
                                else
                                {
                                    btn_score1.Content = "0";
                                }

                                if (neg != null)
                                {
                                    btn_score2.Content = neg.score.ToString();
                                }
                                else
                                {
                                    btn_score2.Content = "0";
                                }
                            }
                            else
                            {
                                btn_score2.Content = "0";
                                btn_score1.Content = "0";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("加载数据失败!");
                return;
            }

        }

        /// <summary>
        /// Touch entry point for a class card's refresh area. It works like Grid_TouchDown1 but for
        /// LeftTop_MouseDown, with Timer_Tick9 restoring the mouse handler after 0.3 s.
        /// </summary>
        public void Grid_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            class_grid = sender as Grid;
            class_grid.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.LeftTop_MouseDown);
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tag = class_grid;
            dispatcherTimer.Interval = TimeSpan.FromSeconds(0.3);
            dispatcherTimer.Tick += new EventHandler(Timer_Tick9);
            dispatcherTimer.Start();

            e.Handled = true;
            // LeftTop_MouseDown is invoked directly with a null event argument, and the card is
            // passed as sender.
            LeftTop_MouseDown(class_grid, null);
        }

        /// <summary>
        /// One-shot tick: it re-attaches the class mouse handler, once, to the card its timer was
        /// started for, then stops and unhooks itself.
        /// </summary>
        private void Timer_Tick9(object sender, EventArgs e)
        {
            Grid grid = (Grid)((DispatcherTimer)sender).Tag;
            grid.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.LeftTop_MouseDown);
            grid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LeftTop_MouseDown);
            DispatcherTimer dispatcherTimer = (DispatcherTimer)sender;
            dispatcherTimer.Stop();
            dispatcherTimer.Tick -= new EventHandler(Timer_Tick9);
        }

        /// <summary>
        /// Opens the random roll-call window. A pending search's score changes are discarded first,
        /// and button3 is restored when its Content is null.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            quash.Visibility = Visibility.Collapsed;
            canel_Click(null, null);
            App.stringbuilder.AppendLine("点击随机点名按钮");

            if (is_click_search)
            {
                changePersonalScores = new List<PersonalScore>();
                is_click_search = false;
            }
            if (button3.Content == null)
            {
                button3_Click(null, null);
            }


            // With a stylus device the roll-call window is modal and the main window is disabled.
            // Otherwise an existing Calling window is found among the application's windows, then
            // shown, restored and activated. Only when there is none is a new one opened without a
            // modal loop, so mouse users have a single roll-call window.
            if (GlobalAll.StylusDevice)
            {
                var calling = new Calling(false);
                this.IsEnabled = false;
                calling.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                calling.Owner = this;
                calling.ShowDialog();
            }
            else
            {

                var calling = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Calling) as Calling;
                if (calling != null)
                {
                    calling.Visibility = Visibility.Visible;
                    calling.WindowState = WindowState.Normal;
                    calling.Activate();
                }
                else
                {
                    calling = new Calling(false);
                    calling.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    calling.Owner = this;
                    calling.Show();
                }
            }
        }

        /// <summary>
        /// Opens the timer modally after hiding quash and cancelling any selection. The main window
        /// is disabled while it is open.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            quash.Visibility = Visibility.Collapsed;
            canel_Click(null, null);
            App.stringbuilder.AppendLine("点击计时器");
            var timer = new Timer();
            this.IsEnabled = false;
            timer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            timer.Owner = this;
            timer.ShowDialog();
        }

        /// <summary>
        /// Switches the tab strip to the student view. The student button is drawn green with white
        /// text, and the other button is reset to white.
        /// </summary>
        public void button1_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("点击学生");

            gift.Visibility = Visibility.Visible;
            quash.Visibility = Visibility.Collapsed;
            canel_Click(null, null);
            button3.Visibility = Visibility.Visible;
            tab.ColumnDefinitions[4].Width = new GridLength(60);
            tab.ColumnDefinitions[6].Width = new GridLength(60);
            BrushConverter brushConverter = new BrushConverter();
            button1.Background = (Brush)brushConverter.ConvertFrom("#00E8B6");
            button1.Foreground = new SolidColorBrush(Colors.White);
            button2.Background = new SolidColorBrush(Colors.White);
            button2.Foreground = new SolidColorBrush(Colors.Black);
            scr.Visibility = Visibility.Visible;
            grid_main.Visibility = Visibility.Visible;
            group1.Visibility = Visibility.Collapsed;
            // A new, empty Grid named "show" is built only to serve as the sender for
            // LeftTop_MouseDown. It is not part of the visual tree.
            Grid grid = new Grid();
            grid.Name = "show";
            // That call happens only while is_add_score is set, and the flag is cleared
            // afterwards, so it runs once for each time the flag is set.
            if (is_add_score)
            {
                LeftTop_MouseDown(grid, null);

                is_add_score = false;
            }

        }


    }


}
