/*
 * A floating toolbar window sits near the bottom-right of the work area and shows a medal-ranked
 * list of either the students or the groups of the main window's class. It shares its state with
 * the main window. It reads the student list, group details and class, subject and teacher ids
 * from it, and writes img and stu_name there before opening a ScoreWindow. On load it fetches each
 * student's total from the server, then queues the student ranking and the group ranking on the
 * dispatcher. Group data is requested through the main window when none is loaded yet. Each touch
 * handler forwards to its mouse handler, and some handlers are detached briefly so one press does
 * not run twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using RJ_Academic_Situation.model;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Glory.xaml 的交互逻辑
    /// </summary>
    public partial class Glory : Window
    {
        /// <summary>
        /// Found among the open application windows in the constructor; every handler below reads
        /// or writes it.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// The group row whose mouse handler is detached until Timer_Tick reattaches it; only the
        /// latest touched row is held.
        /// </summary>
        Grid touchedGroupGrid = null;
        /// <summary>
        /// The student row whose mouse handler is detached until Timer_Tick1 reattaches it.
        /// </summary>
        Grid touchedStudentGrid = null;
        private int lastTouchTimestamp = 0;
        /// <summary>
        /// The height row r1 has at construction, before either row is collapsed; it is reused to
        /// show whichever row is active, while the other row is set to 0.
        /// </summary>
        GridLength gridLength;
        private uint _currentTouchCount = 0;
        public Glory()
        {
            InitializeComponent();
           
           
            // A MainWindow must already be open, because the next line reads from it at once.
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            name.Text = mainWindow.tb_user_name.Text;
            var height = SystemParameters.WorkArea.Height;
            var width = SystemParameters.WorkArea.Width;

            // With a 1040-high work area and a 400-high window, Top = 1040 - 400 - 104 + 80 = 616;
            // with a 1920-wide work area, Left = 1595.
            Top = height-this.Height- height * 0.1+80;
            Left = width - 325;
            // Captured before either branch below changes r1, so the original height survives the
            // collapse.
            gridLength = r1.Height;
            // Matches the main window's current mode. tBlock's text acts as the mode flag for
            // Change and Ran, so it must always be one of the two literals set here.
            if (mainWindow.scr.Visibility == Visibility.Visible)
            {
                tBlock.Text = "切到小组";
                this.r1.Height = gridLength;
                this.r2.Height = new GridLength(0);
            }
            else
            {
                tBlock.Text = "切到学生";
                this.r2.Height = gridLength;
                this.r1.Height = new GridLength(0);
            }
            // Each touch handler marks the event handled and calls the matching mouse handler with
            // null arguments, so those mouse handlers must not read their parameters.
            img.TouchDown += Img_TouchDown;
            userName.TouchDown += UserName_TouchDown;
            mini.TouchDown += Mini_TouchDown;
            ran.TouchDown += Ran_TouchDown;
            change.TouchDown += Change_TouchDown;
            home.TouchDown += Home_TouchDown;
            img.MouseMove += Image_MouseMove;
            userName.MouseLeftButtonDown += UserName_MouseLeftButtonDown;
            mini.MouseLeftButtonDown += Mini_MouseLeftButtonDown;
            ran.MouseLeftButtonDown += Ran_MouseLeftButtonDown;
            change.MouseLeftButtonDown += Change_MouseLeftButtonDown;
            home.MouseLeftButtonDown += Home_MouseLeftButtonDown;
        }

        private void Home_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            Home_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Closes this window and hands control back to the main window, re-enabling it and keeping
        /// its bi window topmost.
        /// </summary>
        private void Home_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            mainWindow.Visibility = Visibility.Visible;
            mainWindow.Activate();
            mainWindow.IsEnabled = true;
            mainWindow.bi.Topmost = true;

        }

        /// <summary>
        /// Each touch detaches the mouse handler and starts its own 0.3 second timer. A mouse press
        /// that reaches the same control in that span finds no handler, so the mode flips only once
        /// per touch.
        /// </summary>
        private void Change_TouchDown(object sender, TouchEventArgs e)
        {
            change.MouseLeftButtonDown -= Change_MouseLeftButtonDown;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.3);
            timer.Tick += Timer_Tick2;
            timer.Start();

            e.Handled = true;
            Change_MouseLeftButtonDown(null, null);
        }
        private void Timer_Tick2(object sender, EventArgs e)
        {
            // Removing first keeps exactly one subscription. Removing a handler that is not
            // attached does nothing, so overlapping timers from quick repeated touches cannot
            // stack handlers.
            change.MouseLeftButtonDown -= Change_MouseLeftButtonDown;
            change.MouseLeftButtonDown += Change_MouseLeftButtonDown;
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= Timer_Tick2;
          
        }
        /// <summary>
        /// Switches the main window's mode through its button handlers and mirrors it here. "切到小组"
        /// means the group view is hidden, so groups are shown next and the label then offers the
        /// opposite switch.
        /// </summary>
        private void Change_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (tBlock.Text.Equals("切到小组"))
            {
                mainWindow.button2_Click(null, null);
                tBlock.Text = "切到学生";
                this.r2.Height =gridLength;
                this.r1.Height = new GridLength(0);
            }
            else
            {
                mainWindow.button1_Click(null, null);
                tBlock.Text = "切到小组";
                this.r1.Height = gridLength;
                this.r2.Height = new GridLength(0);
            }
        }

        private void Ran_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            Ran_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// flag is false when the label offers switching to groups and true otherwise. In the
        /// second case, the Calling window opens only when the main window has at least one group
        /// detail row.
        /// </summary>
        private void Ran_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool flag = true;
            if (tBlock.Text == "切到小组")
            {
                flag = false;
            }
            if ((mainWindow.groupDetails != null && mainWindow.groupDetails.Count > 0)|| tBlock.Text == "切到小组")
            {
                Calling calling = new Calling(flag);
                calling.Show();
            }

        }

        private void Mini_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            Mini_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Hides rather than closes, so this window and its lists keep their state. The main
        /// window's bi window takes its place on top without a taskbar entry.
        /// </summary>
        private void Mini_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Hide();
            this.Topmost = false;
            mainWindow.bi.ShowInTaskbar = false;
            mainWindow.bi.Visibility = Visibility.Visible;
            mainWindow.bi.Activate();
            mainWindow.bi.Topmost = true;

        }

        /// <summary>
        /// Unlike the other touch handlers, this one leaves the event unhandled.
        /// </summary>
        private void UserName_TouchDown(object sender, TouchEventArgs e)
        {
            UserName_MouseLeftButtonDown(null,null);
        }

        private void UserName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// The touch is captured to this window before the drag helper runs. The helper is called
        /// only while _currentTouchCount is 0.
        /// </summary>
        private void Img_TouchDown(object sender, TouchEventArgs e)
        {
            this.lastTouchTimestamp = e.Timestamp;
            this.CaptureTouch(e.TouchDevice);
            if (_currentTouchCount == 0)
            {
                DragMoveWindowHelper.DragMove(this);
            }
        }
        void Image_MouseMove(object sender, MouseEventArgs e)
        {
            // WPF's DragMove throws unless the left button is down, so the move starts only while
            // it is pressed.
            if (e.LeftButton == MouseButtonState.Pressed) {
                // 使用窗口的DragMove方法来移动窗口
                DragMove();
            }
        }
        /// <summary>
        /// Ranks mainWindow.stuList by totalScore using shared places: tied scores get the same
        /// place and the next place skips ahead. For example, 95, 90, 90, 80 gives 1, 2, 2, 4.
        /// getTotalScore must run first for the totals to be current.
        /// </summary>
        private void SortStudent()
        {
            var groupedList = mainWindow.stuList
          .OrderByDescending(c => c.totalScore)
          .GroupBy(c => c.totalScore);
            List<Student> list = new List<Student>();
            int currentSort = 1;
            foreach (var group in groupedList)
            {
                int count = 0;
                foreach (var student in group)
                {
                    
                    count++;
                    student.sort = currentSort.ToString();
                    student.rank = null;
                    list.Add(student);
                }
                // Skipping by the size of the tie group is what turns 1, 2, 2 into a next place of
                // 4, not 3.
                currentSort += count;

            }
            // Places 1 to 3 get a medal image, and their number text is cleared so only the medal
            // shows. Other places have their medal from an earlier ranking cleared above. With
            // ties, several entries can share a medal, and scores 90, 90, 80 produce no second
            // medal.
            foreach (Student student in list)
            {
                if (student.sort.Equals("1"))
                {
                    student.rank = "/image/first.png";
                    student.sort = "";
                }
                else if (student.sort.Equals("2"))
                {
                    student.rank = "/image/second.png";
                    student.sort = "";
                }
                else if (student.sort.Equals("3"))
                {
                    student.rank = "/image/third.png";
                    student.sort = "";
                }
            }
            // A new collection replaces ItemsSource on each call, so the list redraws from scratch
            // rather than updating in place.
            StudentList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Student>(list);

        }
        /// <summary>
        /// Builds the group ranking from mainWindow.groupDetails. When that is null, it first
        /// requests the class's groups and has the main window load the first one.
        /// </summary>
        private void SortGroup()
        {
            if (mainWindow.groupDetails == null)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("createBy", mainWindow.teacherUserId);
                dic.Add("classId", mainWindow.class_id);
                dic.Add("subjectId", mainWindow.subject_id);
                string action = "schoolApp/v1/hdkt_pc/getGroup";
                ResponseModel<List<ClassGroup>> ret = new ResponseModel<List<ClassGroup>>();
                try
                {
                    // The request runs on a pool thread while the UI thread blocks on Result, so
                    // the window freezes until the server answers. A failed request surfaces here
                    // as an exception and ends the method after the message box.
                    ret = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<ClassGroup>>>(action, dic)).Result;
                }
                catch (Exception it)
                {
                    if (it != null)
                    {
                        GlobalAll.HandleException(it);
                    }
                    MessageBox.Show("服务器连接失败!");
                    return;
                }


                var classGroups = ret.Data;
                if (classGroups != null && classGroups.Count > 0)
                {
                    // Only the first returned group is used. LoadGroup is expected to fill
                    // groupDetails, which the next check confirms.
                    mainWindow.group_id = classGroups[0].id;
                    mainWindow.LoadGroup();

                }
            }
            if(mainWindow.groupDetails == null)
            {
                return;
            }
          
             // Group details hold one row per student in a group, sharing the group's id. The
             // first row of each id stands for the group, and its totalScore is overwritten with
             // the sum, while the other rows drop to 0, so a later run counts each point once. The
             // rows inside mainWindow.groupDetails are changed too.
             var groupedGroupList = mainWindow.groupDetails
           .GroupBy(c =>c.id);

            List<GroupDetail> listGroup = new List<GroupDetail>();
            foreach (var group in groupedGroupList)
            {
                // Example: rows scoring 3, 5 and 2 leave the first row at 10 and the other two at
                // 0.
                int sum = 0;
                int count = 0;
                GroupDetail groupDetail = null;
                foreach (var row in group)
                {
                    sum += row.totalScore;
                    if(count == 0)
                    {
                        groupDetail = row;
                    }
                    else
                    {
                        row.totalScore = 0;
                    }
                    count++;
                }
                if (groupDetail != null)
                {
                    groupDetail.totalScore = sum;
                    listGroup.Add(groupDetail);
                }


            }
            // The same shared-place ranking and medal assignment as in SortStudent, applied to one
            // representative row per group.
            var groupsByScore = listGroup
          .OrderByDescending(c => c.totalScore)
          .GroupBy(c => c.totalScore);
            List<GroupDetail> rankedGroups = new List<GroupDetail>();
            int currentSort = 1;
            foreach (var group in groupsByScore)
            {
                int count = 0;
                foreach (var groupDetail in group)
                {

                    count++;
                    groupDetail.sort = currentSort.ToString();
                    groupDetail.rank = null;
                    rankedGroups.Add(groupDetail);
                }
                currentSort += count;
            }
            foreach (GroupDetail groupDetail in rankedGroups)
            {
                if (groupDetail.sort.Equals("1"))
                {
                    groupDetail.rank = "/image/first.png";
                    groupDetail.sort = "";
                }
                else if (groupDetail.sort.Equals("2"))
                {
                    groupDetail.rank = "/image/second.png";
                    groupDetail.sort = "";
                }
                else if (groupDetail.sort.Equals("3"))
                {
                    groupDetail.rank = "/image/third.png";
                    groupDetail.sort = "";
                }
            }
            GroupList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<GroupDetail>(rankedGroups);
        }
   
        /// <summary>
        /// The row's DataContext must be a Student. The main window's img and stu_name are set
        /// before the modal ScoreWindow opens, and Common.DoEvents runs only after that dialog
        /// closes.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            Student student = grid.DataContext as Student;
            mainWindow.img = student.avatar;
            mainWindow.stu_name = student.userName;
            App.stringbuilder.AppendLine("点击" + student.userName );
            ScoreWindow scoreWindow = new ScoreWindow(student.studentId.ToString(), mainWindow.class_id, mainWindow.subject_id, student.userName, false);
            scoreWindow.ShowDialog();
            Common.DoEvents();
        }
        /// <summary>
        /// The argument is not read; totals are fetched again from the server and the list is
        /// re-ranked.
        /// </summary>
        public void updateStudent(List<PersonalScore> personalScoreList)
        {
            getTotalScore();
            SortStudent();
        }
        /// <summary>
        /// Refreshes each student's totalScore from the server, optionally limited to the main
        /// window's time range. It blocks the UI thread until the reply arrives.
        /// </summary>
        private void getTotalScore()
        {
            string action = "schoolApp/v1/hdkt_pc/getTotalSoreByIdentityId";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", mainWindow.class_id);
            dic.Add("subjectId", mainWindow.subject_id);
            // endTime is sent only together with a non-empty startTime, even if endTime itself is
            // empty.
            if (!string.IsNullOrEmpty(mainWindow.startTime))
            {
                dic.Add("startTime", mainWindow.startTime);
                dic.Add("endTime", mainWindow.endTime);
            }
            var task = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<PersonalScore>>>(action, dic));
            ResponseModel<List<PersonalScore>> ret = task.Result;
            if (ret.Data != null)
            {
                List<PersonalScore> scores = ret.Data;
                foreach (Student item in mainWindow.stuList)
                {
                    // Ids are compared as strings, so numeric id types on either side still match.
                    // A student with no entry keeps the totalScore it already had.
                    PersonalScore personalScore = scores.Find(c => c.identityId.ToString().Equals(item.studentId.ToString()));
                    if (personalScore != null)
                    {
                        item.totalScore = personalScore.score;
                    }

                }
            }
            else
            {
                // With no data in the reply, every student's total is reset to 0 rather than left
                // stale.
                foreach (Student item in mainWindow.stuList)
                {
                    item.totalScore = 0;
                }
            }
        }

        /// <summary>
        /// Adds a group's new points to its highest-scoring row. After a SortGroup run that row
        /// holds the group sum and the others hold 0. Whichever row receives the points, the re-sum
        /// in SortGroup adds them to the group total. For example, 10 plus 3 gives 13. At least one
        /// row must have the given id.
        /// </summary>
        public void updateGroup(GroupScore groupScore)
        {
            List<GroupDetail> list = mainWindow.groupDetails.FindAll(c => c.id.ToString().Equals(groupScore.groupDetailId.ToString())).OrderByDescending(c => c.totalScore).ToList();
            list[0].totalScore += groupScore.score.Value;
            SortGroup();
        }
        /// <summary>
        /// Opens the ScoreWindow for a group, with the group's name, the main window's imgpath as
        /// the image, the group's member students and the group's rows.
        /// </summary>
        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            GroupDetail groupDetail = grid.DataContext as GroupDetail;
            mainWindow.img = mainWindow.imgpath;
            mainWindow.stu_name = groupDetail.groupDetailName;
            App.stringbuilder.AppendLine("点击" + mainWindow.stu_name);
            // Collects every detail row with this group's id. Each row carries one member's
            // studentId.
            List<GroupDetail> list = mainWindow.groupDetails.FindAll(c => c.id.ToString().Equals(groupDetail.id.ToString()));
            if (list != null && list.Count > 0)
            {
                // Keeps the students from stuList whose studentId appears in one of those rows,
                // preserving stuList order.
                List<Student> groupStudents = mainWindow.stuList.FindAll(c => {
                    if (list != null && list.Count > 0)
                    {
                        GroupDetail memberRow = list.Find(l => l.studentId.ToString().Equals(c.studentId.ToString()));
                        if (memberRow != null)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                });

                ScoreWindow scoreWindow = new ScoreWindow(mainWindow.stu_name, groupStudents, list);
                scoreWindow.ShowDialog();
                Common.DoEvents();
            }
        }

        /// <summary>
        /// Uses the same 0.3 second detach as Change_TouchDown, but for a student row. The grid
        /// itself is passed as sender because the mouse handler reads the Student from its
        /// DataContext.
        /// </summary>
        private void Grid_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            touchedStudentGrid = sender as Grid;
            touchedStudentGrid.MouseLeftButtonDown -= Grid_MouseLeftButtonDown;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.3);
            timer.Tick += Timer_Tick1;
            timer.Start();
            
            e.Handled = true;
            Grid_MouseLeftButtonDown(touchedStudentGrid, null);
        }
        private void Timer_Tick1(object sender, EventArgs e)
        {
            touchedStudentGrid.MouseLeftButtonDown += Grid_MouseLeftButtonDown;

            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -=  Timer_Tick1;
            
        }

        /// <summary>
        /// Works like Grid_TouchDown for group rows, using touchedGroupGrid and Timer_Tick.
        /// </summary>
        private void Grid_TouchDown_1(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            touchedGroupGrid = sender as Grid;
            touchedGroupGrid.MouseLeftButtonDown -= Grid_MouseLeftButtonDown_1;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.3);
            timer.Tick += Timer_Tick;
            timer.Start();

            e.Handled = true;
            Grid_MouseLeftButtonDown_1(touchedGroupGrid, null);
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            touchedGroupGrid.MouseLeftButtonDown += Grid_MouseLeftButtonDown_1;

            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= Timer_Tick;

        }
        /// <summary>
        /// getTotalScore runs synchronously first, so the queued SortStudent sees fresh totals.
        /// Both sorts run after this handler returns, in the order queued, students before groups.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            getTotalScore();
            this.Dispatcher.BeginInvoke(new Action(()=> {
                SortStudent();
            }));
            this.Dispatcher.BeginInvoke(new Action(() => {
                SortGroup();
            }));

            
        }
    }
}
