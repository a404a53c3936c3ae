/*
 * A gift for a student: picture, name and points, with the student, class, subject and creator ids
 * all kept as strings.
 */
namespace RJ_Academic_Situation.model
{
    public class Gift
    {
        public string createBy { get; set; }
        public string giftImg { get; set; }
        public string giftName { get; set; }
        public int? giftScore { get; set; }
        public string studentId { get; set; }
        public string classId { get; set; }
        public string subjectId { get; set; }
    }
}
