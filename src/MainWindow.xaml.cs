/*
 * Main window of the app, written as a partial class of a LayWindow. The constructor that takes a
 * UserBean hides this window and shows a topmost floating ButtonImage instead, sizes the window to
 * 80% of the screen work area, serializes template elements to XAML strings and renders the +1/-1
 * badge bitmaps. It then binds each toolbar element to both a touch handler and a mouse handler.
 * The gift handlers switch the bottom area to its gift view and open the gift record and gift
 * creation dialogs modally, owned by this window.
 */
using LayuiWPFStyle;
using Newtonsoft.Json;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using File = System.IO.File;
using MessageBox = System.Windows.MessageBox;

namespace RJ_Academic_Situation
{
    public partial class MainWindow : LayWindow
    {
        /// <summary>
        /// Native GDI call that frees a GDI object handle; SetLastError lets
        /// Marshal.GetLastWin32Error read the failure code when it returns false.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Both constructors create it, but only the UserBean constructor shows it, as a topmost
        /// window without a taskbar entry.
        /// </summary>
        public ButtonImage bi = null;
        private System.Windows.Forms.NotifyIcon _notifyIcon = null;
        /// <summary>
        /// Null until a constructor runs; both constructors, like those for changeList and
        /// changePersonalScores, set it to an empty list.
        /// </summary>
        public List<Student> stuList = null;
        public List<Student> changeList = null;
        public GifImage gifImage;
        private List<string> smallImgList = new List<string>();
        private List<string> bigImgList = new List<string>();
        public string class_id;
        public string subject_id;
        public bool showAni = true;
        public bool is_click_search = false;
        public bool is_click = false;
        public bool is_have_group = false;
        public bool first_time = true;
        public MediaPlayer player = new MediaPlayer();
        public Glory gloryWindow = null;
        /// <summary>
        /// These strings, like card1Xaml and the two search-button strings, are set only by the
        /// UserBean constructor, so they stay null when the parameterless constructor is used.
        /// </summary>
        private string student1Xaml, student2Xaml, student3Xaml, student4Xaml, student5Xaml, student6Xaml;
        private string card1Xaml = null;
        private List<Grid> grids = new List<Grid>();
        private List<GiftRecord> giftRecords = null;
        public List<UIElement> images = new List<UIElement>();
        public int assessment_score = 0;
        private Dictionary<string, HashSet<string>> dicSearch = null;
        private string avatarAction = "schoolApp/school/student/updateAvatar";
        private Grid g_student = null;
        public bool is_add_group_score = true;
        private List<Grid> grids2 = new List<Grid>();

        private bool is_add_score = false;

        public string stu_name, img;
        public long group_id;
        public string teacher_id;

        private string searchButtonXaml, searchButton2Xaml;

        public string startTime = null;
        public string endTime = null;
        private List<Grid> lowScoreList = new List<Grid>();

        public List<Student> sendGiftList = null;
        /// <summary>
        /// Serialized from border1 by both constructors, unlike the other saved XAML strings.
        /// </summary>
        private string border1Xaml;
        private List<string> chosenAvatar = new List<string>();

        public List<GroupDetail> groupDetails;
        public string selectedclassName;
        public string imgpath;
        public string teacherUserId;
        private List<PersonalScore> changePersonalScores;
        public List<PersonalScore> personalScoresAll;
        /// <summary>
        /// After the UserBean constructor this is never null, because a missing dictionary is
        /// replaced by an empty one; the parameterless constructor leaves it null.
        /// </summary>
        private Dictionary<string, UserInfo> users;
        private UserBean userBean;
        public Storyboard storyboard;

        /// <summary>
        /// Badge images rendered once in the UserBean constructor: 1 and 2 are the 28pt +1 and -1,
        /// while 3 and 4 are the 20pt versions.
        /// </summary>
        private BitmapImage bitmapImage1;
        private BitmapImage bitmapImage2;
        private BitmapImage bitmapImage3;
        private BitmapImage bitmapImage4;
        public List<Student> exceptList;
        private bool is_save;
        private int totalCount;
        private int selectedCount;
        private Grid class_grid;
        private Button beforeButton;
        public bool is_big_screen;

        /// <summary>
        /// Lighter setup than the UserBean constructor: the window is not hidden or resized, no
        /// template or card XAML is saved, stu_Panel is not cleared and no touch or mouse handlers
        /// are attached.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            InitialTray();
            bi = new ButtonImage();
            // A zero height collapses the grid row named back.
            back.Height = new GridLength(0);
            stuList = new List<Student>();
            changeList = new List<Student>();
            changePersonalScores = new List<PersonalScore>();
            border1Xaml = XamlWriter.Save(border1);
        }

        public MainWindow(UserBean bean, Dictionary<string, UserInfo> info = null, bool isSave = true)
        {
            InitializeComponent();
            InitialTray();
            teacherUserId = bean.userId;
            userBean = bean;
            bi = new ButtonImage();
            //主窗口隐藏
            base.Hide();
            //隐藏任务栏图标
            bi.ShowInTaskbar = false;
            //在小图标控件上显示
            bi.Show();
            // Activate brings the floating icon to the foreground, and Topmost keeps it above
            // other windows.
            bi.Activate();
            bi.Topmost = true;
           
            back.Height = new GridLength(0);
            stuList = new List<Student>();
            changeList = new List<Student>();
            changePersonalScores = new List<PersonalScore>();
            border1Xaml = XamlWriter.Save(border1);
            // A null info argument becomes an empty dictionary, so later lookups on users need no
            // null check.
            if (info != null)
            {
                users = info;
            }
            else
            {
                users = new Dictionary<string, UserInfo>();
            }
            is_save = isSave;
            // WorkArea excludes the taskbar, so on a 1920x1040 work area the window becomes
            // 1536x832.
            this.Height = System.Windows.SystemParameters.WorkArea.Height * 0.8;
            this.Width = System.Windows.SystemParameters.WorkArea.Width * 0.8;
            // A zero width hides the third toolbar column, which holds the "敬请期待" entry (other).
            tab.ColumnDefinitions[2].Width = new GridLength(0);

            // XamlWriter.Save turns each element into a markup string, so the copies stay
            // available after the panel is cleared below.
            card1Xaml = XamlWriter.Save(card1);

            student1Xaml = XamlWriter.Save(this.student1);
            student2Xaml = XamlWriter.Save(this.student2);
            student3Xaml = XamlWriter.Save(this.student3);
            student4Xaml = XamlWriter.Save(this.student4);
            student5Xaml = XamlWriter.Save(this.student5);
            student6Xaml = XamlWriter.Save(this.student6);

            searchButtonXaml = XamlWriter.Save(this.btn_search);
            searchButton2Xaml = XamlWriter.Save(this.btn_search2);

            // This runs only after the student XAML strings are captured, because clearing first
            // could detach elements before they are serialized.
            stu_Panel.Children.Clear();

            // The white halo is the outline colour for every badge; green marks a gain and pink
            // marks a loss.
            System.Drawing.Color haloColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
            System.Drawing.Color gainColor = System.Drawing.ColorTranslator.FromHtml("#0bc99d");
            System.Drawing.Color lossColor = System.Drawing.ColorTranslator.FromHtml("#FF9A9A");
            bitmapImage1 = FancyText.BitmapImageFromText("+1", new System.Drawing.Font("Microsoft YaHei", 28f, System.Drawing.FontStyle.Regular), gainColor, haloColor, 4);
            bitmapImage2 = FancyText.BitmapImageFromText("-1", new System.Drawing.Font("Microsoft YaHei", 28f, System.Drawing.FontStyle.Regular), lossColor, haloColor, 4);
            bitmapImage3 = FancyText.BitmapImageFromText("+1", new System.Drawing.Font("Microsoft YaHei", 20f, System.Drawing.FontStyle.Regular), gainColor, haloColor, 4);
            // This text is " -1", with a leading space, while bitmapImage2 uses "-1".
            bitmapImage4 = FancyText.BitmapImageFromText(" -1", new System.Drawing.Font("Microsoft YaHei", 20f, System.Drawing.FontStyle.Regular), lossColor, haloColor, 4);
            // Each element gets a touch handler and a separate mouse handler, so touch screens and
            // mice both reach the toolbar actions.
            stackPanel1.TouchDown += StackPanel1_TouchDown;
            stackPanel2.TouchDown += StackPanel2_TouchDown;
            lottery.TouchDown += Lottery_TouchDown;
            clock.TouchDown += Clock_TouchDown;
            glory.TouchDown += Glory_TouchDown;
            border_class.TouchDown += Border_class_TouchDown;
            assistant.TouchDown += Assistant_TouchDown;
            share.TouchDown += Share_TouchDown;
            multi.TouchDown += Multi_TouchDown;
            fold.TouchDown += Fold_TouchDown;
            gift.TouchDown += Gift_TouchDown;
            stackPanel1.MouseLeftButtonDown += StackPanel_MouseLeftButtonDown_2;
            stackPanel2.MouseLeftButtonDown += StackPanel_MouseLeftButtonDown_3;
            lottery.MouseLeftButtonDown += StackPanel_MouseLeftButtonDown;
            clock.MouseLeftButtonDown += StackPanel_MouseLeftButtonDown_1;
            border_class.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
            glory.MouseLeftButtonDown += Glory_MouseLeftButtonDown;
            assistant.MouseLeftButtonDown += Assistant_MouseLeftButtonDown;
            share.MouseLeftButtonDown += Share_MouseLeftButtonDown;
            multi.MouseLeftButtonDown += Multi_MouseLeftButtonDown;
            fold.MouseLeftButtonDown += Fold_MouseLeftButtonDown;
            gift.MouseLeftButtonDown += Gift_MouseLeftButtonDown;
            // The UI culture is set to Chinese, and the current culture is a copy of itself whose
            // short date pattern is yyyy-MM-dd, so short dates on this thread show a four-digit
            // year with hyphens.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("zh-cn");
            System.Globalization.CultureInfo cultureInfo = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name);
            cultureInfo.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

        public void Gift_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The total score is refreshed before the gift view is built by ShowStudentGift below.
            getTotalScore();
            // Only bottom3 and button4 stay visible, which switches the bottom area and its
            // buttons to the gift mode.
            bottom1.Visibility = Visibility.Collapsed;
            bottom2.Visibility = Visibility.Collapsed;
            bottom3.Visibility = Visibility.Visible;
            button1.Visibility = Visibility.Collapsed;
            button2.Visibility = Visibility.Collapsed;
            button3.Visibility = Visibility.Collapsed;
            button4.Visibility = Visibility.Visible;
            // A zero height collapses the fold1 row while the gift view is shown.
            fold1.Height = new GridLength(0);
            ShowStudentGift();
            ImageBrush imgBrush = new ImageBrush();
            // The relative URI loads bg3.png from the image folder as the background of
            // grid_first2.
            imgBrush.ImageSource = new BitmapImage(new System.Uri("image\\bg3.png", System.UriKind.Relative));
            grid_first2.Background = imgBrush;
        }

        /// <summary>
        /// The header's gift button opens the gift records of the open class.
        /// </summary>
        private void gift1_Click(object sender, RoutedEventArgs e)
        {
            GiftRecordWindow giftRecordWindow = new GiftRecordWindow();
            // Setting Owner keeps the dialog above this window and lets CenterOwner place it in
            // the middle of this window.
            giftRecordWindow.Owner = this;
            giftRecordWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks here until the dialog closes, so this window takes no input in the
            // meantime.
            giftRecordWindow.ShowDialog();
        }

        /// <summary>
        /// The header's setting button opens AddGiftWindow, where a new gift and its points are made.
        /// </summary>
        private void gift2_Click(object sender, RoutedEventArgs e)
        {
            AddGiftWindow addGiftWindow = new AddGiftWindow();
            addGiftWindow.Owner = this;
            addGiftWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Modal in the same way as the gift record dialog: control returns only after the
            // dialog is closed.
            addGiftWindow.ShowDialog();
        }
    }
}
