/*
 * Handles the main window's student-tile actions: ticking students for a review, undoing the last
 * score, choosing the reporting period and handing out prizes. Each tile after the first child of
 * stu_Panel is a Grid. Its named parts are found by name: check1/id1/deco1 or check2/id2/deco2 in
 * the normal layout, and check3/id3/deco3 or check4/id4/deco4 when is_big_screen is set. A tile
 * counts as ticked when its check image's source does not contain "unchecked", and selectedCount
 * and totalCount hold the count shown on the send button. Each period button follows the same
 * order: open the loading dialog, grey beforeButton and highlight the new button, write startTime
 * and endTime as fixed-format strings, reset stuList and groupDetails, call ShowClassDetail, then
 * store the new button in beforeButton. Sending opens ScoreWindow modally over a Backgroud_Window,
 * and the prize actions build sendGiftList from the same tick images.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RJ_Academic_Situation.model;
using LayuiWPFStyle;
using Newtonsoft.Json;
using System.Windows.Media.Animation;
using System.Runtime.ConstrainedExecution;
using System.Drawing;
using Image = System.Windows.Controls.Image;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : LayWindow
    {
        /// <summary>
        /// Undoes the last scoring: drops the storyboard, hides the undo button, leaves selection
        /// mode through canel_Click, then posts deletes for any stored group or personal score
        /// before running startAnimation.
        /// </summary>
        private void quash_Click(object sender, RoutedEventArgs e)
        {
            storyboard = null;
            this.quash.Visibility = System.Windows.Visibility.Collapsed;
            // canel_Click returns at once when bottom2 and bottom3 are both collapsed. Otherwise
            // it only queues its reset on the dispatcher, so that reset runs after this handler,
            // and after startAnimation, has finished.
            canel_Click(null, null);
            if (GlobalAll.groupScore != null)
            {
                // showAni is cleared only when a group score is being deleted; the personal-score
                // branch leaves it as it was.
                showAni = false;
                string url = "schoolApp/v1/hdkt_pc/delGroupScore";
                List<string> ids = new List<string>();
                ids.Add(GlobalAll.groupScore.id.ToString());
                // The returned task is not awaited, so the window carries on at once, and a failed
                // delete is not seen here.
                HttpRequest.TryPostAsync<ResponseModel<object>>(url, ids.ToArray());
            }
            if (GlobalAll.personalScores != null)
            {
                string url = "schoolApp/v1/hdkt_pc/delPersonalScore";
                List<string> ids = new List<string>();
                // Every stored personal score id goes into one array, so all of them are deleted
                // by a single request.
                foreach (var item in GlobalAll.personalScores)
                {
                    ids.Add(item.id.ToString());
                }
                HttpRequest.TryPostAsync<ResponseModel<object>>(url, ids.ToArray());
                // Only the first entry's score is read, cast to int and negated, so a score of 2
                // gives an assessment_score of -2.
                assessment_score = -(int)GlobalAll.personalScores[0].score;
            }
            // startAnimation runs on every path, even when neither score object was set.
            startAnimation();
        }

        /// <summary>
        /// Collects the ticked students from the tiles and opens ScoreWindow for them. With one
        /// student it opens the single-student form, with several the group form. With none,
        /// nothing happens.
        /// </summary>
        private void send_Click(object sender, RoutedEventArgs e)
        {
            List<Student> chooses = new List<Student>();

            // The layout decides the names looked up. A tile holds only one of each pair, so the
            // second name (check4 or check2) is tried only when the first is not found.
            if (is_big_screen)
            {
                // This loop starts at index 0, while the other tile loops start at 1. A child
                // without the named images adds nothing.
                for (int i = 0; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check3");
                    if (image != null)
                    {
                        // The checked and unchecked images differ in that only the unchecked path
                        // contains "unchecked". Any other source, such as image/checked.png,
                        // counts as ticked.
                        if (!image.Source.ToString().Contains("unchecked"))
                        {
                            TextBlock textBlock = Common.GetChildObject<TextBlock>(grid, "id3");
                            if (textBlock != null)
                            {
                                string id = textBlock.Text;
                                // The student is matched by comparing studentId's string form with
                                // the tile's id text. A tile whose id is not in stuList is left
                                // out of the selection.
                                Student student = stuList.Find(c => c.studentId.ToString().Equals(id));
                                if (student != null)
                                {
                                    chooses.Add(student);
                                }
                            }
                        }
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check4");
                        if (image1 != null)
                        {
                            if (!image1.Source.ToString().Contains("unchecked"))
                            {
                                TextBlock textBlock = Common.GetChildObject<TextBlock>(grid, "id4");
                                if (textBlock != null)
                                {
                                    string id = textBlock.Text;
                                    Student student = stuList.Find(c => c.studentId.ToString().Equals(id));
                                    if (student != null)
                                    {
                                        chooses.Add(student);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                // The same collection as above, using the normal layout's names check1/id1 and
                // check2/id2.
                for (int i = 0; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check1");
                    if (image != null)
                    {
                        if (!image.Source.ToString().Contains("unchecked"))
                        {
                            TextBlock textBlock = Common.GetChildObject<TextBlock>(grid, "id1");
                            if (textBlock != null)
                            {
                                string id = textBlock.Text;
                                Student student = stuList.Find(c => c.studentId.ToString().Equals(id));
                                if (student != null)
                                {
                                    chooses.Add(student);
                                }
                            }
                        }
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check2");
                        if (image1 != null)
                        {
                            if (!image1.Source.ToString().Contains("unchecked"))
                            {
                                TextBlock textBlock = Common.GetChildObject<TextBlock>(grid, "id2");
                                if (textBlock != null)
                                {
                                    string id = textBlock.Text;
                                    Student student = stuList.Find(c => c.studentId.ToString().Equals(id));
                                    if (student != null)
                                    {
                                        chooses.Add(student);
                                    }
                                }
                            }
                        }
                    }

                }
            }

            // chooses is never null here, so only the count matters: with no ticked tile the
            // handler ends without opening anything.
            if (chooses != null && chooses.Count > 0)
            {
                // img gets the shared image path first. The single-student branch replaces it with
                // that student's avatar.
                img = "image" + imgpath;
                string name = String.Empty;
                // With several students the title is the first name followed by "等...", so three
                // ticked students show only the first one's name. The whole list goes to
                // ScoreWindow.
                if (chooses.Count > 1)
                {
                    name = chooses[0].userName + "等...";
                    // The main window is disabled before the dialogs open, and nothing in this
                    // handler enables it again.
                    this.IsEnabled = false;
                    ScoreWindow dialog = new ScoreWindow(name, chooses);
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dialog.Owner = this;
                    // The background window shares the main window's owner and top-left corner. It
                    // is shown without blocking before ShowDialog, which blocks until the score
                    // dialog closes.
                    Backgroud_Window background = new Backgroud_Window();
                    background.Owner = this;
                    background.Top = this.Top;
                    background.Left = this.Left;
                    background.ShowInTaskbar = false;
                    background.Show();
                    dialog.ShowDialog();
                }
                else
                {
                    // A single student gets the constructor that takes the student id, class_id
                    // and subject_id. That student's name is also kept in stu_name.
                    name = chooses[0].userName;
                    img = chooses[0].avatar;
                    ScoreWindow dialog = new ScoreWindow(chooses[0].studentId.ToString(), class_id, subject_id, name);
                    stu_name = name;
                    this.IsEnabled = false;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dialog.Owner = this;
                    Backgroud_Window background = new Backgroud_Window();
                    background.Owner = this;
                    background.Top = this.Top;
                    background.Left = this.Left;
                    background.ShowInTaskbar = false;
                    background.Show();
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Leaves selection mode: shows bottom1, clears the counter and both select boxes, and puts
        /// each tile's decoration back with its tick hidden and reset.
        /// </summary>
        public void canel_Click(object sender, RoutedEventArgs e)   //点击取消按钮
        {
            // When neither bottom2 nor bottom3 is visible there is no selection to undo, so no
            // work is queued.
            if (this.bottom2.Visibility == System.Windows.Visibility.Collapsed && this.bottom3.Visibility == System.Windows.Visibility.Collapsed)
            {
                return;
            }
            // BeginInvoke returns at once, and the lambda runs later on the UI thread, after the
            // calling handler has finished.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                // An empty panel has no first grid to read, so the reset stops here.
                if (this.stu_Panel == null || this.stu_Panel.Children.Count < 1) return;
                this.bottom1.Visibility = System.Windows.Visibility.Visible;
                // Only bottom2 is collapsed here; bottom3 keeps its visibility.
                this.bottom2.Visibility = System.Windows.Visibility.Collapsed;
                this.send.Content = "发送点评(0)";
                this.check_all.IsChecked = false;
                this.check_except.IsChecked = false;

                Grid grid_first = this.stu_Panel.Children[0] as Grid;
                // The counter is reset along with the label above, so a later check_except_Checked
                // computes from zero.
                selectedCount = 0;
                grid_first.IsEnabled = true;

                if (is_big_screen)
                {
                    // Index 0 is the first grid, enabled above; only the tiles after it get their
                    // decorations reset.
                    for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                    {
                        Grid grid = this.stu_Panel.Children[i] as Grid;
                        Image image = Common.GetChildObject<Image>(grid, "deco3");
                        if (image != null)
                        {
                            TextBlock textBlock = Common.GetChildObject<TextBlock>(grid, "id3");
                            // The unchecked image is used as the decoration when the tile has no
                            // id text, no matching student or a student without a decoration.
                            string decoration = "image/unchecked.png";
                            if (textBlock != null)
                            {
                                Student student = stuList.Find(c => c.studentId.ToString().Equals(textBlock.Text));
                                if (student != null)
                                {
                                    if (student.decoration != null)
                                    {
                                        decoration = student.decoration;
                                    }
                                }
                            }
                            // The file is read into memory in one step, so the Bitmap reads from a
                            // MemoryStream rather than holding the file open. A relative path
                            // resolves against the process's current directory.
                            byte[] bytes = System.IO.File.ReadAllBytes(decoration);
                            MemoryStream stream = new MemoryStream(bytes);
                            Bitmap bitmap = new Bitmap(stream);
                            // The conversion runs before the stream is closed and the bitmap is
                            // disposed, because a System.Drawing Bitmap needs its stream for as
                            // long as it is read.
                            BitmapSource bitmapSource = ToBitmapSource(bitmap);
                            stream.Close();
                            bitmap.Dispose();
                            image.Source = bitmapSource;
                            Image image1 = Common.GetChildObject<Image>(grid, "check3");
                            if (image1!=null)
                            {
                                // The tick is hidden and its source set back to unchecked, so
                                // send_Click and Send1_Click no longer count this tile as ticked.
                                image1.Visibility = System.Windows.Visibility.Collapsed;
                                string url_uncheck = "image/unchecked.png";
                                image1.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                            }
                        }
                        else
                        {
                            // Big-screen tiles that lack deco3 use the deco4/id4/check4 set, with
                            // the same steps.
                            Image image1 = Common.GetChildObject<Image>(grid, "deco4");
                            if (image1 != null)
                            {
                                TextBlock textBlock = Common.GetChildObject<TextBlock>(grid, "id4");
                                string decoration = "image/unchecked.png";
                                if (textBlock != null)
                                {
                                    Student student = stuList.Find(c => c.studentId.ToString().Equals(textBlock.Text));
                                    if (student != null)
                                    {
                                        if (student.decoration != null)
                                        {
                                            decoration = student.decoration;
                                        }
                                    }
                                }
                                byte[] bytes = System.IO.File.ReadAllBytes(decoration);
                                MemoryStream stream = new MemoryStream(bytes);
                                Bitmap bitmap = new Bitmap(stream);
                                BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                stream.Close();
                                bitmap.Dispose();
                                image1.Source = bitmapSource;
                                Image image2 = Common.GetChildObject<Image>(grid, "check4");
                                if (image2 != null)
                                {
                                    image2.Visibility = System.Windows.Visibility.Collapsed;
                                    string url_uncheck = "image/unchecked.png";
                                    image2.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The same reset for the normal layout, using deco1/id1/check1 or
                    // deco2/id2/check2.
                    for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                    {
                        Grid grid = this.stu_Panel.Children[i] as Grid;
                        Image image = Common.GetChildObject<Image>(grid, "deco1");
                        if (image != null)
                        {
                            TextBlock textBlock = Common.GetChildObject<TextBlock>(grid, "id1");
                            string decoration = "image/unchecked.png";
                            if (textBlock != null)
                            {
                                Student student = stuList.Find(c => c.studentId.ToString().Equals(textBlock.Text));
                                if (student != null)
                                {
                                    if (student.decoration != null)
                                    {
                                        decoration = student.decoration;
                                    }
                                }
                            }
                            byte[] bytes = System.IO.File.ReadAllBytes(decoration);
                            MemoryStream stream = new MemoryStream(bytes);
                            Bitmap bitmap = new Bitmap(stream);
                            BitmapSource bitmapSource = ToBitmapSource(bitmap);
                            stream.Close();
                            bitmap.Dispose();
                            image.Source = bitmapSource;
                            Image image1 = Common.GetChildObject<Image>(grid, "check1");
                            if (image1 != null)
                            {
                                image1.Visibility = System.Windows.Visibility.Collapsed;
                                string url_uncheck = "image/unchecked.png";
                                image1.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                            }
                        }
                        else
                        {
                            Image image1 = Common.GetChildObject<Image>(grid, "deco2");
                            if (image1 != null)
                            {
                                TextBlock textBlock = Common.GetChildObject<TextBlock>(grid, "id2");
                                string decoration = "image/unchecked.png";
                                if (textBlock != null)
                                {
                                    Student student = stuList.Find(c => c.studentId.ToString().Equals(textBlock.Text));
                                    if (student != null)
                                    {
                                        if (student.decoration != null)
                                        {
                                            decoration = student.decoration;
                                        }
                                    }
                                }
                                byte[] bytes = System.IO.File.ReadAllBytes(decoration);
                                MemoryStream stream = new MemoryStream(bytes);
                                Bitmap bitmap = new Bitmap(stream);
                                BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                stream.Close();
                                bitmap.Dispose();
                                image1.Source = bitmapSource;
                                Image image2 = Common.GetChildObject<Image>(grid, "check2");
                                if (image2 != null)
                                {
                                    image2.Visibility = System.Windows.Visibility.Collapsed;
                                    string url_uncheck = "image/unchecked.png";
                                    image2.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                                }
                            }
                        }
                    }
                }

            }));
        }

        /// <summary>
        /// Ticks every tile after the first and sets the counter to the full class.
        /// </summary>
        private void check_all_Checked(object sender, RoutedEventArgs e)
        {
            // The select-all and invert boxes are kept exclusive, so only one of them is ticked at
            // a time.
            this.check_except.IsChecked = false;
            if (is_big_screen)
            {
                for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check3");
                    if (image != null)
                    {
                        string url_check = "image/checked.png";
                        image.Source = new BitmapImage(new Uri(url_check, UriKind.Relative));
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check4");
                        if (image1 != null)
                        {
                            string url_check = "image/checked.png";
                            image1.Source = new BitmapImage(new Uri(url_check, UriKind.Relative));
                        }
                    }
                }
            }
            else
            {
                for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check1");
                    if (image != null)
                    {
                        string url_check = "image/checked.png";
                        image.Source = new BitmapImage(new Uri(url_check, UriKind.Relative));
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check2");
                        if (image1 != null)
                        {
                            string url_check = "image/checked.png";
                            image1.Source = new BitmapImage(new Uri(url_check, UriKind.Relative));
                        }
                    }
                }
            }
            // The counter is set from totalCount rather than counted from the tiles that were
            // changed.
            selectedCount = totalCount;
            this.send.Content = "发送点评(" + selectedCount.ToString() + ")";
            this.send.IsEnabled = true;
        }

        /// <summary>
        /// Inverts the selection of every tile after the first, and sets the counter to the number
        /// that were unticked before.
        /// </summary>
        private void check_except_Checked(object sender, RoutedEventArgs e)
        {
            this.check_all.IsChecked = false;
            if (is_big_screen)
            {
                for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check3");
                    if (image != null)
                    {
                        string url_check = "image/circle.png";
                        // An unchecked tile becomes checked, and any other source becomes
                        // unchecked.
                        if (image.Source.ToString().Contains("unchecked"))
                        {
                            url_check = "image/checked.png";
                        }
                        else
                        {
                            url_check = "image/unchecked.png";
                        }
                        image.Source = new BitmapImage(new Uri(url_check, UriKind.Relative));
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check4");
                        if (image1 != null)
                        {
                            string url_check = "image/circle.png";
                            if (image1.Source.ToString().Contains("unchecked"))
                            {
                                url_check = "image/checked.png";
                            }
                            else
                            {
                                url_check = "image/unchecked.png";
                            }
                            image1.Source = new BitmapImage(new Uri(url_check, UriKind.Relative));
                        }
                    }
                }
            }
            else
            {
                for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check1");
                    if (image != null)
                    {
                        string url_check = "image/circle.png";
                        if (image.Source.ToString().Contains("unchecked"))
                        {
                            url_check = "image/checked.png";
                        }
                        else
                        {
                            url_check = "image/unchecked.png";
                        }
                        image.Source = new BitmapImage(new Uri(url_check, UriKind.Relative));
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check2");
                        if (image1 != null)
                        {
                            string url_check = "image/circle.png";
                            if (image1.Source.ToString().Contains("unchecked"))
                            {
                                url_check = "image/checked.png";
                            }
                            else
                            {
                                url_check = "image/unchecked.png";
                            }
                            image1.Source = new BitmapImage(new Uri(url_check, UriKind.Relative));
                        }
                    }
                }
            }
            // This relies on selectedCount matching the ticks before the inversion: with 30
            // students and 12 ticked, 18 are ticked afterwards.
            selectedCount = totalCount - selectedCount;
            this.send.Content = "发送点评(" + selectedCount.ToString() + ")";
            // Inverting a full selection leaves 0, such as 30 ticked out of 30, and the send
            // button is then disabled.
            if (selectedCount == 0)
            {
                this.send.IsEnabled = false;
            }
            else
            {
                this.send.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clears every tile's tick, unless the invert box is ticked, then sets the counter to 0
        /// and disables sending.
        /// </summary>
        private void check_all_Unchecked(object sender, RoutedEventArgs e)
        {
            // check_except_Checked unticks the select-all box as its first step. While the invert
            // box is ticked this handler clears nothing, so the inverted ticks stay in place.
            if (this.check_except.IsChecked == true)
            {
                return;
            }
            if (is_big_screen)
            {
                for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check3");
                    if (image != null)
                    {
                        string url_uncheck = "image/unchecked.png";
                        image.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check4");
                        if (image1 != null)
                        {
                            string url_uncheck = "image/unchecked.png";
                            image1.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                        }
                    }
                }
            }
            else
            {
                for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check1");
                    if (image != null)
                    {
                        string url_uncheck = "image/unchecked.png";
                        image.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check2");
                        if (image1 != null)
                        {
                            string url_uncheck = "image/unchecked.png";
                            image1.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                        }
                    }
                }
            }
            // Clearing all ticks leaves nothing to send, so the counter goes to 0 and the button
            // is disabled.
            selectedCount = 0;
            this.send.Content = "发送点评(" + selectedCount.ToString() + ")";
            this.send.IsEnabled = false;
        }

        /// <summary>
        /// Opens the loading dialog while a period loads, unless one is already open.
        /// </summary>
        private void ShowLoading()
        {
            // The "loading" key in App.Dic marks an open loading dialog. While it is present, no
            // second dialog is started.
            if (!App.Dic.ContainsKey("loading"))
            {
                // The loading dialog runs on its own thread because ShowDialog blocks. The UI
                // thread has to stay free to run ShowClassDetail. It waits until the dialog is
                // stored, so requests that end at once still find it to close.
                System.Threading.ManualResetEventSlim stored = new System.Threading.ManualResetEventSlim();
                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    Loading loading = new Loading();
                    App.Dic["loading"] = loading;
                    stored.Set();
                    loading.ShowDialog();
                });
                // WPF windows can only be created on a single-threaded apartment thread, so the
                // state is set before Start.
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                stored.Wait();
            }
        }

        /// <summary>
        /// Loads the current week. The order of steps is the same in every period handler.
        /// </summary>
        private void btn_week_Click(object sender, RoutedEventArgs e)
        {
            // 本周
            ShowLoading();
            // ChangeColor reads beforeButton, so it must run before beforeButton is replaced at
            // the end.
            ChangeColor();
            RightNowColor(this.btn_week);
            DateTime startTime = MyTool.GetTimeStartByType(DateTime.Now, "Week");
            DateTime endTime = MyTool.GetTimeEndByType(DateTime.Now, "Week");
            // The week bounds are cut to whole dates before use; the end runs to 23:59:59, so the
            // last day counts, as in btn_day_Click.
            this.startTime = startTime.ToString("yyyy-MM-dd 00:00:00");
            this.endTime = endTime.ToString("yyyy-MM-dd 23:59:59");
            // A fresh stuList and a null groupDetails make ShowClassDetail rebuild from the new
            // period instead of reusing the last one.
            stuList = new List<Student>();
            groupDetails = null;
            ShowClassDetail();
            // beforeButton is updated last, so the next period click greys this button.
            beforeButton = this.btn_week;
        }

        /// <summary>
        /// Loads without a period: both bounds become empty strings instead of dates.
        /// </summary>
        private void all_Click(object sender, RoutedEventArgs e)
        {
            // 全部
            ShowLoading();
            ChangeColor();
            RightNowColor(this.all);
            // The date-picker handlers also use "" for a date that is not set, so an empty string
            // means the same here.
            this.startTime = "";
            this.endTime = "";
            stuList = new List<Student>();
            groupDetails = null;
            ShowClassDetail();
            beforeButton = this.all;
        }

        /// <summary>
        /// Highlights the button of the chosen period. BrushConverter parses the hex colour
        /// strings, and each result is cast because ConvertFrom returns object.
        /// </summary>
        private void RightNowColor(Button button)
        {
            // 当前Button
            var bc = new System.Windows.Media.BrushConverter();
            button.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#EDFFFB");
            button.BorderBrush = (System.Windows.Media.Brush)bc.ConvertFrom("#0ECA9E");
            button.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#0ECA9E");
        }

        /// <summary>
        /// This greys whichever button was active before. With hideDatePickers false, the custom date pickers
        /// stay visible.
        /// </summary>
        private void ChangeColor(bool hideDatePickers = true)
        {
            // 切换周期
            var bc = new System.Windows.Media.BrushConverter();
            // beforeButton must already refer to a button, or these assignments fail.
            beforeButton.Background = (System.Windows.Media.Brush)bc.ConvertFrom("#EEEEEE");
            beforeButton.BorderBrush = (System.Windows.Media.Brush)bc.ConvertFrom("#F2F2F2");
            beforeButton.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#A3A3A3");
            if (hideDatePickers)
            {
                this.startDate.Visibility = Visibility.Collapsed;
                this.endDate.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads today: a day D gives the bounds "D 00:00:00" and "D 23:59:59", so the whole day is
        /// covered.
        /// </summary>
        private void btn_day_Click(object sender, RoutedEventArgs e)
        {
            // 今日
            ShowLoading();
            ChangeColor();
            RightNowColor(this.btn_day);
            this.startTime = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            this.endTime = DateTime.Now.ToString("yyyy-MM-dd 23:59:59");
            stuList = new List<Student>();
            groupDetails = null;
            ShowClassDetail();
            beforeButton = this.btn_day;
        }

        /// <summary>
        /// Loads the current month. MyTool supplies its first and last day, and they are cut to
        /// whole dates like the week bounds.
        /// </summary>
        private void btn_month_Click(object sender, RoutedEventArgs e) // 本月
        {
            ShowLoading();
            ChangeColor();
            RightNowColor(this.btn_month);
            DateTime startTime = MyTool.GetTimeStartByType(DateTime.Now, "Month");
            DateTime endTime = MyTool.GetTimeEndByType(DateTime.Now, "Month");
            this.startTime = startTime.ToString("yyyy-MM-dd 00:00:00");
            this.endTime = endTime.ToString("yyyy-MM-dd 23:59:59");
            stuList = new List<Student>();
            groupDetails = null;
            ShowClassDetail();
            beforeButton = this.btn_month;
        }

        private void btn_term_Click(object sender, RoutedEventArgs e) // 本学期
        {
            // The term's first and last day come from the platform for today's date, as in
            // GiftRecordWindow. A failed lookup, or a term without both dates, leaves the period as
            // it was.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("dateTime", DateTime.Now.ToString("yyyy-MM-dd"));
            // Task.Run starts the request on a pool thread, so blocking on Result here does not
            // need the UI thread to finish the request. The window is frozen until the answer
            // arrives.
            ResponseModel<Term> term = System.Threading.Tasks.Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<Term>>("schoolApp/v1/hdkt_pc/getSchoolTerm", dic)).Result;
            // A Code other than 1, a missing Data or either date missing all count as failure. The
            // null-conditional access also covers a null Data.
            if (term == null || term.Code != 1 || term.Data?.startTime == null || term.Data.endTime == null)
            {
                MessageBox.Show("数据获取失败,请重试");
                return;
            }
            // The loading dialog opens only after the term lookup succeeds. The failure path above
            // leaves no dialog open and keeps the previous button highlighted.
            ShowLoading();
            ChangeColor();
            RightNowColor(this.btn_term);
            // Both dates are nullable and already checked above, so .Value cannot fail here.
            this.startTime = term.Data.startTime.Value.ToString("yyyy-MM-dd 00:00:00");
            this.endTime = term.Data.endTime.Value.ToString("yyyy-MM-dd 23:59:59");
            stuList = new List<Student>();
            groupDetails = null;
            ShowClassDetail();
            beforeButton = this.btn_term;
        }

        /// <summary>
        /// Switches to the custom period. Nothing loads here: the date-picker handlers load once
        /// both dates are set.
        /// </summary>
        private void btn_define_Click(object sender, RoutedEventArgs e)    // 自定义
        {
            this.startDate.Visibility = Visibility.Visible;
            this.endDate.Visibility = Visibility.Visible;
            // false keeps the two date pickers visible while the previous button is greyed.
            ChangeColor(false);
            RightNowColor(this.btn_define);
            // Storing this button lets the next period click grey it and hide the pickers.
            beforeButton = this.btn_define;
        }

        private void endDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            startTime = startDate.SelectedDate?.ToString("yyyy-MM-dd 00:00:00") ?? "";
            // The end runs to 23:59:59, so the whole end date is included.
            endTime = endDate.SelectedDate?.ToString("yyyy-MM-dd 23:59:59") ?? "";

            if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
            {
                // startTime and endTime are already overwritten before this check, even when the
                // range is rejected. Both strings are in the fixed form of the other periods.
                if (DateTime.Compare(DateTime.Parse(endTime), DateTime.Parse(startTime)) < 0)
                {
                    MessageBox.Show("结束日期要大于开始日期");
                }
                else
                {
                    ShowLoading();
                    stuList = new List<Student>();
                    groupDetails = null;
                    ShowClassDetail();
                }
            }
        }

        /// <summary>
        /// Mirrors endDate_SelectedDateChanged, so changing either picker reloads once both have a
        /// date. Start and end on the same day D give "D 00:00:00" before "D 23:59:59", so that one
        /// day loads; a start after the end shows the message and loads nothing.
        /// </summary>
        private void startDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            startTime = startDate.SelectedDate?.ToString("yyyy-MM-dd 00:00:00") ?? "";
            endTime = endDate.SelectedDate?.ToString("yyyy-MM-dd 23:59:59") ?? "";

            if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
            {
                if (DateTime.Compare(DateTime.Parse(endTime), DateTime.Parse(startTime)) < 0)
                {
                    MessageBox.Show("结束日期要大于开始日期");
                }
                else
                {
                    ShowLoading();
                    stuList = new List<Student>();
                    groupDetails = null;
                    ShowClassDetail();
                }
            }
        }

        /// <summary>
        /// Clears the tick on every tile after the first and unticks the prize select-all box.
        /// selectedCount and the send button are left as they are.
        /// </summary>
        public void empty_Click(object sender, RoutedEventArgs e)
        {
            // Check_all_Click1 reads this box before calling here, because this line clears it.
            this.check_all1.IsChecked = false;
            if (is_big_screen)
            {
                for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check3");
                    if (image != null)
                    {
                        string url_uncheck = "image/unchecked.png";
                        image.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check4");
                        if (image1 != null)
                        {
                            string url_uncheck = "image/unchecked.png";
                            image1.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                        }
                    }
                }
            }
            else
            {
                // The same clearing with the normal layout's names check1 and check2.
                for (int i = 1; i < this.stu_Panel.Children.Count; i++)
                {
                    Grid grid = this.stu_Panel.Children[i] as Grid;
                    Image image = Common.GetChildObject<Image>(grid, "check1");
                    if (image != null)
                    {
                        string url_uncheck = "image/unchecked.png";
                        image.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                    }
                    else
                    {
                        Image image1 = Common.GetChildObject<Image>(grid, "check2");
                        if (image1 != null)
                        {
                            string url_uncheck = "image/unchecked.png";
                            image1.Source = new BitmapImage(new Uri(url_uncheck, UriKind.Relative));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 全选 in prize mode ticks every tile that still takes a click, as a click on it would;
        /// the tiles ShowStudentGift disabled for a balance below zero stay out. Unticking clears
        /// every tile.
        /// </summary>
        private void Check_all_Click1(object sender, RoutedEventArgs e)
        {
            // The state is read before empty_Click, which unticks the box.
            bool all = this.check_all1.IsChecked == true;
            empty_Click(null, null);
            if (!all)
            {
                return;
            }
            // The box is ticked again, because empty_Click cleared it.
            this.check_all1.IsChecked = true;
            for (int i = 1; i < this.stu_Panel.Children.Count; i++)
            {
                Grid grid = this.stu_Panel.Children[i] as Grid;
                // Tiles whose Grid is disabled are skipped.
                if (grid.IsEnabled)
                {
                    // The grid is passed as the sender with no event arguments, as a click on it
                    // would be. Because every tick was cleared first, each call starts from an
                    // unticked tile.
                    Student1_MouseLeftButtonDown(grid, null);
                }
            }
        }

        /// <summary>
        /// 发放 in prize mode: the ticked students become sendGiftList, and AddGiftWindow gives each
        /// of them the gift and its points. Afterwards the list is emptied, the ticks are cleared
        /// and the balances counted again. Nothing happens when no tile is ticked.
        /// </summary>
        private void Send1_Click(object sender, RoutedEventArgs e)
        {
            // A new list is built on each click, so students from an earlier send are not carried
            // over.
            sendGiftList = new List<Student>();
            for (int i = 1; i < this.stu_Panel.Children.Count; i++)
            {
                Grid grid = this.stu_Panel.Children[i] as Grid;
                // A tile is one of the four layouts, so of check1 to check4 it holds one, with the
                // id of the same number.
                for (int n = 1; n <= 4; n++)
                {
                    Image image = Common.GetChildObject<Image>(grid, "check" + n);
                    TextBlock textBlock = Common.GetChildObject<TextBlock>(grid, "id" + n);
                    // The tick test is the same as in send_Click: any source without "unchecked"
                    // counts as ticked.
                    if (image != null && textBlock != null && !image.Source.ToString().Contains("unchecked"))
                    {
                        // Students are matched by comparing the studentId's string form with the
                        // tile's id text. An id that is not in stuList is skipped.
                        Student student = stuList.Find(c => c.studentId.ToString().Equals(textBlock.Text));
                        if (student != null)
                        {
                            sendGiftList.Add(student);
                        }
                    }
                }
            }
            if (sendGiftList.Count == 0)
            {
                return;
            }
            // gift2_Click runs while sendGiftList still holds the ticked students. The list is
            // cleared only after it returns.
            gift2_Click(null, null);
            sendGiftList = null;
            empty_Click(null, null);
            // Called with no sender or event arguments, as the step that counts the balances again
            // after the gifts.
            Gift_MouseLeftButtonDown(null, null);
        }
    }
}
