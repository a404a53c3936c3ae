/*
 * A stored file's record: a nullable numeric id plus name, path, URL and a separate string file
 * id.
 */
namespace RJ_Academic_Situation.model
{
    public class Attachment
    {
        public long? id { get; set; }
        public string fileName { get; set; }
        public string filePath { get; set; }
        public string fileUrl { get; set; }
        public string fileId { get; set; }
    }
}
