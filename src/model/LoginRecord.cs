/*
 * A sign-in record holding the program version, telephone and user name.
 */
namespace RJ_Academic_Situation.model
{
    public class LoginRecord
    {
        public string version { get; set; }
        public string telephone { get; set; }
        public string userName { get; set; }
    }
}
