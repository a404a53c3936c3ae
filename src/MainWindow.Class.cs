/*
 * Runs the main window's tray icon and the class view. Picking a class card reads its ids and name
 * into fields, then ShowClassDetail fetches the roster and score totals through two blocking HTTP
 * requests while a loading dialog runs on its own thread. The new totals are compared with those
 * kept from the last load, so only students whose totals changed are redrawn, unless the roster
 * itself changed. LoadSearch turns the roster into letter and first-character buttons, and every
 * one of them routes to Button1_Click, which filters the student panels in stu_Panel. The fields
 * class_id, subject_id, stuList, changePersonalScores and changeList carry state from one load to
 * the next.
 */
using LayuiWPFStyle;
using Newtonsoft.Json;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Panel = System.Windows.Controls.Panel;

namespace RJ_Academic_Situation
{
    public partial class MainWindow : LayWindow
    {
        /// <summary>
        /// Creates the tray icon, labelled with the window title and using the executable's own
        /// icon. Its menu has Open, which calls Show, and Exit, which calls Close. Call this only
        /// once, because each call replaces _notifyIcon with a new icon.
        /// </summary>
        private void InitialTray()
        {
            _notifyIcon = new System.Windows.Forms.NotifyIcon();
            _notifyIcon.Text = "互动课堂";
            _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            _notifyIcon.Visible = true;

            System.Windows.Forms.MenuItem openItem = new System.Windows.Forms.MenuItem("打开");
            openItem.Click += new EventHandler(Show);

            System.Windows.Forms.MenuItem exitItem = new System.Windows.Forms.MenuItem("退出");
            exitItem.Click += new EventHandler(Close);

            System.Windows.Forms.MenuItem[] menuItems = new System.Windows.Forms.MenuItem[] { openItem, exitItem };
            _notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(menuItems);
            _notifyIcon.MouseDoubleClick += delegate (object sender, System.Windows.Forms.MouseEventArgs e)//托盘图标的双击事件
            {
                // Only a left double-click restores the window; other buttons do nothing.
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                    Show(sender, e);
            };
        }
        /// <summary>
        /// Restores the window from the tray. ShowInTaskbar is set to false here as well, so even a
        /// restored window gets no taskbar button and is reached through the tray icon.
        /// </summary>
        private void Show(object sender, EventArgs e)
        {
            this.Show();
            this.WindowState = WindowState.Normal;
            this.ShowInTaskbar = false;
            this.Activate();//激活窗体并给予它焦点
        }
        private void Hide(object sender, EventArgs e)
        {
            this.ShowInTaskbar = false;
            this.Visibility = System.Windows.Visibility.Hidden;  //隐藏窗体
        }
        /// <summary>
        /// Shuts down the whole WPF application, not just this window, so the tray Exit item ends
        /// every open window.
        /// </summary>
        private void Close(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// On every state change, bi is made topmost. When the main window is minimised, every
        /// other open window is hidden except MainWindow and ButtonImage. The hidden windows are
        /// given ShowInTaskbar = true, except Assistant windows.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            bi.Topmost = true;
            if (WindowState == WindowState.Minimized)
            {
                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    if (window.GetType() != typeof(MainWindow) && window.GetType() != typeof(ButtonImage))
                    {
                        window.Hide();

                        if (window.GetType() != typeof(Assistant))
                        {
                            window.ShowInTaskbar = true;
                        }
                    }
                }
            }
            else
            {
            }
        }
        /// <summary>
        /// Handles a click on a class card, or on the grid named "show". The work is queued through
        /// BeginInvoke rather than run inside the mouse event. It first resets the top bar: column
        /// 6 becomes 60 wide, the tool buttons are made visible, button1 is highlighted and group1
        /// is collapsed. After that it loads the chosen class, and at the end it sets is_click.
        /// </summary>
        public void LeftTop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                button2.Foreground = new SolidColorBrush(Colors.Black);
                tab.ColumnDefinitions[6].Width = new System.Windows.GridLength(60);
                Grid grid = sender as Grid;

                other.Width = 180;

                lottery.Visibility = Visibility.Visible;
                glory.Visibility = Visibility.Visible;
                clock.Visibility = Visibility.Visible;
                button3.Visibility = Visibility.Visible;
                assistant.Visibility = Visibility.Visible;
                share.Visibility = Visibility.Visible;
                multi.Visibility = Visibility.Visible;
                gift.Visibility = Visibility.Visible;


                BrushConverter brushConverter = new BrushConverter();
                button1.Background = (Brush)brushConverter.ConvertFrom("#00E8B6");
                button2.Background = new SolidColorBrush(Colors.White);
                scr.Visibility = Visibility.Visible;
                grid_main.Visibility = Visibility.Visible;
                group1.Visibility = Visibility.Collapsed;

                // If the sender is not a Grid, no class is loaded; the bar is still reset,
                // exceptList is cleared and is_click is set.
                if (grid != null)
                {
                    // The "show" grid reloads the class already held in class_id and subject_id
                    // and returns early, so exceptList is not reset on this path.
                    if (grid.Name.Equals("show"))
                    {
                        ShowClassDetail();
                        is_click = true;
                        return;
                    }

                    // The loading dialog runs on its own STA thread with its own dispatcher, so it
                    // keeps drawing while this UI thread blocks on the requests in
                    // ShowClassDetail. It is stored in App.Dic["loading"] so that code can close
                    // it later through the dialog's Dispatcher; the UI thread waits until it is
                    // stored, so requests that end at once still find it to close.
                    ManualResetEventSlim stored = new ManualResetEventSlim();
                    Thread newWindowThread = new Thread(new ThreadStart(() =>
                    {
                        Loading loading = new Loading();
                        App.Dic["loading"] = loading;
                        stored.Set();
                        loading.ShowDialog();
                    }));

                    newWindowThread.SetApartmentState(ApartmentState.STA);
                    newWindowThread.Start();
                    // Blocks until the dialog thread has stored the Loading instance in App.Dic,
                    // so a failure in ShowClassDetail can already find it and close it.
                    stored.Wait();

                    TextBlock tbStu = Common.GetChildObject<TextBlock>(grid, "tbStu");
                    TextBlock tbName1 = Common.GetChildObject<TextBlock>(grid, "tbName1");
                    // The card's hidden TextBlocks carry the request parameters: tbName1 holds the
                    // class id, tbName3 the subject id, tbName4 the value for HttpRequest.token2,
                    // and tbStu the student count shown in brackets.
                    class_id = tbName1.Text;
                    TextBlock tbName2 = Common.GetChildObject<TextBlock>(grid, "tbName2");
                    className.Text = tbName2.Text + "(" + tbStu.Text + ")";

                    // The short class name runs up to and includes the first "班". For example,
                    // "高一3班数学" gives "高一3班". If "班" is missing or is the first character, the cut
                    // is made at "部" instead.
                    if (tbName2.Text.IndexOf("班") > 0)
                    {
                        selectedclassName = tbName2.Text.Substring(0, tbName2.Text.IndexOf("班") + 1);
                    }
                    else
                    {
                        // If "部" is missing too, IndexOf returns -1, so the length becomes 0 and
                        // selectedclassName is an empty string.
                        selectedclassName = tbName2.Text.Substring(0, tbName2.Text.IndexOf("部") + 1);
                    }
                    App.stringbuilder.AppendLine("选择班级  " + className.Text);

                    TextBlock tbName3 = Common.GetChildObject<TextBlock>(grid, "tbName3");
                    TextBlock tbName4 = Common.GetChildObject<TextBlock>(grid, "tbName4");
                    // This is set before ShowClassDetail runs, so the card's value is in place
                    // when the requests for this class are made.
                    HttpRequest.token2 = tbName4.Text;
                    Image image = Common.GetChildObject<Image>(grid, "img_grade");
                    string imageSource = image.Source.ToString();
                    // imgpath keeps only the part of the grade image's URI from "/grade" onward,
                    // dropping any scheme or assembly prefix.
                    imgpath = imageSource.Substring(imageSource.IndexOf("/grade"));
                    subject_id = tbName3.Text;
                    // The gift records counted off the totals are the new class's own.
                    giftRecords = null;
                    ShowClassDetail();
                }
                // The student exclusion list starts empty after each class change.
                exceptList = new List<Student>();
                is_click = true;
            }));
        }

        /// <summary>
        /// Loads the roster for class_id, then the score totals for class_id and subject_id,
        /// blocking the UI thread until both replies arrive. With the same roster and some totals,
        /// it redraws only the students whose totals differ from the previous load. Otherwise it
        /// rebuilds every student panel. On every path that reaches a reply, or on an exception, it
        /// closes the loading dialog.
        /// </summary>
        private void ShowClassDetail()
        {
            List<PersonalScore> scores = new List<PersonalScore>();
            double height = this.Height - 180;

            grid_first1.Visibility = Visibility.Collapsed;
            grid_first2.Visibility = Visibility.Visible;
            scr.Visibility = Visibility.Visible;
            grid_main.Visibility = Visibility.Visible;
            this.back.Height = new System.Windows.GridLength(60);
            BrushConverter brushConverter = new BrushConverter();
            mainGrid.Background = (Brush)brushConverter.ConvertFrom("#FFFFFF");

            Dictionary<string, string> dicstu = new Dictionary<string, string>();
            dicstu.Add("classId", class_id);
            string url2 = "schoolApp/v1/api-infoGather/term/termToStudentsByClassId";
            ResponseModel<List<Student>> modelStudent = new ResponseModel<List<Student>>();
            try
            {
                // Task.Run runs the async request on the thread pool, so blocking on .Result does
                // not wait on a continuation that needs this same UI thread.
                modelStudent = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<Student>>>(url2, dicstu)).Result;
            }
            catch (Exception ex)
            {
                GlobalAll.HandleException(ex);
                MessageBox.Show("加载数据失败,请重试!");
                if (App.Dic.ContainsKey("loading"))
                {
                    Loading loading2 = App.Dic["loading"] as Loading;
                    if (loading2 != null)
                    {
                        loading2.Dispatcher.Invoke(new Action(() => loading2.Close()));
                        App.Dic.Remove("loading");
                    }
                }
                return;
            }
            // A reply with a failing status comes back as null and is treated as one with no data.
            List<Student> students = modelStudent?.Data;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", class_id);
            dic.Add("subjectId", subject_id);
            // The time range is sent only when startTime is set; endTime is then sent along with
            // it, whatever its value.
            if (!string.IsNullOrEmpty(startTime))
            {
                dic.Add("startTime", startTime);
                dic.Add("endTime", endTime);
            }
            try
            {
                string url = "schoolApp/v1/hdkt_pc/getSumByIdentityId";
                ResponseModel<List<PersonalScore>> model = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<PersonalScore>>>(url, dic)).Result;
                // personalScoresAll holds the totals from the latest load and is compared below
                // with changePersonalScores, the totals from the previous load.
                personalScoresAll = model.Data;

                // With no student list the loading dialog is closed before returning, as at the end.
                if (students == null)
                {
                    Loading loading1 = App.Dic.ContainsKey("loading") ? App.Dic["loading"] as Loading : null;
                    loading1?.Dispatcher.Invoke(new Action(() => loading1.Close()));
                    return;
                }
                totalCount = students.Count;
                selectedCount = 0;
                // The search bar is rebuilt later through the dispatcher, after this method has
                // returned.
                this.Dispatcher.BeginInvoke(new Action(() => { LoadSearch(students); }));
                // This runs only for the first class loaded. Avatars already used by students
                // (their path minus the first character) are moved to the end of bigImgList. For
                // example, with [a, b, c] and one student whose avatar is "/b", chosenAvatar
                // becomes [b] and bigImgList becomes [a, c, b].
                if (first_time)
                {
                    LoadImg();
                    foreach (var student in students)
                    {
                        if (!string.IsNullOrEmpty(student.avatar))
                        {
                            chosenAvatar.Add(student.avatar.Substring(1));
                            bigImgList.Remove(student.avatar.Substring(1));
                        }
                    }
                    bigImgList.AddRange(chosenAvatar);
                    first_time = false;
                }

                // Same roster means every student in stuList is in the new list and the counts
                // match. In that case, and only if any totals came back, just the changed students
                // are redrawn.
                if (stuList.All(students.Contains) && stuList.Count == students.Count && personalScoresAll.Count > 0)
                {
                    students = students.OrderBy(c => c.stuNo).ToList();
                    // The difference is taken from the longer list against the shorter. For
                    // example, with 30 old totals and 31 new ones, scores holds the new entries
                    // that Except finds no equal for in the old list.
                    if (personalScoresAll.Count >= changePersonalScores.Count)
                    {
                        scores = personalScoresAll.Except(changePersonalScores).ToList();
                    }
                    else
                    {
                        scores = changePersonalScores.Except(personalScoresAll).ToList();
                    }

                    if (scores != null && scores.Count > 0)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => { updateScore(scores); }));
                    }
                    if (scores.Count < 1)
                    {
                        changeList = new List<Student>();
                    }
                    else
                    {
                        // changeList holds the students whose studentId matches an identityId in
                        // scores, ordered by stuNo like the roster.
                        changeList = students.FindAll(c =>
                        {
                            PersonalScore p = scores.Find(s => s.identityId.ToString().Equals(c.studentId.ToString()));
                            if (p != null)
                            {
                                return true;
                            }
                            else
                                return false;
                        });
                        changeList = changeList.OrderBy(c => c.stuNo).ToList();
                    }
                    // These totals become the baseline for the next comparison, even when nothing
                    // changed.
                    changePersonalScores = personalScoresAll;
                    if (changeList != null && changeList.Count > 0)
                    {
                        LoadStu(stuList, false);
                        ShowAvatar(changeList);
                        DoEvents();
                    }
                }
                else
                {
                    // A new or changed roster clears every student panel, resets both baselines,
                    // and draws all students as changed.
                    students = students.OrderBy(c => c.stuNo).ToList();
                    stu_Panel.Children.Clear();
                    changePersonalScores = personalScoresAll;
                    stuList = students;
                    changeList = stuList;
                    LoadStu(stuList, false);
                    ShowAvatar(changeList);
                    DoEvents();
                }
                // The entry is removed after closing, so a later load does not find a closed
                // dialog in App.Dic.
                if (App.Dic.ContainsKey("loading"))
                {
                    Loading loading2 = App.Dic["loading"] as Loading;
                    if (loading2 != null)
                    {
                        loading2.Dispatcher.Invoke(new Action(() => loading2.Close()));
                        App.Dic.Remove("loading");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the scores request or in drawing shows the same message and closes
                // the dialog, as the roster failure does.
                GlobalAll.HandleException(ex);
                MessageBox.Show("加载数据失败,请重试!");
                if (App.Dic.ContainsKey("loading"))
                {
                    Loading loading2 = App.Dic["loading"] as Loading;
                    if (loading2 != null)
                    {
                        loading2.Dispatcher.Invoke(new Action(() => loading2.Close()));
                        App.Dic.Remove("loading");
                    }
                }
            }
        }

        /// <summary>
        /// The test is whether any Glory window is open. If one is, the window refreshed and
        /// brought to the front is the one held in the gloryWindow field, and updateStudent is
        /// called with null.
        /// </summary>
        private void updateScore(List<PersonalScore> scores)
        {
            Window openGlory = System.Windows.Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
            if (openGlory != null)
            {
                gloryWindow.updateStudent(null);
                gloryWindow.Activate();
                gloryWindow.Topmost = true;
            }
        }

        /// <summary>
        /// Builds the search bar. dicSearch maps each key letter to the set of first characters of
        /// the students' names. The key letter is the first character of
        /// PingYinHelper.GetFirstSpell for the name. Because the values are HashSets, two students
        /// whose names start with the same character add one button, not two.
        /// </summary>
        private void LoadSearch(List<Student> list)
        {
            dicSearch = new Dictionary<string, HashSet<string>>();
            foreach (Student student in list)
            {
                string letter = PingYinHelper.GetFirstSpell(student.userName)[0].ToString();
                if (dicSearch.ContainsKey(letter))
                {
                    dicSearch[letter].Add(student.userName.Substring(0, 1));
                }
                else
                {
                    HashSet<string> firstChars = new HashSet<string>();
                    firstChars.Add(student.userName.Substring(0, 1));
                    dicSearch.Add(letter, firstChars);
                }
            }

            // Keys are sorted, so the letter groups appear in ascending order in sp2.
            sp2.Children.Clear();
            List<string> keys = dicSearch.Keys.ToList();
            keys.Sort();
            string buttonXaml;
            if (is_big_screen)
            {
                buttonXaml = searchButton2Xaml;
            }
            else
            {
                buttonXaml = searchButtonXaml;
            }
            // btn_search's own margin places it in the main bar and would leave its copies no
            // width, so on a screen that is not big the copies take none.
            Thickness margin = is_big_screen ? btn_search2.Margin : new Thickness(0);

            foreach (string key in keys)
            {
                BrushConverter brushConverter = new BrushConverter();
                HashSet<string> value = dicSearch[key];
                WrapPanel wrapPanel = new WrapPanel();
                wrapPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                int index = 0;
                foreach (string item in value)
                {
                    // Each group's first pass adds the key button, styled light green, before its
                    // character buttons; a HashSet here always holds at least one name, so every
                    // key gets exactly one.
                    if (index == 0)
                    {
                        StringReader stringReader = new StringReader(buttonXaml);
                        XmlReader xmlReader = XmlReader.Create(stringReader);
                        UIElement container = (UIElement)XamlReader.Load(xmlReader);
                        Button btn = container as Button;
                        btn.Margin = margin;
                        btn.Content = key;
                        btn.Background = (Brush)brushConverter.ConvertFrom("#E5FFFA");
                        btn.Foreground = (Brush)brushConverter.ConvertFrom("#00E8B6 ");
                        btn.Click += new RoutedEventHandler(Button1_Click);
                        // On a big screen, btn_all copies the key button's template and size. This
                        // repeats for every key with the same result.
                        if (is_big_screen)
                        {
                            btn_all.Template = btn.Template;
                            g_search.RowDefinitions[0].Height = new GridLength(50);
                            btn_all.Width = 80;
                            btn_all.Height = 50;
                            btn_all.Content = "全部";
                            btn_all.ApplyTemplate();
                        }
                        wrapPanel.Children.Add(btn);
                    }
                    index++;

                    // Each button is parsed again from the XAML string, because one element can be
                    // the child of only one panel.
                    StringReader stringReader2 = new StringReader(buttonXaml);
                    XmlReader xmlReader2 = XmlReader.Create(stringReader2);
                    UIElement container2 = (UIElement)XamlReader.Load(xmlReader2);
                    Button button = container2 as Button;
                    button.Content = item;
                    button.Click += new RoutedEventHandler(Button1_Click);
                    // index is already incremented here, so the first character has index 1 and
                    // gets the plain margin, while the second has index 2, (2 + 1) % 3 == 0, and
                    // gets a 10-unit bottom margin. Counting the key button, every third button in
                    // a group gets that bottom margin.
                    button.Margin = (index + 1) % 3 == 0 ? new Thickness(0, 0, 0, 10) : margin;
                    button.Background = (Brush)brushConverter.ConvertFrom("#FFFFFF");
                    button.Foreground = (Brush)brushConverter.ConvertFrom("#000000 ");
                    wrapPanel.Children.Add(button);
                }
                this.sp2.Children.Add(wrapPanel);
            }
        }
        /// <summary>
        /// Handles every search button. "全部" calls ShowAll. Any other button filters stu_Panel to
        /// the students whose name matches its content, then marks the clicked button as selected
        /// among sp2's buttons.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            BrushConverter brushConverter = new BrushConverter();
            Button button = (Button)sender;
            if (button.Content.Equals("全部"))
            {
                ShowAll();
            }
            else
            {
                btn_all.Background = (Brush)brushConverter.ConvertFrom("#FFFFFF");
                btn_all.Foreground = (Brush)brushConverter.ConvertFrom("#000000");

                int i = 0;
                foreach (Panel grid in stu_Panel.Children)
                {
                    Grid panel = grid as Grid;
                    // The first child of stu_Panel is always collapsed while a filter is active.
                    if (i == 0)
                    {
                        panel.Visibility = Visibility.Collapsed;
                        i++;
                    }
                    else
                    {
                        i++;
                        TextBlock tbStu;
                        // The big-screen layout names its name TextBlock name3, falling back to
                        // name4. The other layout uses name1, falling back to name2. Matching
                        // panels get the spacing of that layout.
                        if (is_big_screen)
                        {
                            tbStu = Common.GetChildObject<TextBlock>(panel, "name3");
                            if (tbStu != null)
                            {
                                // A panel matches if its name's first character equals the button
                                // text, as with a character button, or if the first letter from
                                // GetFirstSpell equals it, as with a key letter button.
                                if (tbStu.Text.Substring(0, 1).Equals(button.Content.ToString()) || PingYinHelper.GetFirstSpell(tbStu.Text)[0].ToString().Equals(button.Content.ToString()))
                                {
                                    panel.Visibility = Visibility.Visible;
                                    panel.Margin = new Thickness(0, 0, 30, 20);
                                }
                                else
                                {
                                    panel.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                TextBlock tbName = Common.GetChildObject<TextBlock>(panel, "name4");
                                if (tbName.Text.Substring(0, 1).Equals(button.Content.ToString()) || PingYinHelper.GetFirstSpell(tbName.Text)[0].ToString().Equals(button.Content.ToString()))
                                {
                                    panel.Visibility = Visibility.Visible;
                                    panel.Margin = new Thickness(0, 0, 30, 20);
                                }
                                else
                                {
                                    panel.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        else
                        {
                            tbStu = Common.GetChildObject<TextBlock>(panel, "name1");
                            if (tbStu != null)
                            {
                                if (tbStu.Text.Substring(0, 1).Equals(button.Content.ToString()) || PingYinHelper.GetFirstSpell(tbStu.Text)[0].ToString().Equals(button.Content.ToString()))
                                {
                                    panel.Visibility = Visibility.Visible;
                                    panel.Margin = new Thickness(0, 0, 10, 0);
                                }
                                else
                                {
                                    panel.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                TextBlock tbName = Common.GetChildObject<TextBlock>(panel, "name2");
                                if (tbName.Text.Substring(0, 1).Equals(button.Content.ToString()) || PingYinHelper.GetFirstSpell(tbName.Text)[0].ToString().Equals(button.Content.ToString()))
                                {
                                    panel.Visibility = Visibility.Visible;
                                    panel.Margin = new Thickness(0, 0, 10, 0);
                                }
                                else
                                {
                                    panel.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                }
            }

            // Recolours every button in sp2's WrapPanels. The clicked one gets the selected
            // colours, and the rest return to their LoadSearch colours.
            foreach (WrapPanel item in this.sp2.Children.OfType<WrapPanel>())
            {
                int index = 0;
                foreach (Button btn in item.Children.OfType<Button>())
                {
                    if (btn == button)
                    {
                        btn.Background = (Brush)brushConverter.ConvertFrom("#0bc99d");
                        btn.Foreground = (Brush)brushConverter.ConvertFrom("#FFFFFF");
                    }
                    else
                    {
                        // Position 0 in each WrapPanel is the key letter button, so it gets the
                        // light green style back; the character buttons return to white.
                        if (index == 0)
                        {
                            btn.Background = (Brush)brushConverter.ConvertFrom("#E5FFFA");
                            btn.Foreground = (Brush)brushConverter.ConvertFrom("#00E8B6");
                        }
                        else
                        {
                            btn.Background = System.Windows.Media.Brushes.White;
                            btn.Foreground = (Brush)brushConverter.ConvertFrom("#000000");
                        }
                    }
                    index++;
                }
            }
        }
    }
}
