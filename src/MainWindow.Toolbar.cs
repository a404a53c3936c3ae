/*
 * Builds the main window's toolbar and class-panel behaviour on top of the student tiles held in
 * stu_Panel, where child 0 is the teacher tile and every later child is a student tile.
 * getTotalScore fills each Student.totalScore from the server. ShowStudentGift then subtracts the
 * summed gift scores from that total and replaces each tile's inner content with a cloned score
 * button. Multi puts the same tiles into a checked selection look without scores. Most touch
 * handlers mark the touch handled and call the matching mouse handler; several also detach that
 * mouse handler for 0.3 s with a DispatcherTimer, so the same press cannot run the action twice.
 */
using LayuiWPFStyle;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Interop;
using System.IO;
using System.Windows.Media;
using System.Windows.Markup;
using System.Threading.Tasks;
using RJ_Academic_Situation.model;
using System.Xml;
using System.CodeDom;
using System.Reflection.Emit;
using Microsoft.Win32;
using Image = System.Windows.Controls.Image;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : LayWindow
    {
        private void ShowStudentGift()
        {
            // Fetches the summed gift records for the current class and subject, then turns every
            // student tile into a checked tile whose score button shows totalScore minus the
            // gifted score. The reduced score is written back into stuList, so running this twice
            // without getTotalScore in between subtracts the gift score twice. For example, a
            // total of 10 and a gift of 4 gives 6 the first time and 2 the second.
            string action = "schoolApp/v1/hdkt_pc/getSumGiftRecord";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", class_id);
            dic.Add("subjectId", subject_id);
            // Reset before the request so that a failed or empty response leaves an empty list,
            // and each score then passes through unchanged.
            giftRecords = new List<GiftRecord>();

            // The async request runs on a pool thread and .Result blocks the caller until it
            // finishes; awaiting inside Task.Run means the continuation does not need the UI
            // thread that is being blocked.
            ResponseModel<List<GiftRecord>> responseBool = Task.Run(async () =>
                await HttpRequest.TryGetAsync<ResponseModel<List<GiftRecord>>>(action, dic)
            ).Result;
            // Code 1 is the only response code whose Data is used; any other code keeps the empty
            // list from above.
            if (responseBool.Code == 1)
            {
                if (responseBool.Data != null)
                {
                    giftRecords = responseBool.Data;
                }
            }
            // The big-screen layout uses the tiles' 3/4-suffixed named parts and the gift2
            // template; the other layout uses the 1/2-suffixed parts and gift1.
            if (is_big_screen)
            {
                // The teacher tile is hidden rather than removed, so the loop still starts at
                // index 1 to skip it.
                Grid teacher = stu_Panel.Children[0] as Grid;
                teacher.Visibility = Visibility.Collapsed;
                for (int i = 1; i < stu_Panel.Children.Count; i++)
                {
                    Grid child = stu_Panel.Children[i] as Grid;
                    // A tile carries either a deco3 or a deco4 image, and these give the two tile
                    // variants; the else branch handles tiles without deco3 by looking for deco4.
                    Image img = Common.GetChildObject<Image>(child, "deco3");
                    if (img != null)
                    {
                        // The path is taken from the application base directory, as LoadImg does,
                        // so a different working directory does not matter.
                        string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image/circle.png");
                        // The circle image is read from disk again for every tile; a missing file
                        // makes ReadAllBytes throw and stops the loop part way.
                        byte[] imageBytes = File.ReadAllBytes(imagePath);

                        MemoryStream memoryStream = new MemoryStream(imageBytes);

                        // The GDI bitmap is converted into a WPF BitmapSource first, and only then
                        // are the stream and bitmap released; if the conversion fails,
                        // ToBitmapSource returns null and the image is cleared.
                        Bitmap bmp = new Bitmap((Stream)memoryStream);
                        BitmapSource picSource = ToBitmapSource(bmp);
                        memoryStream.Close();
                        bmp.Dispose();
                        img.Source = picSource;


                        Image check = Common.GetChildObject<Image>(child, "check3");
                        if (check != null)
                        {
                            check.Visibility = Visibility.Visible;
                        }

                        // Saving the gift2 template to XAML and loading it back gives a fresh
                        // Button for this tile, because one WPF element can sit under only one
                        // parent. XamlWriter does not carry event handlers or bindings, so the
                        // clone keeps only what is serialized.
                        string xamlString = System.Windows.Markup.XamlWriter.Save(gift2);
                        StringReader stringReader = new StringReader(xamlString);
                        XmlReader xmlReader = XmlReader.Create(stringReader);
                        UIElement mVisualTree = (UIElement)System.Windows.Markup.XamlReader.Load(xmlReader);
                        Button giftButton = mVisualTree as Button;
                        giftButton.Visibility = Visibility.Visible;
                        TextBlock tb = Common.GetChildObject<TextBlock>(child, "id3");
                        if (tb != null)
                        {
                            string id = tb.Text;
                            // The tile's id text is compared with the string form of studentId, so
                            // the text must match that formatting exactly for the student to be
                            // found.
                            Student stu = stuList.Find(c => c.studentId.ToString().Equals(id));
                            int score = stu.totalScore.Value;
                            // At most one gift record counts per student: Find returns the first
                            // whose studentId equals the tile id.
                            GiftRecord giftRecord = giftRecords.Find(c => c.studentId.Equals(id));

                            if (giftRecord != null)
                            {
                                score -= giftRecord.giftScore.Value;
                            }

                            stu.totalScore = score;
                            // Zero and negative scores get their own brushes, and positive scores
                            // keep the template's colours. With a total of 3 and a gift of 5 the
                            // score is −2: the tile is disabled and added to lowScoreList.
                            if (score == 0)
                            {
                                BrushConverter converter = new BrushConverter();
                                giftButton.Background = (System.Windows.Media.Brush)converter.ConvertFrom("#E6E6E6");
                            }
                            else if (score < 0)
                            {
                                BrushConverter converter = new BrushConverter();
                                giftButton.Background = (System.Windows.Media.Brush)converter.ConvertFrom("#FFF0F0");
                                giftButton.Foreground = (System.Windows.Media.Brush)converter.ConvertFrom("#FF9A9A");
                                // A disabled tile can no longer be picked; lowScoreList keeps a
                                // reference to each disabled tile.
                                child.IsEnabled = false;
                                lowScoreList.Add(child);
                            }
                            giftButton.Content = score;

                            // The tile's second child is a Grid whose first child Grid is emptied
                            // of columns and content, so the score button ends up as its only
                            // child.
                            Grid grid = child.Children[1] as Grid;
                            Grid gridChild = grid.Children[0] as Grid;
                            gridChild.ColumnDefinitions.Clear();
                            gridChild.Children.Clear();
                            gridChild.Children.Add(giftButton);

                        }

                    }
                    else
                    {
                        // Same steps as the deco3 branch, using the deco4, check4 and id4 parts of
                        // the other tile variant.
                        Image img4 = Common.GetChildObject<Image>(child, "deco4");
                        if (img4 != null)
                        {
                            string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image/circle.png");
                            byte[] imageBytes = File.ReadAllBytes(imagePath);

                            MemoryStream memoryStream = new MemoryStream(imageBytes);

                            Bitmap bmp = new Bitmap((Stream)memoryStream);
                            BitmapSource picSource = ToBitmapSource(bmp);
                            memoryStream.Close();
                            bmp.Dispose();
                            img4.Source = picSource;

                            Image check = Common.GetChildObject<Image>(child, "check4");
                            if (check != null)
                            {
                                check.Visibility = Visibility.Visible;
                            }

                            string xamlString = System.Windows.Markup.XamlWriter.Save(gift2);
                            StringReader stringReader = new StringReader(xamlString);
                            XmlReader xmlReader = XmlReader.Create(stringReader);
                            UIElement mVisualTree = (UIElement)System.Windows.Markup.XamlReader.Load(xmlReader);
                            Button giftButton = mVisualTree as Button;
                            giftButton.Visibility = Visibility.Visible;
                        

                            TextBlock tb = Common.GetChildObject<TextBlock>(child, "id4");
                            if (tb != null)
                            {
                                string id = tb.Text;
                                Student stu = stuList.Find(c => c.studentId.ToString().Equals(id));
                                // totalScore must already hold a value here; getTotalScore is what
                                // fills it.
                                int score = stu.totalScore.Value;
                                GiftRecord giftRecord = giftRecords.Find(c => c.studentId.Equals(id));

                                if (giftRecord != null)
                                {
                                    score -= giftRecord.giftScore.Value;
                                }
                                stu.totalScore = score;
                                if (score == 0)
                                {
                                    BrushConverter converter = new BrushConverter();
                                    giftButton.Background = (System.Windows.Media.Brush)converter.ConvertFrom("#E6E6E6");
                                }
                                else if (score < 0)
                                {
                                    BrushConverter converter = new BrushConverter();
                                    giftButton.Background = (System.Windows.Media.Brush)converter.ConvertFrom("#FFF0F0");
                                    giftButton.Foreground = (System.Windows.Media.Brush)converter.ConvertFrom("#FF9A9A");
                                    child.IsEnabled = false;
                                    lowScoreList.Add(child);
                                }
                                giftButton.Content = score;

                                Grid grid = child.Children[1] as Grid;
                                Grid gridChild = grid.Children[0] as Grid;
                                gridChild.ColumnDefinitions.Clear();
                                gridChild.Children.Clear();
                                gridChild.Children.Add(giftButton);

                            }
                        }
                    }
                }
            }
            else
            {
                // Non-big-screen path: the same per-tile work as above, using the gift1 template
                // and the deco1/deco2 tile variants.
                Grid teacher = stu_Panel.Children[0] as Grid;
                teacher.Visibility = Visibility.Collapsed;
                for (int i = 1; i < stu_Panel.Children.Count; i++)
                {
                    Grid child = stu_Panel.Children[i] as Grid;
                    Image img = Common.GetChildObject<Image>(child, "deco1");
                    if (img != null)
                    {
                        string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image/circle.png");
                        byte[] imageBytes = File.ReadAllBytes(imagePath);

                        MemoryStream memoryStream = new MemoryStream(imageBytes);

                        Bitmap bmp = new Bitmap((Stream)memoryStream);
                        BitmapSource picSource = ToBitmapSource(bmp);
                        memoryStream.Close();
                        bmp.Dispose();
                        img.Source = picSource;

                        //图片勾显示
                        Image check = Common.GetChildObject<Image>(child, "check1");
                        if (check != null)
                        {
                            check.Visibility = Visibility.Visible;
                        }


                        // Clone of gift1, made for the same reason as the gift2 clone: each tile
                        // needs its own Button instance.
                        string xamlString = System.Windows.Markup.XamlWriter.Save(gift1);
                        StringReader stringReader = new StringReader(xamlString);
                        XmlReader xmlReader = XmlReader.Create(stringReader);
                        UIElement mVisualTree = (UIElement)System.Windows.Markup.XamlReader.Load(xmlReader);
                        Button giftButton = mVisualTree as Button;
                        giftButton.Visibility = Visibility.Visible;

                        TextBlock tb = Common.GetChildObject<TextBlock>(child, "id1");
                        if (tb != null)
                        {
                            string id = tb.Text;
                            Student stu = stuList.Find(c => c.studentId.ToString().Equals(id));
                            int score = stu.totalScore.Value;
                            GiftRecord giftRecord = giftRecords.Find(c => c.studentId.Equals(id));

                            if (giftRecord != null)
                            {
                                score -= giftRecord.giftScore.Value;
                            }
                            stu.totalScore = score;
                            if (score == 0)
                            {
                                BrushConverter converter = new BrushConverter();
                                giftButton.Background = (System.Windows.Media.Brush)converter.ConvertFrom("#E6E6E6");
                            }
                            else if (score < 0)
                            {
                                BrushConverter converter = new BrushConverter();
                                giftButton.Background = (System.Windows.Media.Brush)converter.ConvertFrom("#FFF0F0");
                                giftButton.Foreground = (System.Windows.Media.Brush)converter.ConvertFrom("#FF9A9A");
                                child.IsEnabled = false;
                                lowScoreList.Add(child);
                            }
                            giftButton.Content = score;

                            // Same content swap as in the big-screen path, so both layouts must
                            // keep the score slot at Children[1].Children[0].
                            Grid grid = child.Children[1] as Grid;
                            Grid gridChild = grid.Children[0] as Grid;
                            gridChild.ColumnDefinitions.Clear();
                            gridChild.Children.Clear();
                            gridChild.Children.Add(giftButton);

                        }

                    }
                    else
                    {
                        // Fallback for tiles that carry deco2 instead of deco1.
                        Image img2 = Common.GetChildObject<Image>(child, "deco2");
                        if (img2 != null)
                        {
                            string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image/circle.png");
                            byte[] imageBytes = File.ReadAllBytes(imagePath);

                            MemoryStream memoryStream = new MemoryStream(imageBytes);

                            Bitmap bmp = new Bitmap((Stream)memoryStream);
                            BitmapSource picSource = ToBitmapSource(bmp);
                            memoryStream.Close();
                            bmp.Dispose();
                            img2.Source = picSource;

                            Image check = Common.GetChildObject<Image>(child, "check2");
                            if (check != null)
                            {
                                check.Visibility = Visibility.Visible;
                            }

                            string xamlString = System.Windows.Markup.XamlWriter.Save(gift1);
                            StringReader stringReader = new StringReader(xamlString);
                            XmlReader xmlReader = XmlReader.Create(stringReader);
                            UIElement mVisualTree = (UIElement)System.Windows.Markup.XamlReader.Load(xmlReader);
                            Button giftButton = mVisualTree as Button;
                            giftButton.Visibility = Visibility.Visible;

                            TextBlock tb = Common.GetChildObject<TextBlock>(child, "id2");
                            if (tb != null)
                            {
                                string id = tb.Text;
                                Student stu = stuList.Find(c => c.studentId.ToString().Equals(id));
                                int score = stu.totalScore.Value;
                                GiftRecord giftRecord = giftRecords.Find(c => c.studentId.Equals(id));

                                if (giftRecord != null)
                                {
                                    score -= giftRecord.giftScore.Value;
                                }

                                stu.totalScore = score;

                                if (score == 0)
                                {
                                    BrushConverter converter = new BrushConverter();
                                    giftButton.Background = (System.Windows.Media.Brush)converter.ConvertFrom("#E6E6E6");
                                }
                                else if (score < 0)
                                {
                                    BrushConverter converter = new BrushConverter();
                                    giftButton.Background = (System.Windows.Media.Brush)converter.ConvertFrom("#FFF0F0");
                                    giftButton.Foreground = (System.Windows.Media.Brush)converter.ConvertFrom("#FF9A9A");
                                    child.IsEnabled = false;
                                    lowScoreList.Add(child);
                                }
                                giftButton.Content = score;

                                Grid grid = child.Children[1] as Grid;
                                Grid gridChild = grid.Children[0] as Grid;
                                gridChild.ColumnDefinitions.Clear();
                                gridChild.Children.Clear();
                                gridChild.Children.Add(giftButton);

                            }
                        }
                    }
                }
            }


        }


        /// <summary>
        /// Loads each student's score for the class and subject into stuList, matching server
        /// identityId with studentId by their string forms.
        /// </summary>
        private void getTotalScore()
        {
            //获取学情分数
            string action = "schoolApp/v1/hdkt_pc/getTotalSoreByIdentityId";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", class_id);
            dic.Add("subjectId", subject_id);
            ResponseModel<List<PersonalScore>> responseBool = Task.Run(async () =>
                await HttpRequest.TryGetAsync<ResponseModel<List<PersonalScore>>>(action, dic)
            ).Result;
            // Unlike ShowStudentGift, the response code is not checked here; only the presence of
            // Data decides the path.
            if (responseBool.Data != null)
            {
                List<PersonalScore> list = responseBool.Data;
                foreach (Student item in stuList)
                {
                    // A student with no matching entry keeps whatever totalScore it already had.
                    PersonalScore personalScore = list.Find(c => c.identityId.ToString().Equals(item.studentId.ToString()));
                    if (personalScore != null)
                    {
                        item.totalScore = personalScore.score;
                    }
                }
            }
            else
            {
                // With no data, every student is reset to 0, so later code that reads
                // totalScore.Value still finds a value.
                foreach (Student item in stuList)
                {
                    item.totalScore = 0;
                }
            }
        }

        /// <summary>
        /// Forwards the touch to the gift action with null arguments; unlike Fold or Multi, no
        /// timer guard is set up here.
        /// </summary>
        private void Gift_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            Gift_MouseLeftButtonDown(null, null);
        }


        /// <summary>
        /// The tooltip text itself is the fold state: the first branch collapses the header and the
        /// second restores it, and each branch sets the tooltip that the next press will check.
        /// </summary>
        private void Fold_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (fold.ToolTip.ToString().Equals("折叠"))
            {
                fold.ToolTip = "展开";
                // Collapsed state: the fold1 row shrinks to 20, the fold2 row to 0 and fold3 is
                // hidden; the else branch restores 65 and 45.
                fold1.Height = new GridLength(20);
                fold2.Height = new GridLength(0);
                // The relative URI resolves against the application's resources, so the icon files
                // must be built into the app at /image/.
                fold.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/image/shen.png", UriKind.Relative));
                fold3.Visibility = Visibility.Collapsed;
            }
            else
            {
                fold.ToolTip = "折叠";
                fold1.Height = new GridLength(65);
                fold2.Height = new GridLength(45);
                fold.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/image/shuo.png", UriKind.Relative));
                fold3.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Detaches the mouse handler, toggles the fold once directly, and lets the timer reattach
        /// the handler 0.3 s later. A mouse press produced by this same touch therefore finds no
        /// handler and cannot undo the toggle.
        /// </summary>
        private void Fold_TouchDown(object sender, TouchEventArgs e)
        {
            fold.MouseLeftButtonDown -= Fold_MouseLeftButtonDown;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.3);
            timer.Tick += Timer_Tick12;
            timer.Start();
            e.Handled = true;
            Fold_MouseLeftButtonDown(null, null);
        }

        private void Timer_Tick12(object sender, EventArgs e)
        {
            // The handler is removed before it is reattached, so it stands once even when two
            // touches started two timers; the timer is stopped and unsubscribed so it never fires again.
            fold.MouseLeftButtonDown -= Fold_MouseLeftButtonDown;
            fold.MouseLeftButtonDown += Fold_MouseLeftButtonDown;
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= Timer_Tick12;
        }

        /// <summary>
        /// Switches the bottom bar from bottom1 to bottom2 and gives each student tile that has a
        /// deco image the circle image and visible check mark. No score buttons are built, and
        /// tiles are not disabled by score.
        /// </summary>
        private void Multi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            bottom1.Visibility = Visibility.Collapsed;
            bottom2.Visibility = Visibility.Visible;

            if (is_big_screen)
            {
                Grid teacher = stu_Panel.Children[0] as Grid;
                // In this mode the teacher tile is disabled but stays visible, whereas
                // ShowStudentGift hides it.
                teacher.IsEnabled = false;
                for (int i = 1; i < stu_Panel.Children.Count; i++)
                {
                    Grid child = stu_Panel.Children[i] as Grid;
                    Image img = Common.GetChildObject<Image>(child, "deco3");
                    if (img != null)
                    {
                        string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image/circle.png");
                        byte[] imageBytes = File.ReadAllBytes(imagePath);

                        MemoryStream memoryStream = new MemoryStream(imageBytes);

                        Bitmap bmp = new Bitmap((Stream)memoryStream);
                        BitmapSource picSource = ToBitmapSource(bmp);
                        memoryStream.Close();
                        bmp.Dispose();
                        img.Source = picSource;


                        Image check = Common.GetChildObject<Image>(child, "check3");
                        if (check != null)
                        {
                            check.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        Image img4 = Common.GetChildObject<Image>(child, "deco4");
                        if (img4 != null)
                        {
                            string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image/circle.png");
                            byte[] imageBytes = File.ReadAllBytes(imagePath);

                            MemoryStream memoryStream = new MemoryStream(imageBytes);

                            Bitmap bmp = new Bitmap((Stream)memoryStream);
                            BitmapSource picSource = ToBitmapSource(bmp);
                            memoryStream.Close();
                            bmp.Dispose();
                            img4.Source = picSource;

                            Image check = Common.GetChildObject<Image>(child, "check4");
                            if (check != null)
                            {
                                check.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            else
            {
                // Same marking as the big-screen branch, using the deco1/deco2 and check1/check2
                // parts.
                Grid teacher = stu_Panel.Children[0] as Grid;
                teacher.IsEnabled = false;
                for (int i = 1; i < stu_Panel.Children.Count; i++)
                {
                    Grid child = stu_Panel.Children[i] as Grid;
                    Image img1 = Common.GetChildObject<Image>(child, "deco1");

                    if (img1 != null)
                    {
                        string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image/circle.png");
                        byte[] imageBytes = File.ReadAllBytes(imagePath);

                        MemoryStream memoryStream = new MemoryStream(imageBytes);

                        Bitmap bmp = new Bitmap((Stream)memoryStream);
                        BitmapSource picSource = ToBitmapSource(bmp);
                        memoryStream.Close();
                        bmp.Dispose();
                        img1.Source = picSource;

                        //图片勾显示
                        Image check = Common.GetChildObject<Image>(child, "check1");
                        if (check != null)
                        {
                            check.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        Image img2 = Common.GetChildObject<Image>(child, "deco2");
                        if (img2 != null)
                        {
                            string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image/circle.png");
                            byte[] imageBytes = File.ReadAllBytes(imagePath);

                            MemoryStream memoryStream = new MemoryStream(imageBytes);

                            Bitmap bmp = new Bitmap((Stream)memoryStream);
                            BitmapSource picSource = ToBitmapSource(bmp);
                            memoryStream.Close();
                            bmp.Dispose();
                            img2.Source = picSource;

                            Image check = Common.GetChildObject<Image>(child, "check2");
                            if (check != null)
                            {
                                check.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
        }

        private void Multi_TouchDown(object sender, TouchEventArgs e)
        {
            // Same 0.3 s detach-and-reattach guard as Fold_TouchDown, applied to the multi button.
            multi.MouseLeftButtonDown -= Multi_MouseLeftButtonDown;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.3);
            timer.Tick += Timer_Tick8;
            timer.Start();
            e.Handled = true;
            Multi_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Reattaches the multi handler once, then stops and unsubscribes this timer so it fires
        /// only once.
        /// </summary>
        private void Timer_Tick8(object sender, EventArgs e)
        {
            multi.MouseLeftButtonDown -= Multi_MouseLeftButtonDown;
            multi.MouseLeftButtonDown += Multi_MouseLeftButtonDown;
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= Timer_Tick8;
        }

        /// <summary>
        /// Hides quash and opens a new Share window each time; earlier Share windows are not looked
        /// up or reused.
        /// </summary>
        private void Share_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            quash.Visibility = Visibility.Collapsed;
            Share share = new Share();
            share.Show();
            share.Focus();
        }

        private void Share_TouchDown(object sender, TouchEventArgs e)
        {

        }

        /// <summary>
        /// Hides quash, calls canel_Click, and drops Topmost so other windows can come in front. An
        /// Assistant window that is already open is found among the application's windows and
        /// restored instead of being created again.
        /// </summary>
        private void Assistant_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            quash.Visibility = Visibility.Collapsed;
            canel_Click(null, null);
            this.Topmost = false;
            this.ShowActivated = false;
            Assistant win = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Assistant) as Assistant;
            if (win != null)
            {
                win.Visibility = Visibility.Visible;
                win.WindowState = WindowState.Normal;
                win.Focus();
            }
            else
            {
                // The Loading dialog gets its own thread because ShowDialog blocks the thread it
                // runs on; the main thread keeps running and can still build the Assistant.
                ManualResetEventSlim stored = new ManualResetEventSlim();
                Thread thread = new Thread(() =>
                {
                    Loading loading = new Loading();
                    // The dialog is published under "loading" so code outside this thread can
                    // reach it; the UI thread waits for that, so the Assistant's Loaded finds it.
                    App.Dic["loading"] = loading;
                    stored.Set();
                    loading.ShowDialog();
                });
                // WPF windows need a single-threaded apartment, so the apartment state must be set
                // before Start.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Blocks until the loading thread has stored the dialog; Set runs before
                // ShowDialog, so this wait does not depend on the dialog closing.
                stored.Wait();
                Assistant assistant = new Assistant();
                // Setting this window as Owner keeps the Assistant above it and ties the
                // Assistant's lifetime to it.
                assistant.Owner = this;
                assistant.Show();

            }
        }

        /// <summary>
        /// Same guard pattern on the assistant button; e.Handled is set twice, which has the same
        /// effect as setting it once.
        /// </summary>
        private void Assistant_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            assistant.MouseLeftButtonDown -= Assistant_MouseLeftButtonDown;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.3);
            timer.Tick += Timer_Tick7;
            timer.Start();
            e.Handled = true;
            Assistant_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Removing the handler before adding it means it is attached only once, even if this runs
        /// after an earlier tick has already restored it.
        /// </summary>
        private void Timer_Tick7(object sender, EventArgs e)
        {
            assistant.MouseLeftButtonDown -= Assistant_MouseLeftButtonDown;
            assistant.MouseLeftButtonDown += Assistant_MouseLeftButtonDown;
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= Timer_Tick7;
        }

        /// <summary>
        /// Hides this window and opens a new Glory window that is kept above others and out of the
        /// taskbar. The new window is stored in gloryWindow, replacing any earlier reference.
        /// </summary>
        private void Glory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            quash.Visibility = Visibility.Collapsed;
            canel_Click(null, null);
            this.Hide();
            gloryWindow = new Glory();
            gloryWindow.ShowInTaskbar = false;
            gloryWindow.Show();
            // Topmost is turned on only after Show, and this window drops its own Topmost, so the
            // new Glory window stays in front.
            gloryWindow.Topmost = true;
            this.Topmost = false;
        }

        private void Glory_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            Glory_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Guards border_class with the same 0.3 s detach pattern, forwarding to
        /// Grid_MouseLeftButtonDown with null arguments, so that handler must not rely on sender or
        /// e.
        /// </summary>
        private void Border_class_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            border_class.MouseLeftButtonDown -= Grid_MouseLeftButtonDown;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.3);
            timer.Tick += Timer_Tick13;
            timer.Start();
            e.Handled = true;
            Grid_MouseLeftButtonDown(null, null);
        }

        private void Timer_Tick13(object sender, EventArgs e)
        {
            border_class.MouseLeftButtonDown -= Grid_MouseLeftButtonDown;
            border_class.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= Timer_Tick13;
        }

        /// <summary>
        /// The touch handlers from here down only mark the touch handled and call their mouse
        /// handler with null arguments; they set up no timer guard.
        /// </summary>
        private void Clock_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            StackPanel_MouseLeftButtonDown_1(null, null);
        }

        private void Lottery_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            StackPanel_MouseLeftButtonDown(null, null);
        }

        private void StackPanel2_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            StackPanel_MouseLeftButtonDown_3(null, null);
        }

        private void StackPanel1_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            StackPanel_MouseLeftButtonDown_2(null, null);
        }

        /// <summary>
        /// Records the current login in the users dictionary and writes the whole dictionary to
        /// data.bin. The file path is relative, so it lands in the process's current working
        /// directory. FileMode.Create truncates any earlier file.
        /// </summary>
        private void SaveCount(List<ClassTeacher> list)
        {
            FileStream stream = new FileStream("data.bin", System.IO.FileMode.Create);
            BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            UserInfo user = new UserInfo();
            user.userId = userBean.userId;
            // The name is taken from the first ClassTeacher, so the list must hold at least one
            // entry or the indexer throws.
            user.UserName = list[0].teacherName;
            user.telephone = userBean.telephone;
            user.time = DateTime.Now;
            // Entries are keyed by telephone, and an existing entry is kept as it was. A repeat
            // login therefore does not update the stored name or time; only new numbers are added.
            if (!users.ContainsKey(user.telephone))
            {
                users.Add(user.telephone, user);
            }
            // The serialized object is the whole users dictionary, not just the new UserInfo, so
            // every type in it must be marked serializable for BinaryFormatter.
            formatter.Serialize(stream, users);
            stream.Close();
        }

        /// <summary>
        /// Bitmap TO BitmapSource
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public BitmapSource ToBitmapSource(Bitmap bmp)
        {
            // Converts a System.Drawing bitmap into a WPF BitmapSource via a GDI handle and
            // returns null if any step throws. Callers assign the result straight to Image.Source,
            // so a failure leaves the image empty.
            try
            {
                // GetHbitmap creates a new GDI bitmap handle that garbage collection does not
                // release, so each call must be paired with DeleteObject.
                IntPtr hBitmap = bmp.GetHbitmap();

                BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // The handle is deleted as soon as the BitmapSource exists; the returned source
                // does not use it after this point.
                DeleteObject(hBitmap);

                return bitmapSource;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Rebuilds the avatar path list from the PNG files in image\avatar under the application
        /// base directory. Only bigImgList is filled; smallImgList is cleared and stays empty here.
        /// </summary>
        private void LoadImg()
        {
            smallImgList.Clear();
            bigImgList.Clear();
            String path = AppDomain.CurrentDomain.BaseDirectory; //获取根目录

            // The base directory string ends in a separator, so plain concatenation gives a valid
            // path. If the folder is missing, GetFiles throws.
            string directoryPath = path + @"image\avatar";
            String[] pngFiles = Directory.GetFiles(directoryPath, "*.png");
            foreach (String filenamepath in pngFiles)
            {
                // Each stored path is cut to start at the first "image" in the full path, which
                // makes it relative. For example, C:\app\image\avatar\a.png becomes
                // image\avatar\a.png.
                int index = filenamepath.IndexOf("image");
                bigImgList.Add(filenamepath.Substring(index));
            }
        }

    }
}
