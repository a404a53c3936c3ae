/*
 * Holds a term's optional start and end times; either may be null.
 */
using System;

namespace RJ_Academic_Situation.model
{
    public class Term
    {
        public DateTime? startTime { set; get; }
        public DateTime? endTime { set; get; }
    }
}
