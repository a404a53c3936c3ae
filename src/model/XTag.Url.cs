/*
 * Adds a settable url string to the partial XTag class.
 */
using System;

namespace RJ_Academic_Situation.model
{
    public partial class XTag
    {
        public String url { get; set; }
    }
}
