/*
 * One entry of a class group: its ids, name and number, picture, student number, user name and
 * total score, with rank and sort kept as strings.
 */
using System.Collections.Generic;

namespace RJ_Academic_Situation.model
{
    public class GroupDetail
    {
        public long? id { get; set; }
        public long? groupId { get; set; }
        public long? classId { get; set; }
        public long? studentId { get; set; }
        public string groupDetailName { get; set; }
        public int groupNumber { get; set; }
        /// <summary>
        /// Nested entries, each holding only a nullable identity id.
        /// </summary>
        public List<GroupDetailTo> groupDetailTos { get; set; }
        public string img { get; set; }
        public string rank { get; set; }
        public string sort { get; set; }
        public int? stuNo { get; set; }
        public int totalScore { get; set; }
        public string userName { get; set; }
    }
}
