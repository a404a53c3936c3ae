/*
 * Marked [Serializable] for .NET serialization; time is a non-nullable DateTime.
 */
using System;

namespace RJ_Academic_Situation.model
{
    [Serializable]
    public class UserInfo
    {
        public String UserName { get; set; }
        public String userId { get; set; }
        public String telephone { get; set; }
        public DateTime time { get; set; }

    }
}
