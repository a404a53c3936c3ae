/*
 * One class the teacher takes, with its school, grade, subject and role; the signed-in teacher's
 * list of these is held in GlobalAll.teacher.
 */
namespace RJ_Academic_Situation.model
{
    public class ClassTeacher
    {
        public long? classId { get; set; }
        public long? subjectClassId { get; set; }
        public long? schoolId { get; set; }
        public string className { get; set; }
        public string gradeName { get; set; }
        public int? gradeNum { get; set; }
        public int? roleId { get; set; }
        public string subjectName { get; set; }
        public string teacherName { get; set; }
        /// <summary>
        /// A token string carried with each class entry.
        /// </summary>
        public string token { get; set; }
    }
}
