using log4net;
using pjsua2xamarin.pjsua2;
using TaldeLia;

namespace pjsua2xamarin
{
    /// <summary>
    /// One call slot of the stack. TelephonyApplication reads and writes it under its
    /// updateControlLock; a new or disconnected slot is in the NULL state with no call.
    /// </summary>
    public class ChannelInfo
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ChannelInfo));

        public ActiveCall call = null;
        public pjsip_inv_state callState = pjsip_inv_state.PJSIP_INV_STATE_NULL;
        public pjsip_status_code callStatus;
        public string callDirection = "";
        // 0 = no media, 1 = active, 2 = local hold, 3 = remote or passive hold.
        public int mediaState = 0;
        public bool isOnHold = false;

        public void startCall(ActiveCall call, string callId, string callType, string callDirection, string remotePartyNumber, string remotePartyName, bool hasVideo, pjsip_inv_state callState)
        {
            log.Debug(string.Format("Channel start for callid:{0} type:{1} direction:{2} number:{3} name:{4} video:{5} state:{6}", callId, callType, callDirection, remotePartyNumber, remotePartyName, hasVideo, callState));
            this.call = call;
            this.callDirection = callDirection;
            this.callState = callState;
            this.callStatus = default(pjsip_status_code);
            this.mediaState = 0;
            this.isOnHold = false;
        }

        public void answerCall(pjsip_inv_state callState)
        {
            this.callState = callState;
        }

        public void disconnect()
        {
            call = null;
            callState = pjsip_inv_state.PJSIP_INV_STATE_NULL;
            callStatus = default(pjsip_status_code);
            callDirection = "";
            mediaState = 0;
            isOnHold = false;
        }
    }
}
