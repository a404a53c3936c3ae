/*
 * One grouping of a class, keyed by id, with its class, subject and creator.
 */
namespace RJ_Academic_Situation.model
{
    public class ClassGroup
    {
        public long id { get; set; }
        public long? classId { get; set; }
        public int? subjectId { get; set; }
        public long? createBy { get; set; }
    }
}
