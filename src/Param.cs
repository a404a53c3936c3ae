/*
 * Pairs a ManualResetEvent with an integer task index.
 */
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace RJ_Academic_Situation {
    public class Param {
        public ManualResetEvent mrEvent;
        public int taskIndex;
    }
}
