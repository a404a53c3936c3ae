/*
 * Lets a teacher send a praise or needs-improvement assessment to one student, a list of students,
 * a whole class or a group, and posts the resulting scores to the school server. On load the
 * window fetches the assessment list and fills the good and bad panels with copies of two saved
 * XAML templates. It wires each copy's click and touch to one handler. That handler reads the
 * chosen item from hidden text blocks in the clicked grid and builds PersonalScore records. It
 * then drives one shared FX effect window kept in App.Dic["Fx"], updates an open group detail
 * panel, and posts group and personal scores with token-refresh retries. Closing restores the
 * Glory and main windows and re-enables the main window after a short timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json;
using LayuiWPFStyle;
using System.Net.Http;
using System.Net.Http.Headers;
using RJ_Academic_Situation.model;
using Control = System.Windows.Controls.Control;
using Grid = System.Windows.Controls.Grid;
using TextBox = System.Windows.Controls.TextBox;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// ScoreWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScoreWindow : LayWindow
    {
        /// <summary>
        /// Found among the application's open windows in every constructor. Most members here read
        /// or write its state, so a MainWindow must already be open.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Assessments returned by the server in LayWindow_Loaded. The click handler finds an
        /// item's image here by the id stored in the clicked grid.
        /// </summary>
        private List<Assessment> list;
        /// <summary>
        /// Content of the selected tab button. 表扬 sends clicks through the positive readers and any
        /// other value through the 待改进 readers. The parameterless constructor leaves it null until
        /// button1_Click or button2_Click sets it.
        /// </summary>
        private string tag = null;
        /// <summary>
        /// Single-student target, set only by the four-argument constructor and parsed as a long
        /// when typeName is empty.
        /// </summary>
        private string student_id;
        private string class_id;
        private string subject_id;
        public string user_name;
        /// <summary>
        /// XAML text of the positive and negative item templates. Each constructor captures it
        /// right after InitializeComponent, before LayWindow_Loaded clears the panels, and it is
        /// parsed again for every assessment to make independent copies.
        /// </summary>
        private string positiveTemplateXaml;
        private string negativeTemplateXaml;
        /// <summary>
        /// Score text, image path and assessment name of the last clicked item. When several
        /// students are scored, the values read on the first pass are kept.
        /// </summary>
        public string score;
        public string img;
        public string question;
        /// <summary>
        /// Target kind from the third constructor: 随机, 全班, a name containing 等, or any other text,
        /// which is treated as a group name. Empty or null selects the single-student path.
        /// </summary>
        private string typeName;
        /// <summary>
        /// Query value added to the score request URLs. It is chosen in the click handler and reset
        /// to null once the group request URL is built.
        /// </summary>
        private string type = null;
        /// <summary>
        /// Targets from the third constructor, cast to List&lt;Student&gt; and
        /// List&lt;GroupDetail&gt; where read. A non-null group list also sends a group score and
        /// clears the main window's showAni flag.
        /// </summary>
        private object targetStudents;
        private object targetGroups;
        private Group_Detail gd;//判断是小组内的反馈
        /// <summary>
        /// Set by the four-argument constructor. When true, the click handler also adds the score
        /// to the buttons of an open Group_Detail window.
        /// </summary>
        private bool isGroup = false;
        /// <summary>
        /// Builds the window with no target, and tag stays null here, unlike in the other
        /// constructors.
        /// </summary>
        public ScoreWindow()
        {
            InitializeComponent();
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;//主窗口 
            // Must run after InitializeComponent, because performance and bad_performance are
            // named elements it creates. XamlWriter.Save does not serialize event handlers, so
            // LayWindow_Loaded attaches them to every copy.
            positiveTemplateXaml = XamlWriter.Save(performance);
            negativeTemplateXaml = XamlWriter.Save(bad_performance);
        }
        /// <summary>
        /// Targets one student by id, and tag starts at 表扬, so the positive list is the default
        /// choice.
        /// </summary>
        public ScoreWindow(string stu_id,string class_id,string sub_id,string name,bool isGroup = false)
        {
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;//主窗口
            InitializeComponent();
            tag = "表扬";
            student_id = stu_id;
            this.class_id = class_id;
            this.subject_id = sub_id;
            this.user_name = name;
            this.isGroup = isGroup;
            positiveTemplateXaml = XamlWriter.Save(performance);
            negativeTemplateXaml = XamlWriter.Save(bad_performance);
        }
        /// <summary>
        /// Targets the list in obj, described by type_name, and optionally the groups in obj2.
        /// Passing groups clears the main window's showAni flag.
        /// </summary>
        public ScoreWindow(string type_name, object obj, object obj2 = null)
        {
           
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;//主窗口
            tag = "表扬";
            InitializeComponent();
            positiveTemplateXaml = XamlWriter.Save(performance);
            negativeTemplateXaml = XamlWriter.Save(bad_performance);
            typeName = type_name;
            targetStudents = obj;
            targetGroups = obj2;
            if (obj2 != null)
            {
                mainWindow.showAni = false;
            }
        }

        //加载特效资源
        private void LoadFX()
        {
            // Creates the effect window before any click, so a later positive click can reuse it
            // through lazyLoad. The gif is shining4 when mainWindow.img contains avatar and
            // shining5 otherwise.
            string url = null;
            if (!mainWindow.img.Contains("avatar"))
            {
               url = "image/shining5.gif";
            }
            else
            {
                 url = "image/shining4.gif";
            }
            // Queued on the dispatcher instead of run inline, so the FX window is made after the
            // current work finishes. With a Glory window open, the effect is owned by, sized to
            // and placed over this window; otherwise it is owned by the main window at its
            // top-left corner. Either way it replaces the App.Dic["Fx"] entry, the one effect
            // window the click and Closed handlers look up.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Glory gw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
                if (gw != null)
                {
                    FX fx = new FX(url);
                    fx.Width = this.Width;
                    fx.Height = this.Height;
                    fx.grid1.VerticalAlignment = VerticalAlignment.Center;
                    fx.grid1.HorizontalAlignment = HorizontalAlignment.Center;
                    fx.good.Margin = new Thickness(0,-46,0,0);
                    fx.Owner = this;
                    fx.Top = this.Top;
                    fx.Left = this.Left;
                    App.Dic["Fx"] = fx;
                    fx.Show();               
                }
                else
                {
                    FX fx = new FX(url);
                    fx.Owner = mainWindow;
                    fx.Top = mainWindow.Top;
                    fx.Left = mainWindow.Left;
                    App.Dic["Fx"] = fx;
                    fx.Show();                
                }
            }));
        }
        //选择image
        private void performance_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When the main window's bottom2 bar is showing, its canel_Click handler runs before
            // scoring starts.
            if(mainWindow.bottom2.Visibility == Visibility.Visible) {
            mainWindow.canel_Click(null, null);
            }
           // Handles mouse clicks and, through Grid_TouchDown, touches on an item grid. The event
           // args are never read, so null is passed for touch.
           Grid g = sender as Grid;
            mainWindow.quash.Visibility = Visibility.Visible;
            List<PersonalScore> personalScoreList = new List<PersonalScore>();
           PersonalScore personalScore = new PersonalScore();
            // Cleared first so the results stored after the requests belong only to this click.
            // They stay null if a request throws.
            GlobalAll.personalScores = null;
            GlobalAll.groupScore = null;
            if (!string.IsNullOrEmpty(typeName))
            {
                // Targets come from targetStudents as a list of students. For 随机 without groups, the list
                // must hold at least one student, since itemList[0] is read.
                List<Student> itemList = targetStudents as List<Student>;
                // A random roll call with a group list leaves stu_name unchanged. With students it
                // uses the first name, followed by 等... when there are two or more.
                if("随机".Equals(typeName)){
                    type = "InteractiveClass_RandomRollCall";
                    if(targetGroups == null)
                    {
                     if(itemList.Count > 1)
                     {
                      mainWindow.stu_name = itemList[0].userName + "等...";
                     }
                    else
                      {
                     mainWindow.stu_name = itemList[0].userName;
                      }
                } }else if("全班".Equals(typeName))
                {
                    type = "InteractiveClass_All";
                    mainWindow.stu_name = mainWindow.selectedclassName;
                }else if (typeName.Contains("等"))
                {
                    type = "InteractiveClass_RollCall";
                    mainWindow.stu_name = typeName;
                }else
                {
                    type = "InteractiveClass_GroupScore";
                    mainWindow.stu_name = typeName;
                }
                mainWindow.img = ("image" + mainWindow.imgpath);
                // The same hidden text blocks are read on every pass, so every student gets the
                // same assessment and only identityId changes. For example, three students yield
                // three records that share one assessment id and score.
                if (tag.Equals("表扬"))
                {
                    for (int i = 0; i < itemList.Count; i++)
                    {
                        TextBlock tb_per1 = Common.GetChildObject<TextBlock>(g, "tb_per1");
                        TextBlock tb_num1 = Common.GetChildObject<TextBlock>(g, "tb_num1");
                        TextBlock tb_id1 = Common.GetChildObject<TextBlock>(g, "tb_id1");
                        TextBlock tb_type1 = Common.GetChildObject<TextBlock>(g, "tb_type1");
                        Image img1 = Common.GetChildObject<Image>(g, "img1");
                        // tb_id1 holds the assessment id written in LayWindow_Loaded.
                        // Convert.ToInt32 throws if the text is not a number.
                        int id = Convert.ToInt32(tb_id1.Text);
                        if (i == 0)
                        {
                            score = tb_num1.Text;
                            mainWindow.assessment_score = Convert.ToInt32(score);
                            question = tb_per1.Text;  ///激励语
                            App.stringbuilder.AppendLine("点击" + question + "按钮");
                            // img is looked up in list rather than taken from the Image element,
                            // so the effect window receives the assessment's stored image path.
                            img = list.Find(c => c.id == id).assessmentImg;

                        }
                        // For list targets, class and subject come from the main window's current
                        // selection, not from this window's fields.
                        PersonalScore p1 = new PersonalScore() { assessmentId = id, classId = long.Parse(mainWindow.class_id), identityId = itemList[i].studentId, subjectId = Convert.ToInt32(mainWindow.subject_id), assessmentType = Convert.ToInt32((tb_type1.Text)), score = Convert.ToInt32((tb_num1.Text)) ,userId = GlobalAll.user.userId};
                        personalScoreList.Add(p1);
                    }
                }
                else  //待改进
                {
                    // Matches the positive loop but reads the tb_*2 names used by the negative
                    // template.
                    for (int i = 0; i < itemList.Count; i++)
                    {
                        TextBlock tb_per2 = Common.GetChildObject<TextBlock>(g, "tb_per2");
                        TextBlock tb_num2 = Common.GetChildObject<TextBlock>(g, "tb_num2");
                        TextBlock tb_id2 = Common.GetChildObject<TextBlock>(g, "tb_id2");
                        TextBlock tb_type2 = Common.GetChildObject<TextBlock>(g, "tb_type2");
                        Image img2 = Common.GetChildObject<Image>(g, "img2");
                        int id = Convert.ToInt32(tb_id2.Text);
                        if (i == 0)
                        {
                            score = tb_num2.Text;
                            mainWindow.assessment_score = Convert.ToInt32(score);
                            question = tb_per2.Text;
                            App.stringbuilder.AppendLine("点击" + question + "按钮");
                            img = list.Find(c => c.id == id).assessmentImg;
                        }
                        PersonalScore p2 = new PersonalScore() { assessmentId = id, classId = long.Parse(mainWindow.class_id), identityId = itemList[i].studentId, subjectId = Convert.ToInt32(mainWindow.subject_id), assessmentType = Convert.ToInt32((tb_type2.Text)), score = Convert.ToInt32((tb_num2.Text)), userId = GlobalAll.user.userId };
                        personalScoreList.Add(p2);
                    }
                }
            }
            else if (string.IsNullOrEmpty(typeName))
            {
                // Single-student path: one record that uses this window's student_id and
                // subject_id together with the main window's class_id.
                type = "InteractiveClass_RollCall";
                if (tag.Equals("表扬"))
                {
                    TextBlock tb_per1 = Common.GetChildObject<TextBlock>(g, "tb_per1");
                    TextBlock tb_num1 = Common.GetChildObject<TextBlock>(g, "tb_num1");
                    TextBlock tb_id1 = Common.GetChildObject<TextBlock>(g, "tb_id1");
                    TextBlock tb_type1 = Common.GetChildObject<TextBlock>(g, "tb_type1");
                    Image img1 = Common.GetChildObject<Image>(g, "img1");
                    int id = Convert.ToInt32(tb_id1.Text);
                    score = tb_num1.Text;
                    mainWindow.assessment_score = Convert.ToInt32(score);
                    img = list.Find(c => c.id == id).assessmentImg;
                    question = tb_per1.Text;
                    App.stringbuilder.AppendLine("点击" + question + "按钮");
                    personalScore.assessmentId = id;
                    personalScore.classId = long.Parse(mainWindow.class_id);
                    personalScore.identityId = long.Parse(this.student_id);
                    personalScore.subjectId = Convert.ToInt32(this.subject_id);
                    personalScore.assessmentType = Convert.ToInt32((tb_type1.Text));
                    personalScore.score = Convert.ToInt32((tb_num1.Text));
                    personalScore.userId = GlobalAll.user.userId;
                }
                else  //待改进
                {
                    TextBlock tb_per2 = Common.GetChildObject<TextBlock>(g, "tb_per2");
                    TextBlock tb_num2 = Common.GetChildObject<TextBlock>(g, "tb_num2");
                    TextBlock tb_id2 = Common.GetChildObject<TextBlock>(g, "tb_id2");
                    TextBlock tb_type2 = Common.GetChildObject<TextBlock>(g, "tb_type2");
                    Image img2 = Common.GetChildObject<Image>(g, "img2");
                    int id = Convert.ToInt32(tb_id2.Text);
                    score = tb_num2.Text;
                    mainWindow.assessment_score = Convert.ToInt32(score);
                    img = list.Find(c => c.id == id).assessmentImg;
                    question = tb_per2.Text;
                    App.stringbuilder.AppendLine("点击" + question + "按钮");
                    personalScore.assessmentId = id;
                    personalScore.classId = long.Parse(mainWindow.class_id);
                    personalScore.identityId = long.Parse(this.student_id);
                    personalScore.subjectId = Convert.ToInt32(this.subject_id);
                    personalScore.assessmentType = Convert.ToInt32((tb_type2.Text));
                    personalScore.score = Convert.ToInt32((tb_num2.Text));
                    personalScore.userId = GlobalAll.user.userId;
                }
                personalScoreList.Add(personalScore);
            }
            // A positive score only refreshes the effect window made by LoadFX; if none is
            // registered, no effect appears. A score of zero or less, such as "0" or "-2", takes
            // the else branch.
            if (Convert.ToInt32(score) >0)
            {
                if (App.Dic.ContainsKey("Fx"))
                {
                    //已存在上句反馈 
                    FX fx1 = App.Dic["Fx"] as FX;
                    fx1.Dispatcher.Invoke(() => {
                        Glory gw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
                        if (gw != null)
                        {
                            fx1.Top = this.Top;
                            fx1.Left = this.Left;
                        }
                        // Invoke runs synchronously on the effect window's dispatcher. When a
                        // Glory window is open, the effect is first moved to this window's
                        // position.
                        fx1.lazyLoad(img, question, score); });
                }
            }
            else
            {
                //存在特效，在mainwindow需要关闭，把图片关闭
                if (App.Dic.ContainsKey("Fx"))
                {
                    //已存在上句反馈 
                    FX fx1 = App.Dic["Fx"] as FX;
                    // The old effect is closed and the main window's gif stopped before a new FX
                    // in mode 2 is made with the chosen item's image, text and score.
                    fx1.Dispatcher.Invoke(() => fx1.Close());
                   mainWindow.gifImage.StopAnimate();
                }
                // Queued as in LoadFX, with the same ownership and placement rule plus a fixed
                // offset for its bad element.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Glory gw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
                    if (gw != null)
                    {
                        FX fx = new FX(2, img, question, score);
                        fx.Owner = this;
                        fx.Top = this.Top;
                        fx.Left = this.Left;
                        fx.Width = this.Width;
                        fx.Height = this.Height;
                        fx.bad.Margin = new Thickness(0, -75, 0, 0);
                        App.Dic["Fx"] = fx;
                        fx.Show();
                    }
                    else
                    {
                        FX fx = new FX(2, img, question, score);
                        fx.Owner = mainWindow;
                        fx.Top = mainWindow.Top;
                        fx.Left = mainWindow.Left;
                        App.Dic["Fx"] = fx;
                        fx.Show();
                    }
                }));
            }
            flag = false;
            //分组里面，加减分功能
            if (isGroup)
            {
                 // The score is added to the first button found in g_student: button1 for positive
                 // scores, button2 otherwise, and button3 when that button is missing. For
                 // example, button1 showing 5 plus a score of 2 becomes 7, and button2 showing 3
                 // plus -1 becomes 2. A non-null gd also keeps LayWindow_Closed from closing the
                 // background window.
                 gd = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Group_Detail) as Group_Detail;
                 if (gd != null)
                 {
                   Grid g_student = gd.g_student;
                    if (mainWindow.assessment_score > 0)
                    {
                        Button b1 = Common.GetChildObject<Button>(g_student, "button1");
                        if (b1 != null)
                        {
                            string b1_text = b1.Content.ToString();
                            b1.Content = Convert.ToInt32(b1_text) + mainWindow.assessment_score;
                        }
                        else
                        {
                            Button b3 = Common.GetChildObject<Button>(g_student, "button3");
                            if (b3 != null)
                            {
                                string b3_text = b3.Content.ToString();
                                b3.Content = Convert.ToInt32(b3_text) + mainWindow.assessment_score;
                            }
                        }
                    }
                    else
                    {
                        Button b2 = Common.GetChildObject<Button>(g_student, "button2");
                        if (b2 != null)
                        {
                            string b2_text = b2.Content.ToString();
                            b2.Content = Convert.ToInt32(b2_text) + mainWindow.assessment_score;
                        }
                        else
                        {
                            Button b3 = Common.GetChildObject<Button>(g_student, "button3");
                            if (b3 != null)
                            {
                                string b3_text = b3.Content.ToString();
                                b3.Content = Convert.ToInt32(b3_text) + mainWindow.assessment_score;
                            }
                        }
                    }
                }
            }
            // One GroupScore is built from the first personal record and the first group detail
            // and is sent before the personal scores. Clearing type here means the personal
            // request below ends in an empty type= value, because concatenating null adds nothing.
            if (targetGroups != null)
            {
                List<GroupDetail> gds = targetGroups as List<GroupDetail>;
                string action2 = "schoolApp/v1/hdkt_pc/addGroupScore?type=" + type;
                type = null;
                GroupScore groupScore = new GroupScore();
                groupScore.assessmentId = personalScoreList[0].assessmentId;
                groupScore.assessmentType = personalScoreList[0].assessmentType;
                groupScore.classId = gds[0].classId;
                groupScore.groupDetailId = gds[0].id;
                groupScore.groupId = gds[0].groupId;
                groupScore.userId = GlobalAll.user.userId;
                groupScore.subjectId = personalScoreList[0].subjectId;
                groupScore.score = personalScoreList[0].score;
                Glory gw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
                // An open Glory window is updated before the request is sent, so it shows the
                // group score whatever the server replies.
                if (gw != null)
                {
                    mainWindow.gloryWindow.updateGroup(groupScore);                   
                }
                // Task.Run moves the async post off the UI thread, and .Result blocks until it
                // finishes. Any exception closes the window and returns, so the personal scores
                // are not sent. Code 2001 refreshes the token and retries while a new token comes
                // back; otherwise the logout handler runs and the method returns with this window
                // open. Any other code ends the loop.
                while (true)
                {
                    ResponseModel<GroupScore> res2 = new ResponseModel<GroupScore>();
                    try
                    {
                        res2 = Task.Run(async () =>
     await HttpRequest.TryPostAsync<ResponseModel<GroupScore>>(action2, groupScore))
                            .Result;
                        GlobalAll.groupScore = res2.Data;
                    }
                    catch (Exception p)
                    {
                        if (p != null)
                        {
                            GlobalAll.HandleException(p);
                        }
                        Close();
                        return;
                    }
                    if (res2.Code.Equals(2001))
                    {
                        //token过期
                        UserBean use = GlobalAll.GetUserInfoPC();
                        if (use != null && use.acctToken != HttpRequest.token)
                        {
                            HttpRequest.token = use.acctToken;
                        }
                        else
                        {
                            //账号密码已经修改
                            mainWindow.StackPanel_MouseLeftButtonDown_3(null, null);
                            return;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Posts all records in one request, using the same retry and token rules as the group
            // loop. The reply's data replaces GlobalAll.personalScores.
            string action = "schoolApp/v1/hdkt_pc/addPersonalScore?type=" + type;
            while (true)
            {
                ResponseModel<List<PersonalScore>> res2 = new ResponseModel<List<PersonalScore>>();
                try
                {
                    res2 = Task.Run(async () =>
 await HttpRequest.TryPostAsync<ResponseModel<List<PersonalScore>>>(action, personalScoreList))
                        .Result;
                    GlobalAll.personalScores = res2.Data;
                }
                catch (Exception p)
                {
                    if (p != null)
                    {
                        GlobalAll.HandleException(p);
                    }
                    Close();
                    return;
                }
                if (res2.Code.Equals(2001))
                {
                    //token过期
                    UserBean use = GlobalAll.GetUserInfoPC();
                    if (use != null && use.acctToken != HttpRequest.token)
                    {
                        HttpRequest.token = use.acctToken;
                    }
                    else
                    {
                        //账号密码已经修改
                        mainWindow.StackPanel_MouseLeftButtonDown_3(null, null);
                        return;
                    }
                }
                else
                {
                    break;
                }
            }

            // With a Glory window open, this window stays up for more feedback; otherwise it
            // closes once the posts have returned.
            GlobalAll.score = Convert.ToInt32(score);
            Glory gw1 = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
            if (gw1 ==null)
            {
                Close();
            }
        }

        //表扬按钮
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Selects the positive tab. Its content becomes tag, which the click handler compares
            // with 表扬, and the good panel replaces the bad one.
            App.stringbuilder.AppendLine("点击表扬按钮");
            BrushConverter bc = new BrushConverter();
            tag = button1.Content.ToString();
            button1.Background = (Brush)bc.ConvertFrom("#00E8B6");
            button2.Background = new SolidColorBrush(Colors.White);
            good.Visibility = Visibility.Visible;
            bad.Visibility = Visibility.Collapsed;
        }

        //待改进
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Selects the improvement tab. Any tag other than 表扬 routes item clicks through the
            // tb_*2 readers.
            App.stringbuilder.AppendLine("点击待改进按钮");
            tag = button2.Content.ToString(); 
            BrushConverter bc = new BrushConverter();
            button2.Background = (Brush)bc.ConvertFrom("#00E8B6");
            button1.Background = new SolidColorBrush(Colors.White);
            good.Visibility = Visibility.Collapsed;
            bad.Visibility = Visibility.Visible;
        }

        //关闭window
        private void LayWindow_Closed(object sender, EventArgs e)
        {
            // The background window is closed only outside the group detail context. gd is set
            // only when a group click found a Group_Detail window.
            Backgroud_Window bw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Backgroud_Window) as Backgroud_Window;
            if (bw != null&&gd == null)
            {
                bw.Close();
            }

            //判断fx窗体是否存在
            if (App.Dic.ContainsKey("Fx"))
            {
                // An effect window that is still Hidden has not been shown yet, so it is closed
                // and the main gif stopped. A visible one is left open.
                FX fx1 = App.Dic["Fx"] as FX;
                if (fx1.Visibility == Visibility.Hidden)
                {
                   
                    //还未显示
                    fx1.Dispatcher.Invoke(() => fx1.Close());
                    mainWindow.gifImage.StopAnimate();
                }
            }
            // An open Glory window is brought back to the front, kept topmost and enabled.
            Glory gw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Glory) as Glory;
            if (gw != null)
            {
                gw.Activate();
                gw.Focus();
                gw.Topmost = true;
                gw.IsEnabled = true;
            }
            startEnable();
        }
        //用定时器延迟恢复窗口，达到控制窗体属性
        public void startEnable() {
            // Re-enabling waits 0.3 seconds on a DispatcherTimer. If the main window is not
            // visible, it is only activated and its enabled state is left as it is.
            mainWindow.Activate();
            if (mainWindow.Visibility == Visibility.Visible) {
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(0.3);
                timer.Tick += Timer_Tick3;
                timer.Start();
            }
        }
        /// <summary>
        /// Runs once: it re-enables the main window, and choose1 when group1 is visible, then stops
        /// the timer and removes itself from Tick.
        /// </summary>
        public void Timer_Tick3(object sender, EventArgs e)
        {
            if (mainWindow.group1.Visibility == Visibility.Visible)
            {
                mainWindow.choose1.IsEnabled = true;
            }
            mainWindow.IsEnabled = true;
            var timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= Timer_Tick3;
        }
        //加载image
        private void LayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Requests the assessments created by the current user.
            string action = "schoolApp/v1/hdkt_pc/getAssessment";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("createBy", GlobalAll.user.userId);
            // Code 2001 means the token expired. The token is refreshed and the request retried
            // while each renewal brings a new token. If no user info comes back, or only the token
            // just refused, the main window's logout handler runs and this window stays open.
            while (true)
            {
                ResponseModel<List<Assessment>> res2 = new ResponseModel<List<Assessment>>();
                try
                {
                    // Task.Run keeps the async continuation off the UI dispatcher, while .Result
                    // blocks the Loaded handler until the reply arrives.
                    res2 = Task.Run(async () =>
 await HttpRequest.TryGetAsync<ResponseModel<List<Assessment>>>(action, dic))
                        .Result;
                }
                catch (Exception o)
                {
                    if (o != null)
                    {
                        GlobalAll.HandleException(o);
                    }

                    MessageBox.Show("服务器连接失败!");
                    Close();
                    return;
                }
                if (res2 != null && res2.Code.Equals(2001))
                {
                    //token过期
                    UserBean use = GlobalAll.GetUserInfoPC();
                    if (use != null && use.acctToken != HttpRequest.token)
                    {
                        HttpRequest.token = use.acctToken;
                    }
                    else
                    {
                        //账号密码已经修改
                        mainWindow.StackPanel_MouseLeftButtonDown_3(null, null);
                        return;
                    }
                    continue;
                }
                else if (res2 == null || res2.Data == null)
                {
                    // A refused request or any other failure code comes without assessments; the
                    // window closes as on a failed connection.
                    MessageBox.Show("获取数据失败，请重试");
                    Close();
                    return;
                }
                else
                {
                    list = res2.Data;
                    break;
                }
            }
           
            // Removes the template elements so that each panel holds only copies, one per
            // assessment: type 1 goes to good and every other type to bad.
            bad.Children.Clear();
            good.Children.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                Assessment assessment = list[i];
                if (assessment.assessmentType == 1)
                {
                    // Each copy needs its own XmlReader, because XamlReader.Load reads it to the
                    // end.
                    StringReader stringReader1 = new StringReader(positiveTemplateXaml);
                    System.Xml.XmlReader xmlReader1 = System.Xml.XmlReader.Create(stringReader1);
                    UIElement uIElement1 = (UIElement)XamlReader.Load(xmlReader1);
                    good.Children.Add(uIElement1);

                }
                else
                {
                    StringReader stringReader2 = new StringReader(negativeTemplateXaml);
                    System.Xml.XmlReader xmlReader2 = System.Xml.XmlReader.Create(stringReader2);
                    UIElement uIElement2 = (UIElement)XamlReader.Load(xmlReader2);
                    bad.Children.Add(uIElement2);
                }
            }

            // Children were added in list order, so the n-th positive item matches
            // good.Children[n]. The n-th type 0 item matches bad.Children[n] as long as bad
            // received no type other than 0.
            List<Assessment> positiveList = list.FindAll(c => c.assessmentType == 1);    //正向
            List<Assessment> negativeList = list.FindAll(c => c.assessmentType == 0);  //反向
            try
            {
                foreach (Assessment positive in positiveList)
                {
                    int index_positive = positiveList.IndexOf(positive);
                    Grid g1 = good.Children[index_positive] as Grid;
                    // Handlers are attached here because the parsed copies carry none.
                    g1.TouchDown += Grid_TouchDown;
                    g1.MouseLeftButtonDown += performance_MouseLeftButtonDown;
                    TextBlock tb_per1 = Common.GetChildObject<TextBlock>(g1, "tb_per1");   //名称
                    TextBlock tb_num1 = Common.GetChildObject<TextBlock>(g1, "tb_num1");   //分数
                    TextBlock tb_type1 = Common.GetChildObject<TextBlock>(g1, "tb_type1"); //分类
                    Image img1 = Common.GetChildObject<Image>(g1, "img1");                 //图片
                    tb_per1.Text = positive.assessmentName;
                    tb_num1.Text = positive.assessmentScore.ToString();
                    tb_type1.Text = positive.assessmentType.ToString();
                    TextBlock tb_id1 = Common.GetChildObject<TextBlock>(g1, "tb_id1");
                    // The id goes into a hidden text block so the click handler can map the grid
                    // back to its assessment.
                    tb_id1.Text = positive.id.ToString();
                    //显示图片
                    string imag_url = positive.assessmentImg.Substring(1);    //默认截取第一个为.
                    byte[] bytes = System.IO.File.ReadAllBytes(imag_url);
                    MemoryStream stream = new MemoryStream(bytes);
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream);
                    BitmapSource bitmap1 = mainWindow.ToBitmapSource(bitmap);
                    stream.Close();
                    bitmap.Dispose();
                    img1.Source = bitmap1;
                }
                foreach (Assessment negative in negativeList)
                {
                    int index_negative = negativeList.IndexOf(negative);
                    Grid g2 = bad.Children[index_negative] as Grid;
                    g2.TouchDown += Grid_TouchDown;
                    g2.MouseLeftButtonDown += performance_MouseLeftButtonDown;
                    TextBlock tb_per2 = Common.GetChildObject<TextBlock>(g2, "tb_per2");   //名称
                    TextBlock tb_num2 = Common.GetChildObject<TextBlock>(g2, "tb_num2");   //分数
                    TextBlock tb_id2 = Common.GetChildObject<TextBlock>(g2, "tb_id2");   //id  注意id要在前正反向中前面，不然tb_type1会等于null
                    TextBlock tb_type2 = Common.GetChildObject<TextBlock>(g2, "tb_type2"); //分类
                    tb_id2.Text = negative.id.ToString();
                    Image img2 = Common.GetChildObject<Image>(g2, "img2");                 //图片
                    tb_per2.Text = negative.assessmentName;
                    tb_num2.Text = negative.assessmentScore.ToString();
                    tb_type2.Text = negative.assessmentType.ToString();
                    //显示图片
                    string imag_url = negative.assessmentImg.Substring(1);    //默认截取第一个为.
                    byte[] bytes = System.IO.File.ReadAllBytes(imag_url);
                    MemoryStream stream = new MemoryStream(bytes);
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream);
                    BitmapSource bitmap1 = mainWindow.ToBitmapSource(bitmap);
                    stream.Close();
                    bitmap.Dispose();
                    img2.Source = bitmap1;
                }
            }
            catch (Exception o)
            {
                // Any failure while filling the items, such as a missing element or an unreadable
                // image file, logs out through the main window's handler and closes this window.
                if (o != null)
                {
                    GlobalAll.HandleException(o);
                }
                MessageBox.Show("获取数据失败，请重新登录");
                mainWindow.StackPanel_MouseLeftButtonDown_3(null, null);
                Close();
                return;
            }
            // The title follows the target. For example, student A with two others gives
            // 发送反馈给A等3名学生, and a group list uses only the first group's name.
            if (!string.IsNullOrEmpty(typeName))
            {
                if ("随机".Equals(typeName))
                {
                    if (targetGroups != null)
                    {
                        List<GroupDetail> groups = targetGroups as List<GroupDetail>;
                        Title = "发送反馈给" + groups[0].groupDetailName;
                    }
                    else {
                        List<Student> itemList = targetStudents as List<Student>;
                        if (itemList != null)
                        {
                            if (itemList.Count > 1)
                            {
                                string itemName = itemList[0].userName + "等" + itemList.Count + "名学生";
                                Title = "发送反馈给" + itemName;
                            }
                            else
                            {
                                Title = "发送反馈给" + itemList[0].userName;
                            }
                        }
                    }
                }
                else if ("全班".Equals(typeName))
                {
                    Title = "发送反馈给" + mainWindow.selectedclassName + "全体学生";
                }
                else
                {
                    Title = "发送反馈给" + typeName + "的学生";
                }
            }
            else if (string.IsNullOrEmpty(typeName))
            {
                Title = "发送反馈给" + mainWindow.stu_name;
            }
            // The effect window is created last, after the items are in place.
            LoadFX();
        }

        #region TouchDown单击事件
        //image事件
        private void Grid_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Marking the touch as handled stops WPF from promoting it to a mouse event, which
            // would run the click handler a second time.
            e.Handled = true;
            Grid g = sender as Grid;
            performance_MouseLeftButtonDown(g, null);
        }
        private void button1_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Passes null arguments, since button1_Click reads neither of them.
            e.Handled = true;
            button1_Click(null, null);
        }

        private void button2_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            e.Handled = true;
            button2_Click(null, null);
        }
        #endregion

    }
}
