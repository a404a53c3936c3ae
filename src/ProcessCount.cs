namespace RJ_Academic_Situation
{
    /// <summary>
    /// The countdown that the Timer window shows: the seconds left, counted off one at a time.
    /// </summary>
    public class ProcessCount
    {
        private int totalSecond;

        public ProcessCount(int totalSecond)
        {
            this.totalSecond = totalSecond;
        }

        /// <summary>
        /// Counts one second off; false once no time was left.
        /// </summary>
        public bool ProcessCountDown()
        {
            if (totalSecond <= 0)
            {
                return false;
            }
            totalSecond--;
            return true;
        }

        public string GetMinute()
        {
            return (totalSecond / 60).ToString("00");
        }

        public string GetSecond()
        {
            return (totalSecond % 60).ToString("00");
        }
    }
}
