/*
 * Shows gift-exchange records for the class and subject selected in the open MainWindow, filtered
 * by a time range. Each filter button sets itself as active, restores the colors of the previously
 * active button held in beforeButton, writes startTime and endTime, and sends a getGiftRecord
 * request. The returned list goes to LoadList, which rewrites each record's display text and binds
 * the list to the grid. The custom filter only shows two date pickers, and their change handlers
 * send the request once both dates are set. The term filter first asks getSchoolTerm for the term
 * bounds. Every request runs through Task.Run and is blocked on with .Result, so the UI thread
 * waits for each response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// GiftRecordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GiftRecordWindow : LayuiWPFStyle.LayWindow
    {
        /// <summary>
        /// The button currently painted as active. ChangeColor greys whatever this points to, so
        /// each filter handler must call ChangeColor before reassigning it, or the old button stays
        /// highlighted.
        /// </summary>
        private Button beforeButton;
        private MainWindow  mainWindow;
        /// <summary>
        /// Current range as "yyyy-MM-dd HH:mm:ss" text. The "all" filter sets both to empty
        /// strings, and the picker handlers use empty to mean no date picked. The fields stay null
        /// after LayWindow_Loaded, which builds its own range inline.
        /// </summary>
        private string startTime =null;
        private  string endTime = null;
        public GiftRecordWindow()
        {
            InitializeComponent();
            // Student list, class and subject ids are all read from the first open MainWindow, so
            // this window assumes one is already open; otherwise mainWindow is null.
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            // The window starts out marked as on the day filter, matching the today range that
            // LayWindow_Loaded requests, so the first filter click greys btn_day.
            beforeButton = btn_day;
        }
        //全部
        private void all_Click(object sender, RoutedEventArgs e)
        {
            // Greys the previous button and hides the date pickers in case the custom filter had
            // shown them.
            ChangeColor(true);
            RightNowColor(all);
            // The fields are cleared, but the request below adds no startTime or endTime keys at
            // all, so only class, subject and creator are sent.
            startTime = "";
            endTime = "";
            beforeButton = all;

            string Action = "schoolApp/v1/hdkt_pc/getGiftRecord";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", mainWindow.class_id);
            dic.Add("subjectId", mainWindow.subject_id);
            dic.Add("createBy", GlobalAll.user.userId);
            try
            {
                // Task.Run moves the async call off the UI thread and .Result blocks until it
                // finishes, so the window does not respond meanwhile. A failure surfaces as an
                // AggregateException, which the catch below takes like any other exception.
                var httpResult2 = Task.Run(async () => await HttpRequest.TryGetAsync<RJ_Academic_Situation.model.ResponseModel<List<RJ_Academic_Situation.model.GiftRecord>>>(Action, dic)).Result;
                // Only Code 1 is handled as success. Any other code shows the retry message and
                // leaves the grid's current rows in place.
                if (httpResult2.Code == 1)
                {
                    var tempList = httpResult2.Data;
                    LoadList(tempList);
                }
                else
                {
                    MessageBox.Show("获取数据失败,请重试");
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("获取数据失败,请重试");
            }
            
          
        }

        //最近一天数据
        private void btn_day_Click(object sender, RoutedEventArgs e)
        {
            ChangeColor(true);
            RightNowColor(btn_day);
            // The zeros and the 23:59:59 in these formats are not DateTime specifiers and are
            // copied as text, so only the date part follows the clock. At any time of day the
            // range covers that whole day.
            startTime = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            endTime = DateTime.Now.ToString("yyyy-MM-dd 23:59:59");
            beforeButton = btn_day;

            string Action = "schoolApp/v1/hdkt_pc/getGiftRecord";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", mainWindow.class_id);
            dic.Add("subjectId", mainWindow.subject_id);
            dic.Add("startTime", startTime);
            dic.Add("endTime", endTime);
            dic.Add("createBy", GlobalAll.user.userId);
            try
            {
                var httpResult2 = Task.Run(async () => await HttpRequest.TryGetAsync<RJ_Academic_Situation.model.ResponseModel<List<RJ_Academic_Situation.model.GiftRecord>>>(Action, dic)).Result;
                if (httpResult2.Code == 1)
                {
                    var tempList = httpResult2.Data;
                    LoadList(tempList);
                }
                else
                {
                    MessageBox.Show("获取数据失败,请重试");
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("获取数据失败,请重试");
            }
        }

        //最近一周数据
        private void btn_week_Click(object sender, RoutedEventArgs e)
        {
            ChangeColor(true);
            RightNowColor(btn_week);
            // Week bounds come from MyTool; only their date part is kept, and the time is fixed to
            // 00:00:00 for the start and 23:59:59 for the end, so the whole last day is included.
            DateTime weekStartTime = MyTool.GetTimeStartByType(DateTime.Now, "Week");
            DateTime weekEndTime = MyTool.GetTimeEndByType(DateTime.Now, "Week");
            startTime = weekStartTime.ToString("yyyy-MM-dd 00:00:00");
            endTime = weekEndTime.ToString("yyyy-MM-dd 23:59:59");
            beforeButton = btn_week;

            string Action = "schoolApp/v1/hdkt_pc/getGiftRecord";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", mainWindow.class_id);
            dic.Add("subjectId", mainWindow.subject_id);
            dic.Add("startTime", startTime);
            dic.Add("endTime", endTime);
            dic.Add("createBy", GlobalAll.user.userId);
            try
            {
                var httpResult2 = Task.Run(async () => await HttpRequest.TryGetAsync<RJ_Academic_Situation.model.ResponseModel<List<RJ_Academic_Situation.model.GiftRecord>>>(Action, dic)).Result;
                if (httpResult2.Code == 1)
                {
                    var tempList = httpResult2.Data;
                    LoadList(tempList);
                }
                else
                {
                    MessageBox.Show("获取数据失败,请重试");
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("获取数据失败,请重试");
            }
        }

        //最近一月数据
        private void btn_month_Click(object sender, RoutedEventArgs e)
        {
            ChangeColor(true);
            RightNowColor(btn_month);
            // Same pattern as the week filter, using MyTool's month start and end: the range runs
            // from the start day's midnight to the last second of the end day.
            DateTime monthStartTime = MyTool.GetTimeStartByType(DateTime.Now, "Month");
            DateTime monthEndTime = MyTool.GetTimeEndByType(DateTime.Now, "Month");
            startTime = monthStartTime.ToString("yyyy-MM-dd 00:00:00");
            endTime = monthEndTime.ToString("yyyy-MM-dd 23:59:59");
            beforeButton = btn_month;

            string Action = "schoolApp/v1/hdkt_pc/getGiftRecord";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", mainWindow.class_id);
            dic.Add("subjectId", mainWindow.subject_id);
            dic.Add("startTime", startTime);
            dic.Add("endTime", endTime);
            dic.Add("createBy", GlobalAll.user.userId);
            try
            {
                var httpResult2 = Task.Run(async () => await HttpRequest.TryGetAsync<RJ_Academic_Situation.model.ResponseModel<List<RJ_Academic_Situation.model.GiftRecord>>>(Action, dic)).Result;
                if (httpResult2.Code == 1)
                {
                    var tempList = httpResult2.Data;
                    LoadList(tempList);
                }
                else
                {
                    MessageBox.Show("获取数据失败,请重试");
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("获取数据失败,请重试");
            }
        }

        //本学期数据
        private void btn_term_Click(object sender, RoutedEventArgs e)
        {
            ChangeColor(true);
            RightNowColor(btn_term);
            // beforeButton is set before the term lookup, so the term button stays highlighted
            // even when the lookup fails and the method returns early.
            beforeButton = btn_term;
            // Today's date, without a time part, is the only parameter of the term lookup.
            string dateTime = DateTime.Now.ToString("yyyy-MM-dd");
            //获取学期开始时间和结束时间
            string Action1 = "schoolApp/v1/hdkt_pc/getSchoolTerm";
            Dictionary<string, string> dic1 = new Dictionary<string, string>();
            dic1.Add("dateTime", dateTime);
            try
            {
                // Returns a Term whose nullable start and end dates become the range for the
                // record request that follows.
                var httpResult1 = Task.Run(async () => await HttpRequest.TryGetAsync<RJ_Academic_Situation.model.ResponseModel<RJ_Academic_Situation.model.Term>>(Action1, dic1)).Result;
                if (httpResult1.Code == 1)
                {
                    var data = httpResult1.Data;
                    // startTime and endTime are nullable here; a term without both fails .Value
                    // and is handled below like a failed lookup.
                    startTime = data.startTime.Value.ToString("yyyy-MM-dd 00:00:00");
                    endTime = data.endTime.Value.ToString("yyyy-MM-dd 23:59:59");
                }
                else
                {
                    MessageBox.Show("数据获取失败,请重试");
                    // Returning here skips the record request. The grid keeps its previous rows,
                    // and startTime and endTime still hold the previous filter's values.
                    return;
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("数据获取失败,请重试");
                return;
            }
            //获取数据
            string Action = "schoolApp/v1/hdkt_pc/getGiftRecord";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", mainWindow.class_id);
            dic.Add("subjectId", mainWindow.subject_id);
            dic.Add("startTime", startTime);
            dic.Add("endTime", endTime);
            dic.Add("createBy", GlobalAll.user.userId);
            try
            {
                var httpResult2 = Task.Run(async () => await HttpRequest.TryGetAsync<RJ_Academic_Situation.model.ResponseModel<List<RJ_Academic_Situation.model.GiftRecord>>>(Action, dic)).Result;
                if (httpResult2.Code == 1)
                {
                    var tempList = httpResult2.Data;
                    LoadList(tempList);
                }
                else
                {
                    MessageBox.Show("获取数据失败,请重试");
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("获取数据失败,请重试");
            }
            
        }

        //自定义
        private void btn_define_Click(object sender, RoutedEventArgs e)
        {
            // The custom filter sends no request itself. It shows the pickers and marks itself
            // active, and data is loaded only from the picker change handlers.
            startDate.Visibility = Visibility.Visible;
            endDate.Visibility = Visibility.Visible;
            // Passing false keeps the just-shown pickers visible while the previous button is
            // greyed.
            ChangeColor(false);
            RightNowColor(btn_define);
            beforeButton = btn_define;
        }

        /// <summary>
        /// Paints the given button with the active colors. BrushConverter parses each hex string
        /// into a brush, and ChangeColor applies the matching inactive colors.
        /// </summary>
        private void RightNowColor(Button button)
        {
            BrushConverter bc = new BrushConverter();
            button.Background = (Brush)bc.ConvertFrom("#EDFFFB");
            button.BorderBrush = (Brush)bc.ConvertFrom("#0ECA9E");
            button.Foreground = (Brush)bc.ConvertFrom("#0ECA9E");
        }

        /// <summary>
        /// Only btn_define passes false. Every other filter hides the pickers. Hidden keeps their
        /// layout space, unlike Collapsed.
        /// </summary>
        private void ChangeColor(bool hideDatePickers =true)
        {
            BrushConverter bc = new BrushConverter();
            beforeButton.Background = (Brush)bc.ConvertFrom("#EEEEEE");
            beforeButton.BorderBrush = (Brush)bc.ConvertFrom("#F2F2F2");
            beforeButton.Foreground = (Brush)bc.ConvertFrom("#A3A3A3");
            if (hideDatePickers)
            {
                startDate.Visibility = Visibility.Hidden;
                endDate.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Reads both pickers rather than just the sender, so a change to either date re-evaluates
        /// the full range. The end-picker handler below does the same work.
        /// </summary>
        private void startDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each picker gives its date in the same form as the other filters, or an empty string
            // when nothing is picked, so no request is made until both dates are set.
            startTime = startDate.SelectedDate?.ToString("yyyy-MM-dd 00:00:00") ?? "";
            // The end runs to 23:59:59, so the range includes the whole end day.
            endTime = endDate.SelectedDate?.ToString("yyyy-MM-dd 23:59:59") ?? "";
            // A request is sent only when both dates are present. Clearing either picker empties
            // that field and sends nothing.
            if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
            {
                // Both strings are parsed back from text built in the formats above. When the end
                // day is the day before the start day, its 23:59:59 is still earlier than the
                // start's 00:00:00, so the message shows. Picking the same day for both passes,
                // because 23:59:59 is later than 00:00:00.
                if (DateTime.Compare(DateTime.Parse(endTime), DateTime.Parse(startTime)) < 0)
                {
                    // The rejected range stays in startTime and endTime, and the grid is not
                    // reloaded.
                    MessageBox.Show("结束日期要大于开始日期");
                }
                else
                {
                    string Action = "schoolApp/v1/hdkt_pc/getGiftRecord";
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("classId", mainWindow.class_id);
                    dic.Add("subjectId", mainWindow.subject_id);
                    dic.Add("startTime", startTime);
                    dic.Add("endTime", endTime);
                    dic.Add("createBy", GlobalAll.user.userId);
                    try
                    {
                        var httpResult2 = Task.Run(async () => await HttpRequest.TryGetAsync<RJ_Academic_Situation.model.ResponseModel<List<RJ_Academic_Situation.model.GiftRecord>>>(Action, dic)).Result;
                        if (httpResult2.Code == 1)
                        {
                            var tempList = httpResult2.Data;
                            LoadList(tempList);
                        }
                        else
                        {
                            MessageBox.Show("获取数据失败,请重试");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex != null)
                        {
                            GlobalAll.HandleException(ex);
                        }
                        MessageBox.Show("获取数据失败,请重试");
                    }
                   
                }
            }
        }

        /// <summary>
        /// Same logic as startDate_SelectedDateChanged, wired to the end picker so that setting the
        /// second date, in either order, triggers the request.
        /// </summary>
        private void endDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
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
                    string Action = "schoolApp/v1/hdkt_pc/getGiftRecord";
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("classId", mainWindow.class_id);
                    dic.Add("subjectId", mainWindow.subject_id);
                    dic.Add("startTime", startTime);
                    dic.Add("endTime", endTime);
                    dic.Add("createBy", GlobalAll.user.userId);
                    try
                    {
                        var httpResult2 = Task.Run(async () => await HttpRequest.TryGetAsync<RJ_Academic_Situation.model.ResponseModel<List<RJ_Academic_Situation.model.GiftRecord>>>(Action, dic)).Result;
                        if (httpResult2.Code == 1)
                        {
                            var tempList = httpResult2.Data;
                            LoadList(tempList);
                        }
                        else
                        {
                            MessageBox.Show("获取数据失败,请重试");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex != null)
                        {
                            GlobalAll.HandleException(ex);
                        }
                        MessageBox.Show("获取数据失败,请重试");
                    }

                }
            }
        }


        /// <summary>
        /// Requests today's range directly rather than through btn_day_Click, so beforeButton stays
        /// btn_day and the range fields stay null.
        /// </summary>
        private void LayWindow_Loaded(object sender, RoutedEventArgs e)
        {

            string Action = "schoolApp/v1/hdkt_pc/getGiftRecord";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("classId", mainWindow.class_id);
            dic.Add("subjectId", mainWindow.subject_id);
            // The range is built the same way as in btn_day_Click: from midnight to 23:59:59 of
            // the current day.
            dic.Add("startTime", DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
            dic.Add("endTime", DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
            dic.Add("createBy", GlobalAll.user.userId);
            try
            {
                var httpResult2 = Task.Run(async () => await HttpRequest.TryGetAsync<RJ_Academic_Situation.model.ResponseModel<List<RJ_Academic_Situation.model.GiftRecord>>>(Action, dic)).Result;
                if (httpResult2.Code == 1)
                {
                    var tempList = httpResult2.Data;
                    LoadList(tempList);
                }
                else
                {
                    // A non-1 code only shows the message, and the window stays open with an empty
                    // grid.
                    MessageBox.Show("获取数据失败,请重试");
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    GlobalAll.HandleException(ex);
                }
                MessageBox.Show("获取数据失败,请重试");
                // Unlike every filter handler, an exception during the first load closes the
                // window after the message.
                this.Close();
            }
        }

        /// <summary>
        /// Rewrites the display text of each record in place, then binds the list. The list must
        /// not be null, because foreach would throw. Every caller invokes this inside its try
        /// block, so a null Data ends in the retry message, and on first load it also closes the
        /// window.
        /// </summary>
        private void LoadList(List<RJ_Academic_Situation.model.GiftRecord> list)
        {
            string className = mainWindow.selectedclassName;
            // The class name defaults to MainWindow's selected name and is replaced by the teacher
            // entry whose class id and subject class id, compared as strings, match the ids used
            // in the request.
            var teacherClass = GlobalAll.teacher.Find(c => c.classId.ToString().Equals(mainWindow.class_id) && c.subjectClassId.ToString().Equals(mainWindow.subject_id));
            if (teacherClass != null)
            {
                className = teacherClass.className;
            }
            // Each record is matched to a student by comparing the student id as a string. A
            // record with no matching student in stuList keeps the text the server sent.
            foreach (var item in list)
            {
                var student = mainWindow.stuList.Find(c => c.studentId.ToString().Equals(item.studentId));
                if (student != null)
                {
                    // A gift score of 5 becomes "-5分", shown as points deducted.
                    item.giftScoreName = "-" + item.giftScore.ToString()+"分";
                    // The gift name becomes one sentence: "兑换", gift name, "给", class name, "的",
                    // student name, "同学". The server's gift name is overwritten, so calling this
                    // twice on the same objects would nest the text.
                    item.giftName = "兑换" + item.giftName + "给" + className + "的" + student.userName + "同学";
                }
            }
            // Assigning ItemsSource replaces all rows in the grid with this list.
            dg1.ItemsSource = list;
        }
    }
}
