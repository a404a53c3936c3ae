/*
 * A class group paired with the list of its detail entries.
 */
using System.Collections.Generic;

namespace RJ_Academic_Situation.model
{
    public class GroupBean
    {
        public ClassGroup group { get; set; }
        public List<GroupDetail> groupDetailBeans { get; set; }
    }
}
