/*
 * Switches the main window to the group score board and builds it from three blocking HTTP
 * requests: the class's groups, then the member rows of the first group, then the summed plus and
 * minus scores per group slot. Each slot becomes a panel loaded from a XAML template, and clicking
 * a panel opens Group_Detail over a Backgroud_Window overlay. After a score is added, a chain of
 * one-shot DispatcherTimers runs: startAnimation leads to Timer_Tick, then AddScore, which either
 * reloads this board through button2_Click or hands off to LeftTop_MouseDown. startCloseFX leads
 * to Timer_Elapsed, which closes the effect windows. The handlers share the window's fields
 * groupDetails, group_id, stuList, showAni, storyboard and images, and most of them log a line to
 * App.stringbuilder.
 */
using LayuiWPFStyle;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : LayWindow
    {
        /// <summary>
        /// The body is queued with Dispatcher.BeginInvoke, so it runs on the UI thread after the
        /// current handler returns. A null e (from touch or AddScore) always forces a reload.
        /// </summary>
        public void button2_Click(object sender, RoutedEventArgs e)
        {

            // 这行代码确保在应用程序的主线程上执行 UI 更新操作
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Collapses column 6 of tab by giving it zero width.
                tab.ColumnDefinitions[6].Width = new GridLength(0);
                gift.Visibility = Visibility.Collapsed;
                // AddScore passes a new ClassGroup as the sender. Mouse clicks pass the button and
                // touch passes null, so only those two paths collapse quash.
                ClassGroup c = sender as ClassGroup;
                if (c == null)
                {
                    quash.Visibility = Visibility.Collapsed;
                }
                // canel_Click is called with both arguments null, so it has to work without a
                // sender or event args.
                canel_Click(null, null);

                App.stringbuilder.AppendLine("点击小组");
                group1.Visibility = Visibility.Visible;
                this.scr.Visibility = Visibility.Collapsed;
                grid_main.Visibility = Visibility.Collapsed;
                if (is_click_search)
                {
                    is_click_search = false;
                }
                // A null button3.Content means the letter search is open, because button3_Click
                // clears Content when it opens. Calling it here closes the search and restores the
                // columns. That close is itself queued with BeginInvoke, so it runs after this
                // block.
                if (button3.Content == null)
                {
                    button3_Click(null, null);
                }
                button3.Visibility = Visibility.Collapsed;

                // Drops any prepared storyboard and image list. Timer_Tick checks storyboard for
                // null before calling Begin.
                this.storyboard = null;
                images = new List<UIElement>();
                BrushConverter brushConverter = new BrushConverter();
                // Marks button2 as the selected tab and resets button1 to the unselected look.
                button2.Background = (Brush)brushConverter.ConvertFrom("#00E8B6");
                button1.Background = new SolidColorBrush(Colors.White);
                button2.Foreground = new SolidColorBrush(Colors.White);
                button1.Foreground = new SolidColorBrush(Colors.Black);
                // A real click (e non-null) with groups already loaded keeps the current panels.
                // For example, the first click with groupDetails null loads the data, and a second
                // click returns here.
                if (groupDetails != null && e != null)
                {
                    return;
                }
                else
                {
                    // The query asks for the groups created by this teacher for the current class
                    // and subject.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("createBy", teacherUserId);
                    dic.Add("classId", class_id);
                    dic.Add("subjectId", subject_id);

                    var action = "schoolApp/v1/hdkt_pc/getGroup";
                    ResponseModel<List<ClassGroup>> response = new ResponseModel<List<ClassGroup>>();
                    try
                    {
                        // Task.Run moves the async request to the thread pool and .Result blocks
                        // the UI thread until it finishes. The awaited call therefore does not try
                        // to resume on the blocked dispatcher. Any failure arrives as an
                        // AggregateException in the catch below.
                        response = Task.Run<ResponseModel<List<ClassGroup>>>(async () =>
                        await HttpRequest.TryGetAsync<ResponseModel<List<ClassGroup>>>(action, dic)).Result;
                    }
                    catch (Exception ex)
                    {
                        if(ex != null)
                        {
                            GlobalAll.HandleException(ex);
                        }
                        // On failure the board stays visible with its old contents and nothing is
                        // reloaded.
                        MessageBox.Show("服务器连接失败!");
                        return;
                    }
            
                    List<ClassGroup> classGroups = response.Data;
                    // With no groups, column 4 is hidden, choose2 (the no-group state) replaces
                    // choose1, and the context menu is removed from button2.
                    if(classGroups.Count == 0)
                    {
                        tab.ColumnDefinitions[4].Width = new System.Windows.GridLength(0);
                        is_have_group = false;
                        choose1.Visibility = Visibility.Collapsed;
                        choose2.Visibility = Visibility.Visible;
                        button2.ContextMenu = null;
                    }
                    else
                    {
                        
                        // Only the first returned group's id becomes group_id. Any further groups
                        // are not shown.
                        tab.ColumnDefinitions[4].Width = new System.Windows.GridLength(60);
                        is_have_group = true;
                        group_id = classGroups[0].id;
                        choose2.Visibility = Visibility.Collapsed;
                        choose1.Visibility = Visibility.Visible;
                        LoadGroup();
                    }
                }
            }));

        }

        /// <summary>
        /// Loads the member rows for group_id and keeps only those matching stuList or having no
        /// student. It then fetches the score sums, counts members per detail id and rebuilds
        /// stu_Panel2 with one panel per id. Every request blocks the UI thread.
        /// </summary>
        public void LoadGroup() { 
            //显示小组加分页面
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The same dic is reused for the score request further down, so groupId is sent there
            // too.
            dic.Add("groupId", group_id.ToString());
            var action = "schoolApp/v1/hdkt_pc/getGroupDetail";
            ResponseModel<List<GroupDetail>> response = new ResponseModel<List<GroupDetail>>();
            try
            {
                response = Task.Run<ResponseModel<List<GroupDetail>>>(async () =>
                await HttpRequest.TryGetAsync<ResponseModel<List<GroupDetail>>>(action, dic)).Result;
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

            groupDetails = response.Data;
            // Detail rows are kept when their studentId matches a student in stuList, or when they
            // have none (an empty group). The ids are compared in their string form.
            var list = groupDetails.FindAll((c) => {
                var student = stuList.Find(s => s.studentId.ToString().Equals(c.studentId.ToString()));
                // FindAll here gathers the rows to delete. Rows with a known student, or with no
                // studentId at all, return false and stay.
                if (student != null || !c.studentId.HasValue)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            });
            // Rows are removed after FindAll has finished, so the list is not changed while it is
            // being scanned.
            if(list != null && list.Count > 0)
            {
                foreach(var item in list)
                {
                    groupDetails.Remove(item);
                }
            }
            // Keyed by the detail id as a string. Several rows share one detail id, one row per
            // member.
            Dictionary<string, int> memberCounts = new Dictionary<string, int>();

            action = "schoolApp/v1/hdkt_pc/getSumGroupScore";
            // The date range is sent only when startTime is set. endTime is added with it whatever
            // its value.
            if(!string.IsNullOrEmpty(startTime))
            {
                dic.Add("startTime",startTime);
                dic.Add("endTime", endTime);
            }
            // Same blocking pattern as the first request, with no catch around it, so an exception
            // here leaves this method.
            var response2 = Task.Run<ResponseModel<List<GroupScore>>>(async () =>
            await HttpRequest.TryGetAsync<ResponseModel<List<GroupScore>>>(action, dic)).Result;
            List<GroupScore> groupScores = response2.Data;
            // Example: rows (id 5, student 1), (id 5, student 2), (id 7, no student) give {5: 2,
            // 7: 0}. A row without a student sets its id to 0 even after earlier members were
            // counted, so (5, 1) followed by (5, none) gives {5: 0}.
            for (int i = 0; i < groupDetails.Count; i++)
            {
                if (!groupDetails[i].studentId.HasValue)
                {
                    memberCounts[groupDetails[i].id.ToString()] = 0;
                }
                else if(memberCounts.ContainsKey(groupDetails[i].id.ToString()))
                {
                    memberCounts[groupDetails[i].id.ToString()] += 1;
                }
                else
                {
                    memberCounts[groupDetails[i].id.ToString()] = 1;
                }
            }

            // Each XamlReader.Load call parses border1Xaml again and yields a separate element
            // tree, so the panels share no elements.
            stu_Panel2.Children.Clear();
            foreach (var item in memberCounts)
            {
                StringReader stringReader = new StringReader(border1Xaml);
                XmlReader xmlReader = XmlReader.Create(stringReader);
                UIElement panel = (UIElement)XamlReader.Load(xmlReader);
                stu_Panel2.Children.Add(panel);
            }
            int panelIndex = 0;
            foreach (KeyValuePair<string, int> item in memberCounts)
            {
                // Panels were added in the same enumeration order, and the dictionary is not
                // changed between the two loops, so the panelIndex-th entry always lines up with the panelIndex-th
                // panel.
                Border border = stu_Panel2.Children[panelIndex] as Border;
                // Slots with zero members get no click handler and lose the template's cursor, so
                // they cannot be opened.
                if(item.Value != 0)
                {
                    border.MouseLeftButtonDown += border1_MouseLeftButtonDown;
                }
                else
                {
                    border.Cursor = null;
                }
                
                // These named elements come from the border1Xaml template and are found by name
                // inside each panel.
                TextBlock team = Common.GetChildObject<TextBlock>(border, "tb_team");
                TextBlock size = Common.GetChildObject<TextBlock>(border, "tb_size");
                TextBlock Add = Common.GetChildObject<TextBlock>(border, "tb_add_score");
                TextBlock Sub = Common.GetChildObject<TextBlock>(border, "tb_sub_score");
                TextBlock tbDetailId = Common.GetChildObject<TextBlock>(border, "tb_detail1");
                ProgressBar pro = Common.GetChildObject<ProgressBar>(border, "pro_add");
                ProgressBar pro2 = Common.GetChildObject<ProgressBar>(border, "pro_sub");
                // Takes the first row with this detail id. Its name and totalScore stand for the
                // whole group slot.
                var detail = groupDetails.Find(c => c.id.ToString().Equals(item.Key.ToString()));
                // An unnamed slot gets an ordinal label from its position, so the third panel is
                // labelled as group 3.
                team.Text = string.IsNullOrEmpty(detail.groupDetailName)?"第" + (panelIndex + 1) + "组" : detail.groupDetailName;
                size.Text = "组员:" + item.Value + "人";
                // The detail id is stored in the panel so border1_MouseLeftButtonDown can read it
                // back.
                tbDetailId.Text = item.Key;
                panelIndex++;
                if (groupScores != null && groupScores.Count > 0 )
                {
                    // assessmentType 1 entries fill the plus side. Only the first match is used.
                    var plusScores = groupScores.FindAll((c) => c.groupDetailId.ToString().Equals(item.Key) && c.assessmentType== 1);
                    int max = 0;
                    if (plusScores != null && plusScores.Count > 0)
                    {
                        // groupDetails is replaced on every load, so totalScore is accumulated
                        // onto a fresh row each time.
                        detail.totalScore += plusScores[0].score.Value;
                        Add.Text = plusScores[0].score.ToString();
                        max += plusScores[0].score.Value;
                        pro.Value = plusScores[0].score.Value;
                    }
                    else
                    {
                        Add.Text = "0";
                        pro.Value = 0;
                    }
                    // assessmentType 0 entries fill the minus side. Their score is negated for the
                    // bar, so it is handled as a stored negative.
                    var minusScores = groupScores.FindAll((c) => c.groupDetailId.ToString().Equals(item.Key) && c.assessmentType== 0);
                    if(minusScores != null && minusScores.Count > 0)
                    {
                        Sub.Text = minusScores[0].score.ToString();
                        // Example: plus 8 and minus -3 give max = 8 + 3 = 11, bars of 8 and 3,
                        // both with Maximum 11, and totalScore raised by 8 + (-3) = 5.
                        max += minusScores[0].score.Value * -1;
                        detail.totalScore += minusScores[0].score.Value;
                        pro2.Value = minusScores[0].score.Value * -1;
                    }
                    else
                    {
                        Sub.Text = "0";
                        // The negative margin shifts the plain "0" to line up where a signed value
                        // would sit.
                        Sub.Margin = new Thickness(-14, 0, 0, 0);
                        pro2.Value = 0;
                    }
                    // When both sides are 0 the bars keep the Maximum they got from the template.
                    if (max > 0)
                    {
                        pro.Maximum = max;
                        pro2.Maximum = max;
                    }
                }
                else
                {
                    // With no score data at all, both sides show 0 on bars scaled to 20.
                    Add.Text = "0";
                    Sub.Text = "0";
                    Sub.Margin = new Thickness(-14, 0, 0, 0);
                    pro.Value = 0;
                    pro.Maximum = 20;
                    pro2.Value = 0;
                    pro2.Maximum = 20;
                }
            }
        }

        /// <summary>
        /// Adds one card from card1Xaml for each entry that has both classId and subjectClassId,
        /// skipping the rest. The cards are only added here and not filled in.
        /// </summary>
        private void LoadClass(List<ClassTeacher> list)
        {
            wp1.Children.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].classId.HasValue || !list[i].subjectClassId.HasValue)
                {
                    continue;
                }
                StringReader stringReader = new StringReader(card1Xaml);
                XmlReader xmlReader = XmlReader.Create(stringReader);
                UIElement panel = (UIElement)XamlReader.Load(xmlReader);
                wp1.Children.Add(panel);
            }
        }

        /// <summary>
        /// Opens the Group dialog modally with the current student list, owned by the first
        /// MainWindow in the application's window list.
        /// </summary>
        private void btn_group_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("点击快速分组按钮");
            Group group = new Group();
            group.stuList = stuList;
            MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            group.Owner = mainWindow;
            group.ShowDialog();
        }

        /// <summary>
        /// Before opening Group_Detail, copies each matched student's avatar into img on the member
        /// rows, so the dialog receives rows that carry pictures.
        /// </summary>
        private void border1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            TextBlock tbDetailId = Common.GetChildObject<TextBlock>(border, "tb_detail1");
            App.stringbuilder.AppendLine("点击" + tbDetailId.Text);

            foreach (var item in groupDetails)
            {
                if (!item.studentId.HasValue) continue;
                var student = stuList.Find(c => c.studentId.ToString().Equals(item.studentId.ToString()));
                if (student != null)
                {
                    item.img = student.avatar;
                        
                }
            }

            // The main window is disabled, then the overlay is shown modelessly at the main
            // window's top-left corner. Group_Detail is shown modally on top of it.
            this.IsEnabled = false;
            Group_Detail group_Detail = new Group_Detail(tbDetailId.Text, groupDetails);
            MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            Backgroud_Window menuWindow = new Backgroud_Window();
            menuWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            menuWindow.Owner = mainWindow;
            menuWindow.Top = mainWindow.Top;
            menuWindow.Left = mainWindow.Left;
            menuWindow.ShowInTaskbar = false;
            menuWindow.Show();
            group_Detail.Owner = mainWindow;
            group_Detail.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            group_Detail.ShowDialog();
        }


        /// <summary>
        /// Hides the window instead of minimizing it, unlike btn4_Click. quash is collapsed and
        /// canel_Click runs first.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            quash.Visibility = Visibility.Collapsed;
            canel_Click(null, null);
            App.stringbuilder.AppendLine("点击最小化按钮");
            this.Hide();

        }

        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("点击最小化按钮");
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Opens Login before closing this window. Closing raises Closed, which LayWindow_Closed
        /// handles.
        /// </summary>
        public void StackPanel_MouseLeftButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            quash.Visibility = Visibility.Collapsed;
            App.stringbuilder.AppendLine("点击退出登录按钮");
            Login login = new Login();
            login.Show();
            this.Close();
        }

        /// <summary>
        /// Same as the logout above, but Login is focused and made topmost before this window
        /// closes.
        /// </summary>
        private void btn5_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("点击退出登录按钮");
            Login login = new Login();
            login.Show();
            login.Focus();//获取焦点
            login.Topmost = true;//设置窗口置顶
            this.Close();
        }

        /// <summary>
        /// The tray icon and its Icon are disposed and the field cleared. A memory flush is queued
        /// on the dispatcher, then bi and any open Assistant window are closed.
        /// </summary>
        private void LayWindow_Closed(object sender, EventArgs e)
        {
            _notifyIcon.Icon.Dispose();
            _notifyIcon.Dispose();
            _notifyIcon = null;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                GlobalAll.FlushMemory();
            }));
            bi.Close();

            var assis = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Assistant) as Assistant;
            if(assis != null)
                assis.Close();
        }

        /// <summary>
        /// Opens Group_Change for the loaded groupDetails with a zero id, an empty student
        /// collection and false. This window is disabled while the overlay and the dialog are up.
        /// </summary>
        private void change_group_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("点击右键微调分组菜单");
            this.IsEnabled = false;
            Group_Change group_Detail = new Group_Change(0, new ObservableCollection<Student>(),false, groupDetails);
            Backgroud_Window menuWindow = new Backgroud_Window();
            menuWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            menuWindow.Owner = this;
            menuWindow.Top = this.Top;
            menuWindow.Left = this.Left;
            menuWindow.ShowInTaskbar = false;
            menuWindow.Show();
            group_Detail.Owner = this;
            group_Detail.Top = this.Top;
            group_Detail.Left = this.Left;
            group_Detail.ShowDialog();
        }

        /// <summary>
        /// Same dialog as change_group_Click, but this window stays enabled and the overlay is not
        /// moved to this window's position.
        /// </summary>
        private void btn_set_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("点击右键微调分组菜单");
            Group_Change group_Detail = new Group_Change(0, new ObservableCollection<Student>(), false, groupDetails);
            Backgroud_Window menuWindow = new Backgroud_Window();
            menuWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            menuWindow.Owner = this;
            menuWindow.ShowInTaskbar = false;
            menuWindow.Show();
            group_Detail.Owner = this;
            group_Detail.Top = this.Top;
            group_Detail.Left = this.Left;
            group_Detail.ShowDialog();
        }

        /// <summary>
        /// Touch handlers forward with null arguments. For button2 a null e means the board always
        /// reloads.
        /// </summary>
        private void button1_TouchDown(object sender, TouchEventArgs e)
        {
            button1_Click(null,null);
        }

        private void button2_TouchDown(object sender, TouchEventArgs e)
        {
            button2_Click(null, null);
        }

        private void btn_group_TouchDown(object sender, TouchEventArgs e)
        {
            btn_group_Click(null, null);
        }

        private void btn_set_TouchDown(object sender, TouchEventArgs e)
        {
            btn_set_Click(null, null);
        }

        /// <summary>
        /// One-shot handler: the timer stops and unhooks itself first, so it fires only once.
        /// </summary>
        public void Timer_Elapsed(object sender, EventArgs e)
        {
            DispatcherTimer dispatcherTimer = (DispatcherTimer)sender;
            dispatcherTimer.Stop();
            dispatcherTimer.Tick -= Timer_Elapsed;
            //启动时监视gif是否有实例化，如果有结束
            if (App.Dic.ContainsKey("Fx"))
            {
                // The effect window registered under "Fx" in App.Dic is closed through its own
                // Dispatcher.
                FX fX = App.Dic["Fx"] as FX;
                fX.Dispatcher.Invoke(new Action(() => fX.Close()));
            }
            //如果坐下实例化了，说明加分了
            Glory gry = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
            // A ScoreWindow is closed only when a Glory window is also open.
            if (gry != null)
            {
                ScoreWindow scoreWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is ScoreWindow) as ScoreWindow;
                if (scoreWindow != null)
                    scoreWindow.Close();
            }

            if (this.gifImage != null)
            {
                gifImage.StopAnimate();
            }
            //示加分弹出框有没有，就是加分分数动画出现了吗，有的话延迟关闭属性，给动画留时
            Backgroud_Window backgroundWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Backgroud_Window) as Backgroud_Window;
            // The overlay is closed only when no Group_Detail is open, so an overlay that backs
            // the detail dialog stays in place.
            if (backgroundWindow != null)
            {
                var groupDetailWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Group_Detail) as Group_Detail;
                if (groupDetailWindow == null)
                {
                    backgroundWindow.Close();
                }


            }
        }

        /// <summary>
        /// Schedules Timer_Elapsed once after 1.5 seconds to close the effect windows.
        /// </summary>
        public void startCloseFX()
        {
            // 创建一个Timer对象
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            // 设置定时器的时间间隔为1.5秒
            dispatcherTimer.Interval = System.TimeSpan.FromSeconds(1.5);
            // 指定定时器的事件处理程序为Timer_Elapsed
            dispatcherTimer.Tick += Timer_Elapsed;
            // 启动定时器
            dispatcherTimer.Start();
            return;
        }

        public void startAnimation()
        {
            // Creates a fresh empty storyboard. Timer_Tick runs once after one second and begins
            // it if it is still set.
            storyboard = new Storyboard();
            // 创建一个Timer对象
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            // 设置定时器的时间间隔为1秒
            dispatcherTimer.Interval = System.TimeSpan.FromSeconds(1.0);
            // 指定定时器的事件处理程序为Timer_Tick
            dispatcherTimer.Tick += Timer_Tick;
            // 启动定时器
            dispatcherTimer.Start();
            return;
        }

        /// <summary>
        /// Plays the add sound after a 0.05 second delay, through the one-shot Timer_Tick2.
        /// </summary>
        public void startVoice()
        {
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = System.TimeSpan.FromSeconds(0.05);
            dispatcherTimer.Tick += Timer_Tick2;
            dispatcherTimer.Start();
            return;
        }

        private void Timer_Tick2(object sender, EventArgs e) 
        {
            // The relative path is opened again on every call.
            player.Open(new System.Uri("music/add.mp3", System.UriKind.RelativeOrAbsolute));
            player.Play();
            //关闭定时器释放资源
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= Timer_Tick2;
        }

        // 当Timer经过一个时间间隔后，执行的代码
        public void Timer_Tick(object sender, EventArgs e)
        {
            // The score step runs before the animation decision below.
            AddScore();
            //加分后的动图
            if (showAni == true)
            {
                // When showAni is true, the images are shown and the storyboard started, queued on
                // the dispatcher. When it is false, the prepared animation is discarded.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    VisibleImg();
                    if(storyboard != null)
                        storyboard.Begin();
                }));
            }
            else
            {
                this.storyboard = null;
                images = new List<UIElement>();
            }
            // Resetting showAni means a false value skips the animation for one tick only.
            showAni = true;
            //關闭定時器
            DispatcherTimer timer = (DispatcherTimer)sender;
            // Closing the player ends any sound started by startVoice.
            player.Close();
            timer.Stop();
            timer.Tick -= Timer_Tick;
        }

        /// <summary>
        /// Sets is_add_score. With showAni false, it reloads the group board only if
        /// is_add_group_score is set. Otherwise it calls LeftTop_MouseDown with a grid named
        /// "show".
        /// </summary>
        private void AddScore() 
        {
            is_add_score = true;

            Grid grid = new Grid();

            if (!showAni)
            {
                if (is_add_group_score == false)
                    return;
                // A ClassGroup sender keeps quash visible, and the null e forces button2_Click to
                // fetch the data again.
                button2_Click(new ClassGroup(), null);
                //更新小组榜
                return;
            }
            grid.Name = "show";
            LeftTop_MouseDown(grid, null);
        }

        /// <summary>
        /// Toggles the letter search. Content null means open. Open and close must alternate,
        /// because each open appends a column to grid_3 and each close removes the last one.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                is_click_search = true;
                if (this.button3.Content != null)
                {
                    this.button3.Content = null;
                    ColumnDefinition columnDefinition = new ColumnDefinition();
                    ColumnDefinition columnDefinition2 = new ColumnDefinition();
                    // Search column width: on a big screen 220 with a vertical scrollbar or 245
                    // without, otherwise 182 with or 158 without.
                    if(is_big_screen)
                    {
                        if(scr_search.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                        {
                            columnDefinition.Width = new GridLength(220);
                            columnDefinition2.Width = new GridLength(220);
                        }
                        else
                        {
                            columnDefinition.Width = new GridLength(245);
                            columnDefinition2.Width = new GridLength(245);
                        }
                            
                    }
                    else
                    {
                        if (scr_search.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                        {
                            columnDefinition.Width = new GridLength(182);
                            columnDefinition2.Width = new GridLength(182);
                        }
                        else
                        {
                            columnDefinition.Width = new GridLength(158);
                            columnDefinition2.Width = new GridLength(158);
                        }
                    }
                    // Makes every student visible again and resets the filter buttons before the
                    // search column appears.
                    ShowAll();
                    // The last column of grid_main takes the chosen width. The matching column is
                    // appended to grid_3.
                    var columnDefinition3 = grid_main.ColumnDefinitions[grid_main.ColumnDefinitions.Count - 1];
                    // 直接更新列的宽度
                    columnDefinition3.Width = columnDefinition.Width;
                    grid_3.ColumnDefinitions.Add(columnDefinition2);
                    button3.Width = 55;
                    BrushConverter brushConverter = new BrushConverter();
                    button3.Background = (Brush)brushConverter.ConvertFrom("#00E8B6");
                    // "search" is a part of button3's template, so the template must already be
                    // applied.
                    Image search = (Image)button3.Template.FindName("search", button3);
                    // 创建一个新的BitmapImage对象
                    BitmapImage bitmap = new BitmapImage();
                    bitmap = new BitmapImage(new System.Uri("image/search2.png", UriKind.Relative));
                    // 将Image控件的Source设置为BitmapImage对象
                    search.Source = bitmap;
                    search.Width = 40;
                    search.Height = 30;

                }
                else
                {
                    // Restoring Content marks the search as closed. The last grid_main column is
                    // zeroed and the appended grid_3 column removed.
                    button3.Content = "查找学生";
                    // 获取New列的列定义
                    var columnDefinition2 = grid_main.ColumnDefinitions[grid_main.ColumnDefinitions.Count - 1];
                    // 将New列的长度设置为0
                    columnDefinition2.Width = new GridLength(0);
                    // 将列定义从内容设置为栅格的数据集合中
                    grid_3.ColumnDefinitions.RemoveAt(grid_3.ColumnDefinitions.Count - 1);
                    // Reloads the full student list after closing the search.
                    LoadStu(stuList, true);
                    button3.Width = 100;
                    BrushConverter brushConverter = new BrushConverter();
                    button3.Background = (Brush)brushConverter.ConvertFrom("#FFFFFF");
                    Image search = (Image)button3.Template.FindName("search", button3);
                    // 创建一个新的BitmapImage对象
                    BitmapImage bitmap = new BitmapImage();
                    bitmap = new BitmapImage(new System.Uri("image/search.png", UriKind.Relative));
                    // 将Image控件的Source设置为BitmapImage对象
                    search.Source = bitmap;
                    search.Width = 16;
                    search.Height = 16;
                }
            }));

        }

        /// <summary>
        /// The icon at the head of the open letter index closes it, as button3 does.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            button3_Click(null, null);
        }

        /// <summary>
        /// Highlights btn_all and shows every student Grid, with a right margin of 30 on big
        /// screens or 10 otherwise.
        /// </summary>
        private void ShowAll()
        {
            BrushConverter brushConverter = new BrushConverter();
            btn_all.Background = (Brush)brushConverter.ConvertFrom("#0bc99d");
            btn_all.Foreground = (Brush)brushConverter.ConvertFrom("#FFFFFF");
            foreach(var item in stu_Panel.Children)
            {
                Grid grid = item as Grid;
                grid.Visibility  = Visibility.Visible;
                if(is_big_screen)
                {
                    grid.Margin = new Thickness(0, 0, 30, 0);
                }
                else
                {
                    grid.Margin = new Thickness(0, 0, 10, 0);
                }
                
            }

            // In each WrapPanel of sp2, the first button is highlighted and all the others are
            // reset to white.
            foreach (var item in sp2.Children)
            {
                WrapPanel wp = item as WrapPanel;
                int i = 0;
                foreach (var item2 in wp.Children)
                {
                    Button btn = item2 as Button;
                    if (i == 0)
                    {
                        btn.Background = (Brush)brushConverter.ConvertFrom("#E5FFFA");
                        btn.Foreground = (Brush)brushConverter.ConvertFrom("#00E8B6");
                    }
                    else
                    {
                        btn.Background = Brushes.White;
                        btn.Foreground = (Brush)brushConverter.ConvertFrom("#000000");
                    }
                    i++;
                }
            }

        }
    }
}
