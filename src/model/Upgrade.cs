/*
 * Carries upgrade details entirely as strings. Versions and size stay text, so any comparison or
 * arithmetic needs parsing first.
 */
namespace RJ_Academic_Situation.model
{
    public class Upgrade
    {
        public string id { get; set; }
        public string systemType { get; set; }
        public string appPackageUrl { get; set; }
        public string currentVersion { get; set; }
        public string forceVersion { get; set; }
        public string remark { get; set; }
        public string toolUrl { get; set; }
        public string size { get; set; }
    }
}
