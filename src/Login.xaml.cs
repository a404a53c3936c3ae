/*
 * Runs the sign-in window. On construction it asks the server for update information, may fetch an
 * updater tool and hand off to it, then loads a QR-code sign-in page into an embedded browser. Two
 * sign-in paths lead to the same setup. The phone/password form posts an MD5 of the password. The
 * QR path watches browser navigations for a redirect carrying a code, exchanges the code for a
 * user identity, and then either signs in directly or first asks the user to bind a phone account.
 * After sign-in the code requires a bound teacher and records the login, then downloads missing
 * performance and gift images behind a splash window on its own STA thread, and finally closes
 * itself and shows MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Configuration;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : LayuiWPFStyle.LayWindow
    {
        /// <summary>
        /// Saved accounts read from data.bin, keyed by the text in each list item's "id" block. It
        /// stays null when data.bin is absent or empty, and is passed as-is to MainWindow.
        /// </summary>
        Dictionary<string, model.UserInfo> users;
        /// <summary>
        /// Set as lb1's item source, so adding or removing here updates the saved-account list on
        /// screen.
        /// </summary>
        public ObservableCollection<model.UserInfo> userList = new ObservableCollection<model.UserInfo>();
        /// <summary>
        /// The close icon currently shown on a saved-account item; selecting another item hides it
        /// and restores that item's background.
        /// </summary>
        Image shownCloseImg = null;
        /// <summary>
        /// Set by the close-icon handlers and consumed by the item handler that runs next for the
        /// same press, which then deletes the item instead of selecting it.
        /// </summary>
        bool is_del = false;

        /// <summary>
        /// URLs the embedded browser has started loading since the QR page was last requested. One
        /// entry means the QR page itself; a second entry is read as the redirect carrying the
        /// sign-in code.
        /// </summary>
        List<string> addressList = new List<string>();
        /// <summary>
        /// Read once from the ApiUri app setting; image paths returned by the server are appended
        /// to it to form download addresses.
        /// </summary>
        public static readonly string BaseUri = ConfigurationManager.AppSettings["ApiUri"];
        /// <summary>
        /// Last navigated URL; while it is still empty, DocumentCompleted does nothing.
        /// </summary>
        string url = "";

        /// <summary>
        /// Identity returned by the QR sign-in. The bind form reads its openid, so that form only
        /// works after a QR scan has filled this.
        /// </summary>
        OAuthUser OAuthUser_Model = null;

        /// <summary>
        /// Compared with the server's currentVersion to offer an upgrade, and sent as text in each
        /// login record.
        /// </summary>
        double currentVersion = 2.1;
        /// <summary>
        /// Compared with the server's forceVersion; a higher server value downloads
        /// AutoUpdateTool.exe before any upgrade prompt.
        /// </summary>
        double toolVersion = 0.3;
        public Login()
        {
            // The finally block runs however the update check ends, so the window is built and the
            // QR page requested even when the check throws or Shutdown has been requested.
            try
            {
                #region 在线升级
                try
                {
                    //更新配置服务器
                    string action = "schoolApp/v1/api-public/checkUpdate";
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("systemType", "pc");
                    // Awaiting inside Task.Run keeps the continuation off the UI thread, so
                    // blocking on Result here does not wait on the thread it is holding. Any
                    // failure surfaces as an exception caught below.
                    var response = Task.Run(async () => await HttpRequest.TryGetAsync<model.ResponseModel<model.Upgrade>>(action, dic)).Result;
                    if (response.Code == 1)
                    {
                        model.Upgrade result = response.Data;
                        if (result != null)
                        {
                            // Versions are compared as numbers parsed with the current culture.
                            // For example, a forceVersion of "0.4" parses to 0.4, which exceeds
                            // 0.3 and triggers the tool download into the application folder.
                            if (Convert.ToDouble(result.forceVersion) > toolVersion)
                            {
                                //工具下载
                                var toolpath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoUpdateTool.exe");
                                Common.DownLoadFileMethod(result.toolUrl, toolpath);
                            }

                            //工具升级
                            if (Convert.ToDouble(result.currentVersion) > currentVersion)
                            {
                                //启动工具
                                var yesorno = MessageBox.Show("检测到新版本,是否升级?", "提示", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                                if (yesorno == MessageBoxResult.Yes)
                                {
                                    string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                                    var toolpath = System.IO.Path.Combine(currentDirectory, "AutoUpdateTool.exe");
                                    // Shutdown is requested only when the updater process actually
                                    // started; if launching fails, the app keeps running.
                                    if (StartMainProcess(toolpath))
                                    {
                                        //退出程序
                                        Application.Current.Shutdown();
                                    }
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
                }
                #endregion
            }
            finally
            {
                // The controls used below are created by InitializeComponent, which is why it
                // comes first inside the finally block.
                InitializeComponent();
                //加载二维码扫描登录页面
                MyLogin.Navigate(OAuth_Token.OAuthUri + "/connect/qrconnect?appid=YOUR_WECHAT_APP_ID&redirect_uri=https%3A%2F%2Fwww.school-portal.example&response_type=code&scope=snsapi_login&state=200");
                MyLogin.ScriptErrorsSuppressed = true;

                // Stored globally; true as soon as any tablet device reports the Touch type.
                GlobalAll.StylusDevice = IsTouch();
            }

        }

        /// <summary>
        /// Reports whether the process could be launched instead of throwing, so the caller decides
        /// whether to shut down.
        /// </summary>
        private bool StartMainProcess(string path)
        {
            try
            {
                System.Diagnostics.Process.Start(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 是否有触摸设备
        /// </summary>
        public bool IsTouch()
        {
            // Returns true at the first touch-type device; with no tablet devices, or only
            // non-touch ones, it returns false.
            foreach (var item in Tablet.TabletDevices)
            {
                if (((TabletDevice)item).Type == TabletDeviceType.Touch)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the textPhone hint over the phone box only while the box is empty.
        /// </summary>
        private void txtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtPhone.Text) && txtPhone.Text.Length > 0)
            {
                textPhone.Visibility = Visibility.Hidden;
            }
            else
            {
                textPhone.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same hint behaviour for the password box, using Password because a PasswordBox exposes
        /// no Text.
        /// </summary>
        private void txtPassword_TextChanged(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtPassword.Password) && txtPassword.Password.Length > 0)
            {
                textPassword.Visibility = Visibility.Hidden;
            }
            else
            {
                textPassword.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Phone/password sign-in. Nothing happens unless both fields have text, and the order of
        /// steps after a successful response matters, as noted below.
        /// </summary>
        private void login_Click(object sender, RoutedEventArgs e)
        {
            App.stringbuilder.AppendLine("登录");


            if (!string.IsNullOrEmpty(txtPhone.Text) && !string.IsNullOrEmpty(txtPassword.Password))
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("username", txtPhone.Text);
                // The server receives the uppercase hex MD5 of the password rather than the typed
                // text; see UserMd5.
                dic.Add("password", UserMd5(txtPassword.Password));
                dic.Add("type", "PC");
                string action = "schoolApp/v1/api-user/login";
                model.ResponseModel<model.UserBean> response = new model.ResponseModel<model.UserBean>();
                try
                {
                    // Blocks the UI thread until the request completes; a thrown exception ends
                    // the attempt with a retry message.
                    response = Task.Run(async () => await HttpRequest.TryGetAsync<model.ResponseModel<model.UserBean>>(action, dic)).Result;
                }
                catch (Exception ex)
                {
                    if (ex != null)
                    {
                        GlobalAll.HandleException(ex);
                    }
                    MessageBox.Show("登录失败,请重试!");
                    return;
                }
                // A failed request comes back as null and fails the same way.
                if (response == null)
                {
                    MessageBox.Show("登录失败,请重试!");
                    return;
                }

                // Any code other than 1 on a non-null response is reported as a wrong account or
                // password.
                if (response.Code == 1)
                {
                    model.UserBean userData = response.Data;
                    GlobalAll.user = userData;
                    HttpRequest.token = userData.acctToken;

                    //绑定教师
                    Dictionary<string, string> dic2 = new Dictionary<string, string>();
                    dic2.Add("userId", userData.userId);
                    string action2 = "schoolApp/v1/hdkt_pc/getClassTeacherList";
                    // A null response and an empty list both stop sign-in with the "no teacher
                    // bound" text. Otherwise the first teacher's name goes into the login record.
                    var response2 = Task.Run(async () => await HttpRequest.TryGetAsync<model.ResponseModel<List<model.ClassTeacher>>>(action2, dic2)).Result;
                    var classTeachers = response2?.Data;
                    if (classTeachers == null || classTeachers.Count == 0)
                    {
                        this.error.Text = "该账号未绑定老师";
                        error.Visibility = Visibility.Visible;
                        return;
                    }

                    model.LoginRecord loginRecord = new model.LoginRecord()
                    {
                        version = currentVersion.ToString() ?? "",
                        telephone = userData.telephone,
                        userName = classTeachers[0].teacherName
                    };
                    // Not awaited: the record is posted in the background, and its result is never
                    // checked before continuing.
                    HttpRequest.TryPostAsync<model.ResponseModel<object>>("schoolApp/v1/hdkt_pc/addLoginRecord", new List<model.LoginRecord>() { loginRecord });

                    // Created before this window closes. WPF adds a window to
                    // Application.Current.Windows when it is constructed, so LayWindow_Closed
                    // finds it and does not exit the process. DoLogin passes false where this
                    // passes true.
                    MainWindow mainWindow = new MainWindow(userData, users, true);

                    #region 获取等级资源
                    string actionassessment = "schoolApp/v1/hdkt_pc/getAssessment";
                    Dictionary<string, string> diccontent = new Dictionary<string, string>();
                    diccontent.Add("createBy", GlobalAll.user.userId);

                    try
                    {
                        var responseAs = Task.Run(async () => await HttpRequest.TryGetAsync<model.ResponseModel<List<model.Assessment>>>(actionassessment, diccontent)).Result;
                        // Both lists are fetched before the splash starts. If either request
                        // fails, the login form is still visible, so the catch below does not open
                        // a new one.
                        List<model.Assessment> assessments = responseAs.Data;

                        actionassessment = "schoolApp/v1/hdkt_pc/getGift";
                        var giftResponse = Task.Run(async () => await HttpRequest.TryGetAsync<model.ResponseModel<List<model.Gift>>>(actionassessment, diccontent)).Result;
                        List<model.Gift> gifts = giftResponse.Data;


                        //创建一个启动屏线程
                        Thread thread = new Thread(new ThreadStart(() =>
                        {
                            Splashy sp = new Splashy();
                            App.Dic["SplashWindow"] = sp; ;
                            sp.ShowDialog();
                            sp.Activate();
                        }));
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();

                        // Hides the login form while downloads run. MainWindow already exists, so
                        // the Closed handler leaves the process running.
                        this.Close();
                        #region 下载资源
                        var directPath = AppDomain.CurrentDomain.BaseDirectory;
                        string directory = directPath + "image\\performance";
                        if (Directory.Exists(directory)) { }
                        else
                        {
                            Directory.CreateDirectory(directory);
                        }
                        foreach (var item in assessments)
                        {
                            // Keeps the part after the last slash as the local name; for
                            // "/upload/img/a1.png" that is "a1.png". A path without a slash is
                            // used whole, because LastIndexOf returns -1 and the substring starts
                            // at 0.
                            string fileName = item.assessmentImg.Substring(item.assessmentImg.LastIndexOf("/") + 1);
                            // Files already present are not fetched again, so each image name is
                            // downloaded once per application folder.
                            if (!File.Exists(directory + "\\" + fileName))
                            {
                                Common.SaveImage(BaseUri + item.assessmentImg, directory + "\\" + fileName, ImageFormat.Png);
                            }
                        }
                        ;
                        string directory2 = directPath + "image\\gift";
                        if (Directory.Exists(directory2)) { }
                        else
                        {
                            Directory.CreateDirectory(directory2);
                        }
                        foreach (var item in gifts)
                        {
                            string fileName = item.giftImg.Substring(item.giftImg.LastIndexOf("/") + 1);
                            if (!File.Exists(directory2 + "\\" + fileName))
                            {
                                Common.SaveImage(BaseUri + item.giftImg, directory2 + "\\" + fileName, ImageFormat.Png);
                            }
                        }
                        #endregion

                        Thread.Sleep(1000);
                        #region
                        mainWindow.Show();
                        mainWindow.Activate();

                        mainWindow.Focus();

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        if (ex != null)
                        {
                            GlobalAll.HandleException(ex);
                            // Only an AggregateException (from blocking on Result) or a
                            // WebException gets the retry path; other exceptions are only passed
                            // to HandleException.
                            if (ex is AggregateException || ex is System.Net.WebException)
                            {
                                MessageBox.Show("服务器请求失败，请重试!");
                                if (App.Dic.ContainsKey("SplashWindow"))
                                {
                                    Splashy sw = App.Dic["SplashWindow"] as Splashy;
                                    // The splash belongs to the thread that created it, so it is
                                    // closed through its own Dispatcher.
                                    sw.Dispatcher.Invoke(() =>
                                    {
                                        if (sw.Visibility == Visibility.Visible)
                                        {
                                            sw.Close();
                                        }
                                    });
                                }
                                // If the form was already closed, a fresh Login is opened so the
                                // user can try again; its constructor runs the update check again.
                                if (!this.IsVisible)
                                {
                                    Login l = new Login();
                                    l.Show();
                                }
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    error.Text = "账号或密码错误";
                    error.Visibility = Visibility.Visible;
                }
            }
        }


        private void close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Hashes the UTF-8 bytes of the text and writes each of the 16 digest bytes as two
        /// uppercase hex digits, giving 32 characters. For example, a byte value of 10 becomes
        /// "0A".
        /// </summary>
        string UserMd5(string str)
        {
            string strNew = "";
            MD5 md5 = MD5.Create();
            byte[] result = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            for (int i = 0; i < result.Length; i++)
            {
                strNew += result[i].ToString("X2");
            }
            return strNew;
        }

        private void LayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            #region 绑定用户信息
            // Clicking or tapping a hint text block moves focus to the input box under it, so the
            // overlaid hint does not block typing.
            this.textPassword.TouchDown += TextPassword_TouchDown;
            this.textPhone.TouchDown += TextPhone_TouchDown;
            this.textPassword.MouseLeftButtonDown += TextPassword_MouseLeftButtonDown;
            this.textPhone.MouseLeftButtonDown += TextPhone_MouseLeftButtonDown;
            this.textPhone1.TouchDown += TextPhone1_TouchDown;
            this.textPhone1.MouseLeftButtonDown += TextPhone1_MouseLeftButtonDown;
            this.textPassword1.TouchDown += TextPassword1_TouchDown;
            this.textPassword1.MouseLeftButtonDown += TextPassword1_MouseLeftButtonDown;

            // The path is relative, so data.bin is looked up in the process's current working
            // directory, which need not be the application folder.
            if (File.Exists("data.bin"))
            {
                FileStream fsRead = new FileStream("data.bin", FileMode.Open);
                // An empty file is skipped, leaving users null and the list empty.
                if (fsRead.Length > 0)
                {
                    //反序列化成对象
                    BinaryFormatter formatter = new BinaryFormatter();
                    // The binder is attached before Deserialize so every type named in the stream
                    // is checked; a refused type throws, and the catch below handles it.
                    formatter.Binder = new UserDataBinder();

                    try
                    {
                        // A stream holding anything other than this dictionary type becomes an
                        // empty dictionary through the as/?? pair.
                        users = formatter.Deserialize(fsRead) as Dictionary<string, model.UserInfo> ?? new Dictionary<string, model.UserInfo>();
                    }
                    catch (Exception ex)
                    {
                        // A damaged data.bin lists no saved accounts; the stream is still closed below.
                        GlobalAll.HandleException(ex);
                        users = new Dictionary<string, model.UserInfo>();
                    }

                    // Drops at most one entry per load, the one with the oldest time; for example,
                    // 9 saved accounts become 8. The trimmed set reaches disk only when SaveCount
                    // runs.
                    if (users.Count > 7)
                    {
                        var usersByTime = users.OrderBy(pair => pair.Value.time);//按时间由小到大排
                        foreach (var item in usersByTime)
                        {
                            users.Remove(item.Key);
                            break;
                        }
                    }

                    // Items appear in the dictionary's enumeration order.
                    foreach (var item in users)
                    {
                        userList.Add(item.Value);
                    }

                    // Each item is given 60 units of height. Below 350 the list fits its items,
                    // otherwise it takes grid's height; for example, 3 accounts give 180, while 6
                    // give 360 and fall back to grid.Height.
                    grid1.Height = 60 * userList.Count < 350 ? 60 * userList.Count : grid.Height;
                    lb1.ItemsSource = userList;
                }
                // Reached on both paths, including after a failed deserialize, so the file is not
                // left open.
                fsRead.Close();
                fsRead.Dispose();
            }
            #endregion
        }

        private void TextPassword1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtPassword1.Focus();
        }

        /// <summary>
        /// Marking the touch handled keeps WPF from also promoting it to a mouse press, so focus is
        /// set once.
        /// </summary>
        private void TextPassword1_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            txtPassword1.Focus();
        }

        private void TextPhone1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtPhone1.Focus();
        }

        private void TextPhone1_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            txtPhone1.Focus();
        }

        private void TextPhone_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            txtPhone.Focus();
        }
        private void TextPassword_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            txtPassword.Focus();
        }

        private void TextPhone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtPhone.Focus();
        }

        private void TextPassword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtPassword.Focus();
        }

        /// <summary>
        /// Handles a press on a saved-account item, whose sender is the item's Border. When the
        /// press lands on the item's close icon, that icon's handler runs first as the event
        /// bubbles up and sets is_del, so this handler deletes the account instead of selecting it.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            account.IsSelected = true;
            BrushConverter brushConverter = new BrushConverter();
            Border _border = sender as Border;
            _border.Background = new SolidColorBrush(Colors.White);
            var phoneBlock = Common.GetChildObject<TextBlock>(_border, "id");

            if (is_del)
            {
                // The "id" text is the dictionary key. Removing from userList updates the bound
                // list, and SaveCount rewrites data.bin without the account.
                this.userList.Remove(users[phoneBlock.Text]);
                users.Remove(phoneBlock.Text);
                SaveCount();
                is_del = false;
            }
            else
            {
                //关闭按钮显示
                var img = Common.GetChildObject<Image>(_border, "close_img");
                img.Visibility = Visibility.Visible;

                //勾掉上一个按钮的显示
                if (shownCloseImg != null && shownCloseImg != img)
                {
                    shownCloseImg.Visibility = Visibility.Hidden;
                    var border = Common.GetParentObject<Border>(shownCloseImg, "border1");
                    border.Background = (Brush)brushConverter.ConvertFrom("#0bc99d");
                }

                shownCloseImg = img;
                // Selecting an item fills the phone box with its id; the password is still typed
                // by hand.
                txtPhone.Text = phoneBlock.Text;

                Common.DoEvents();
            }
        }

        /// <summary>
        /// Overwrites data.bin with the whole users dictionary; FileMode.Create truncates any
        /// earlier content.
        /// </summary>
        private void SaveCount()
        {
            FileStream fsWrite = new FileStream("data.bin", FileMode.Create);

            //序列化
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(fsWrite, users);
            fsWrite.Close();
        }

        /// <summary>
        /// Arms deletion for the item handler that receives this press next, and clears the phone
        /// box.
        /// </summary>
        private void close_img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            is_del = true;
            this.txtPhone.Text = null;
        }

        /// <summary>
        /// Closing the login form ends the process unless a MainWindow exists. A plain close
        /// therefore quits the app, while a completed sign-in, which has already built MainWindow,
        /// does not.
        /// </summary>
        private void LayWindow_Closed(object sender, EventArgs e)
        {
            MainWindow mainwindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

            if (mainwindow == null)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Touch version of StackPanel_MouseLeftButtonDown with the same select-or-delete logic,
        /// relying on close_img_TouchDown having set is_del first. It does not call DoEvents.
        /// </summary>
        private void border1_TouchDown(object sender, TouchEventArgs e)
        {
            account.IsSelected = true;
            BrushConverter brushConverter = new BrushConverter();
            Border _border = sender as Border;
            _border.Background = new SolidColorBrush(Colors.White);
            var phoneBlock = Common.GetChildObject<TextBlock>(_border, "id");

            if (is_del)
            {
                this.userList.Remove(users[phoneBlock.Text]);
                users.Remove(phoneBlock.Text);
                SaveCount();
                is_del = false;
            }
            else
            {
                //关闭按钮显示
                var img = Common.GetChildObject<Image>(_border, "close_img");
                img.Visibility = Visibility.Visible;

                //勾掉上一个按钮的显示
                if (shownCloseImg != null && shownCloseImg != img)
                {
                    shownCloseImg.Visibility = Visibility.Hidden;
                    var border = Common.GetParentObject<Border>(shownCloseImg, "border1");
                    border.Background = (Brush)brushConverter.ConvertFrom("#0bc99d");
                }

                shownCloseImg = img;
                txtPhone.Text = phoneBlock.Text;
            }


        }

        private void close_img_TouchDown(object sender, TouchEventArgs e)
        {
            is_del = true;
            this.txtPhone.Text = null;
        }

        /// <summary>
        /// 获取版本信息
        /// </summary>
        /// <returns></returns>
        private Tuple<bool, model.UpdateInfo> GetVersionInfo(string path)
        {
            string versionXmlFilePath = string.Empty;
            if (path.Contains("VersionConfig.xml"))
            {
                versionXmlFilePath = path;
            }
            else
            {
                versionXmlFilePath += path + "VersionConfig.xml";
            }
            return DownloadHelper.GetConfigInfo(versionXmlFilePath);
        }

        /// <summary>
        /// Runs after each page load in the embedded browser. With one recorded URL it lifts the QR
        /// image into the WPF img control; with two or more it treats the second URL as the
        /// redirect, resets the list, and extracts the code.
        /// </summary>
        private void MyLogin_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (url != "")
            {
                string query = "";

                if (addressList.Count == 1)
                {
                    //加载二维码
                    foreach (HtmlElement item in MyLogin.Document.GetElementsByTagName("img"))
                    {
                        var data = Common.GetImageFromResponse(item.GetAttribute("src"));

                        var ms = new System.IO.MemoryStream(data);

                        var className = item.GetAttribute("className");

                        if (className == "qrcode lightBorder")
                        {
                            img.Source = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.Default);
                        }

                    }
                }
                else if (addressList.Count > 1)
                {
                    // Only the second URL is read. Later entries are dropped with the reset, so
                    // the next QR load starts counting again.
                    query = addressList[1].ToString();
                    addressList = new List<string>();
                }

                // In the single-URL case query stays empty, so the method returns at the check
                // below without contacting the server.
                string code = "";
                if (query.Contains("code"))
                {

                    // Takes the text between the first '=' and the next '&', or the end of the
                    // string. Tracing "x?code=ABC&state=200": '=' is at 6 and '&' at 10, so
                    // codeEnd becomes 4 and Substring(7, 3) gives "ABC". For "x?code=ABC", the
                    // length 10 minus 6 also gives 4 and the same result.
                    int equalsIndex = query.IndexOf("=");
                    int codeEnd = query.IndexOf('&', equalsIndex);
                    if (codeEnd < 0)
                    {
                        codeEnd = query.Length - equalsIndex;
                    }
                    else
                    {
                        codeEnd -= equalsIndex;
                    }

                    code = query.Substring(equalsIndex + 1, codeEnd - 1);
                }
                else
                {
                    return;
                }

                if (string.IsNullOrEmpty(code))
                    return;

                OAuth_Token oAuth_Token = new OAuth_Token();
                // The code is exchanged for an access token and openid, which are then used to
                // fetch the user's profile.
                var token = oAuth_Token.Get_token(code);
                OAuthUser_Model = oAuth_Token.Get_UserInfo(token.access_token, token.openid);

                if (OAuthUser_Model.openid != null)
                {
                    try
                    {
                        string action = "schoolApp/v1/api-pc/checkExistsWeChatUser?pcOpenId=" + OAuthUser_Model.openid;
                        var response = Task.Run(async () => await HttpRequest.TryPostAsync<model.ResponseModel<model.UserBean>>(action, new Dictionary<string, string>())).Result;
                        // Code 1 means this openid is already linked to an account, which signs in
                        // at once. -1 shows the bind form in place of the QR panel; any other code
                        // leaves the window unchanged.
                        if (response.Code == 1)
                        {
                            DoLogin(response.Data);
                        }
                        else if (response.Code == -1)
                        {
                            this.sp1.Visibility = Visibility.Visible;
                            this.g1.Visibility = Visibility.Hidden;
                            txtPhone1.Focus();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex != null)
                        {
                            GlobalAll.HandleException(ex);
                        }
                        MessageBox.Show("登录失败,请重试!");
                    }
                }

            }
        }

        /// <summary>
        /// Records every URL the browser starts to load; DocumentCompleted reads this list to tell
        /// the QR page from the redirect.
        /// </summary>
        private void MyLogin_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            url = e.Url.ToString();
            addressList.Add(url);
        }

        /// <summary>
        /// Refreshes the QR code. Clearing the list first makes the reloaded page the single entry
        /// again, so its QR image is shown.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            addressList = new List<string>();
            MyLogin.Navigate(OAuth_Token.OAuthUri + "/connect/qrconnect?appid=YOUR_WECHAT_APP_ID&redirect_uri=https%3A%2F%2Fwww.school-portal.example&response_type=code&scope=snsapi_login&state=200");
        }

        private void Image_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            // The mouse handler ignores both arguments, so nulls are passed.
            Image_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Binds the scanned identity to a phone/password account, then signs in. It needs
        /// OAuthUser_Model from a QR scan, because that openid goes into the request.
        /// </summary>
        private void login_Click1(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtPhone1.Text) || string.IsNullOrEmpty(txtPassword1.Password))
            {
                MessageBox.Show("账号和密码都不能为空");
                return;
            }
            string telephone = txtPhone1.Text;
            string password = UserMd5(txtPassword1.Password);

            try
            {
                // All values travel in the query string, with an empty form body.
                string action = "schoolApp/v1/api-pc/bindWeChatUserByPC?telephone=" + telephone + "&password=" + password + "&pcOpenId=" + OAuthUser_Model.openid;
                var result = Task.Run(async () => await HttpRequest.TryPostAsync<model.ResponseModel<object>>(action, new Dictionary<string, string>())).Result;

                if (result.Code == 1)
                {
                    // On success Data holds the account token, which is then used to fetch the
                    // user's roles.
                    HttpRequest.token = result.Data.ToString();
                    var getUser = Task.Run(async () => await HttpRequest.TryPostAsync<model.ResponseModel<List<model.UserBean>>>("schoolApp/v1/api-user/getUserRole?acctToken=" + result.Data?.ToString(), new Dictionary<string, string>())).Result;
                    // Only the first returned user signs in, carrying the bind token. An empty or
                    // null list leaves the bind form open with no message.
                    if (getUser.Data != null && getUser.Data.Count > 0)
                    {
                        var user = getUser.Data[0];
                        user.acctToken = result.Data.ToString();
                        DoLogin(user);
                    }
                }
                else if (result.Code == -1)
                {
                    // Code -1 shows the server's message, or a generic one when none is given;
                    // other codes show nothing.
                    if (result.msg == null)
                    {
                        MessageBox.Show("绑定失败!");
                    }
                    else
                    {
                        MessageBox.Show(result.msg);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("绑定失败,请重试!");
            }
        }

        /// <summary>
        /// Same post-sign-in sequence as the phone/password path, used after QR sign-in and
        /// binding. A missing teacher is reported in a message box rather than the error text, and
        /// MainWindow gets false instead of true.
        /// </summary>
        private void DoLogin(model.UserBean userBean)
        {
            GlobalAll.user = userBean;
            HttpRequest.token = userBean.acctToken;

            //绑定教师
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add("userId", userBean.userId);
            string action2 = "schoolApp/v1/hdkt_pc/getClassTeacherList";
            var response2 = Task.Run(async () => await HttpRequest.TryGetAsync<model.ResponseModel<List<model.ClassTeacher>>>(action2, dic2)).Result;
            var classTeachers = response2?.Data;
            if (classTeachers == null || classTeachers.Count == 0)
            {
                MessageBox.Show("该账号未绑定老师");
                return;
            }

            model.LoginRecord loginRecord = new model.LoginRecord()
            {
                version = currentVersion.ToString() ?? "",
                telephone = userBean.telephone,
                userName = classTeachers[0].teacherName
            };
            HttpRequest.TryPostAsync<model.ResponseModel<object>>("schoolApp/v1/hdkt_pc/addLoginRecord", new List<model.LoginRecord>() { loginRecord });

            // Constructed before this.Close below, so LayWindow_Closed sees a MainWindow and does
            // not exit the process.
            MainWindow mainWindow = new MainWindow(userBean, users, false);

            #region 获取等级资源

            string actionassessment = "schoolApp/v1/hdkt_pc/getAssessment";
            Dictionary<string, string> diccontent = new Dictionary<string, string>();
            diccontent.Add("createBy", GlobalAll.user.userId);

            try
            {
                var responseAs = Task.Run(async () => await HttpRequest.TryGetAsync<model.ResponseModel<List<model.Assessment>>>(actionassessment, diccontent)).Result;
                List<model.Assessment> assessments = responseAs.Data;

                actionassessment = "schoolApp/v1/hdkt_pc/getGift";
                var giftResponse = Task.Run(async () => await HttpRequest.TryGetAsync<model.ResponseModel<List<model.Gift>>>(actionassessment, diccontent)).Result;
                List<model.Gift> gifts = giftResponse.Data;

                //创建一个指定在单线程单元公寓STA中执行此线程的新线程。
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    Splashy sp = new Splashy();
                    App.Dic["SplashWindow"] = sp; ;
                    sp.ShowDialog();
                    sp.Activate();
                }));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                this.Close();

                #region 下载资源
                var directPath = AppDomain.CurrentDomain.BaseDirectory;
                string directory = directPath + "image\\performance";
                if (Directory.Exists(directory)) { }
                else
                {
                    Directory.CreateDirectory(directory);
                }
                // Each image is saved under its last path segment, and only when a file of that
                // name is not already present.
                foreach (var item in assessments)
                {
                    string fileName = item.assessmentImg.Substring(item.assessmentImg.LastIndexOf("/") + 1);
                    if (!File.Exists(directory + "\\" + fileName))
                    {
                        Common.SaveImage(BaseUri + item.assessmentImg, directory + "\\" + fileName, ImageFormat.Png);
                    }
                }
                ;

                string directory2 = directPath + "image\\gift";
                if (Directory.Exists(directory2)) { }
                else
                {
                    Directory.CreateDirectory(directory2);
                }
                foreach (var item in gifts)
                {
                    string fileName = item.giftImg.Substring(item.giftImg.LastIndexOf("/") + 1);
                    if (!File.Exists(directory2 + "\\" + fileName))
                    {
                        Common.SaveImage(BaseUri + item.giftImg, directory2 + "\\" + fileName, ImageFormat.Png);
                    }
                }
                #endregion

                Thread.Sleep(1000);
                #region
                mainWindow.Show();
                mainWindow.Activate();

                mainWindow.Focus();

                #endregion
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                    // Same recovery as login_Click: close the splash through its dispatcher, then
                    // reopen a Login if this one is no longer visible.
                    if (ex is AggregateException || ex is System.Net.WebException)
                    {
                        MessageBox.Show("服务器请求失败，请重试!");
                        if (App.Dic.ContainsKey("SplashWindow"))
                        {
                            Splashy sw = App.Dic["SplashWindow"] as Splashy;
                            sw.Dispatcher.Invoke(() =>
                            {
                                if (sw.Visibility == Visibility.Visible)
                                {
                                    sw.Close();
                                }
                            });
                        }
                        if (!this.IsVisible)
                        {
                            Login l = new Login();
                            l.Show();
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Hint for the bind form's phone box, shown only while that box is empty.
        /// </summary>
        private void txtPhone_TextChanged1(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtPhone1.Text) && txtPhone1.Text.Length > 0)
            {
                textPhone1.Visibility = Visibility.Hidden;
            }
            else
            {
                textPhone1.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hint for the bind form's password box, shown only while it is empty.
        /// </summary>
        private void txtPassword1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtPassword1.Password) && txtPassword1.Password.Length > 0)
            {
                textPassword1.Visibility = Visibility.Hidden;
            }
            else
            {
                textPassword1.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 只允许反序列化用户记录所需的类型
        /// </summary>
        private sealed class UserDataBinder : SerializationBinder
        {
            /// <summary>
            /// Called by BinaryFormatter for each type named in data.bin. A name that does not
            /// resolve, or is refused, throws SerializationException and stops deserialization.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("不允许的类型: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type. Generic types pass only when they sit in
            /// System.Collections.Generic or are Nullable&lt;&gt;, and every type argument passes
            /// too; Dictionary&lt;string, model.UserInfo&gt; qualifies because string is listed and
            /// model.UserInfo is declared in this assembly. Any other type must be primitive, an
            /// enum, string, DateTime, decimal, or declared in this assembly.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                    return (type.Namespace == "System.Collections.Generic" || type.GetGenericTypeDefinition() == typeof(Nullable<>))
                        && type.GetGenericArguments().All(IsAllowed);
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                    || type == typeof(decimal) || type.Assembly == typeof(UserDataBinder).Assembly;
            }
        }
    }
}
