/*
 * Holds a signed-in user's profile, almost entirely as text: ids, flags such as vip and isLeader,
 * and VIP start and end times. Only roleId, firstLogin and openVip are typed, and all three are
 * nullable.
 */
using System;

namespace RJ_Academic_Situation.model
{
    public class UserBean
    {
        public string id { get; set; }
        public string userId { get; set; }
        public string userName { get; set; }
        public string className { get; set; }
        public string token { get; set; }//这是学生用户的token
        /// <summary>
        /// This is text, while Student.classId is int?, so matching the two needs a conversion.
        /// </summary>
        public string classId { get; set; }
        public string gradeName { get; set; }
        public string gradeNum { get; set; }
        public string classNum { get; set; }
        public String schoolId { get; set; }
        public String openId { get; set; }
        public Nullable<int> roleId { get; set; }
        public String roleName { get; set; }
        public String telephone { get; set; }
        public string vip { get; set; }
        public String personCode { get; set; }
        public string organizeName { get; set; }
        /// <summary>
        /// Both VIP bounds are strings, unlike firstLogin and openVip, so date comparisons need
        /// parsing first.
        /// </summary>
        public String vipStartTime { get; set; }
        public String vipEndTime { get; set; }
        public string isDormManager { get; set; }
        public String isGradeLeader { get; set; }
        public string image { get; set; }
        public string isLeader { get; set; }
        public string cid { get; set; }
        public String acctToken { get; set; }
        public DateTime? firstLogin { get; set; }
        public DateTime? openVip { get; set; }
        public string studentId { get; set; }
        public string relationship { get; set; }
        public string type { get; set; }
        public string currentName { get; set; }
    }
}
