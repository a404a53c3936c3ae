/*
 * A score given to a group entry, with the assessment, group, class, subject and user it belongs
 * to; GlobalAll.groupScore holds the last one stored.
 */
namespace RJ_Academic_Situation.model
{
    public class GroupScore
    {
        public long? id { get; set; }
        public int? score { get; set; }
        public int? assessmentType { get; set; }
        public int? assessmentId { get; set; }
        public long? groupDetailId { get; set; }
        public long? groupId { get; set; }
        public long? classId { get; set; }
        public int? subjectId { get; set; }
        public string userId { get; set; }
    }
}
