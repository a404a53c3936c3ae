using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using static RJ_Academic_Situation.MyTool;
using System.Windows.Controls;
using System.Media;

namespace RJ_Academic_Situation
{
    public class MyViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one flag is shared by every instance. While it is true, the setters skip the
        /// sync between preset and dates, and StartDate takes a start after the end. It starts true
        /// so that the constructor's preset does not call UpdateDates, and the constructor lowers it
        /// once that preset is set.
        /// </summary>
        public static bool firstTime = true;

        private string _selectedTimePeriod;
        private DateTime _startDate;
        private DateTime _endDate;
        public MyViewModel()
        {
            _startDate = DateTime.Today;
            _endDate = DateTime.Today;

            SelectedTimePeriod = "今天";
            firstTime = false;
        }
        #region DP



        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string SelectedTimePeriod
        {
            get
            {
                return _selectedTimePeriod;
            }
            set
            {
                if (_selectedTimePeriod != value)
                {
                    _selectedTimePeriod = value;
                    OnPropertyChanged(nameof(SelectedTimePeriod)); // 使用 nameof
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedTimePeriod)));

                    if (!firstTime)
                    {
                        UpdateDates(); // 根据选择更新日期
                    }
                }
            }
        }

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                if (_startDate != value)
                {
                    // While firstTime is raised the presets set both dates, so a start after the
                    // old end passes. A refused value leaves the field unchanged and raises no
                    // notification.
                    if (!firstTime && value > EndDate)
                    {
                        MessageBox.Show("开始日期不能少于结束日期");
                        return;
                    }
                    _startDate = value;
                    OnPropertyChanged(nameof(StartDate));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StartDate)));

                    if (!firstTime)
                    {
                        UpdateTimePeriod();
                    }
                }
            }
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                if (_endDate != value)
                {
                    if (value < StartDate)
                    {
                        MessageBox.Show("结束日期不能少于开始日期");
                        return;
                    }

                    _endDate = value;
                    OnPropertyChanged(nameof(EndDate));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EndDate)));

                    if (!firstTime)
                    {
                        UpdateTimePeriod();
                    }
                }
            }
        }
        // ObservableCollection to store time period options
        public static ObservableCollection<string> TimePeriods { get; set; } = new ObservableCollection<string>
    {
        "今天",
        "本周",
        "本月",
        "全部"
    };
        #endregion

        #region 方法
        private void UpdateDates()
        {
            // Raised before the assignments below so the date setters do not call UpdateTimePeriod
            // and loop back here, nor refuse a new start after the old end; lowered after them.
            firstTime = true;
            switch (SelectedTimePeriod)
            {
                case "今天":
                    StartDate = DateTime.Today;
                    EndDate = DateTime.Today;
                    break;
                case "本周":
                    StartDate = GetTimeStartByType(DateTime.Now, "Week");
                    EndDate = GetTimeEndByType(DateTime.Now, "Week");
                    break;
                case "本月":
                    StartDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    // First of the month plus one month minus one day gives the month's last day:
                    // March 1 gives April 1, then March 31.
                    EndDate = StartDate.AddMonths(1).AddDays(-1); // 本月最后一天
                    break;
                case "全部":
                    StartDate = new DateTime(2023, 1, 1);
                    EndDate = DateTime.Today;
                    break;
            }
            firstTime = false;
        }
        private void UpdateTimePeriod()
        {
            // Keeps the SelectedTimePeriod assignments below from calling UpdateDates. It is
            // lowered again once the period is set.
            firstTime = true;
            // 检查是否符合“今天”
            if (StartDate == DateTime.Today && EndDate == DateTime.Today)
            {
                SelectedTimePeriod = "今天";
                firstTime = false;
            }
            // 检查是否符合“本周”
            else if (StartDate.ToShortDateString() == GetTimeStartByType(DateTime.Now, "Week").ToShortDateString() && EndDate == GetTimeEndByType(DateTime.Now, "Week"))
            {
                SelectedTimePeriod = "本周";
                firstTime = false;

            }
            else if (StartDate == new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1) &&
                     EndDate == StartDate.AddMonths(1).AddDays(-1))
            {
                SelectedTimePeriod = "本月";
                firstTime = false;

            }
            // 检查是否符合“全部”
            else if (StartDate == new DateTime(2023, 1, 1) && EndDate == DateTime.Today)
            {
                SelectedTimePeriod = "全部";
                firstTime = false;

            }
            else
            {

                // 添加自定义选项（如果还没添加）
                if (!TimePeriods.Contains("自定义"))
                {
                    TimePeriods.Add("自定义");
                }
                SelectedTimePeriod = "自定义";
                firstTime = false;
            }
        }
        #endregion

    }
}
