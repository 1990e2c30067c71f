using log4net;
using TaldeLia;

namespace pjsua2xamarin
{
    /// <summary>
    /// The call counts last pushed by TelephonyApplication.updateCallSummary from the SIP thread,
    /// and the mute state, read from the UI thread.
    /// </summary>
    public class CallSummary
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CallSummary));

        private readonly object _lock = new object();
        private int total = 0;
        private int early = 0;
        private int ringing = 0;
        private int active = 0;
        private int hold = 0;
        private volatile bool isMute = false;

        public void updateSummary(int total, int early, int ringing, int active, int hold, ActiveCall activeCall, ActiveCall holdCall)
        {
            lock (_lock)
            {
                this.total = total;
                this.early = early;
                this.ringing = ringing;
                this.active = active;
                this.hold = hold;
            }
            log.Debug(string.Format("Summary total:{0} early:{1} ringing:{2} active:{3} hold:{4} activeCall:{5} holdCall:{6}", total, early, ringing, active, hold, activeCall?.Number, holdCall?.Number));
        }

        /// <summary>Every call the stack holds, in any state.</summary>
        public int getActiveCalls()
        {
            lock (_lock) { return total; }
        }

        /// <summary>Outgoing calls in early media (183).</summary>
        public int getInProgressCalls()
        {
            lock (_lock) { return early; }
        }

        public int getRingingCalls()
        {
            lock (_lock) { return ringing; }
        }

        /// <summary>Confirmed calls not on hold.</summary>
        public int answeredCalls()
        {
            lock (_lock) { return active; }
        }

        public int getCallsOnHold()
        {
            lock (_lock) { return hold; }
        }

        public bool getMuteStatus()
        {
            return isMute;
        }

        public void updateMute(bool muteStatus)
        {
            isMute = muteStatus;
        }
    }
}
