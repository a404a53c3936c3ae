/*
 * An assessment as plain data: id, name and picture path, with a nullable score and type.
 */
namespace RJ_Academic_Situation.model
{
    public class Assessment
    {
        public int id { get; set; }
        public string assessmentName { get; set; }
        public int? assessmentScore { get; set; }
        public int? assessmentType { get; set; }
        public string assessmentImg { get; set; }
    }
}
