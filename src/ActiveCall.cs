/*
 * Wraps one pjsua2 call. The library invokes the overridden callbacks on state, transaction, media
 * and replace events, and each callback turns the event into calls on the static
 * TelephonyApplication, which holds the shared account, audio manager, dashboard and call
 * bookkeeping. Outgoing calls start with createNewCall, which builds a SIP URI and hands it to
 * makeCall. Remote numbers and names are parsed from URIs and raw headers by getNumber and
 * getDisplayName. The isDisconnected flag is set by onCallState on DISCONNECTED and by
 * terminateCall under TelephonyApplication._terminationLock, so TelephonyApplication.TerminateCall
 * runs through terminateCall at most once per instance.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using log4net;
using pjsua2xamarin;
using pjsua2xamarin.pjsua2;

namespace TaldeLia
{
    public class ActiveCall : Call
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Call));

        public int vi;
        /// <summary>
        /// Holds 0 while the call is live and 1 once DISCONNECTED has been seen or terminateCall
        /// has run; terminateCall reads it to decide whether to act.
        /// </summary>
        public int isDisconnected;
        public VideoWindow vidWin;
        public VideoPreview vidPrev;
        /// <summary>
        /// Refreshed on every state change from the remote video count in CallInfo, so it follows
        /// the latest offer rather than the initial one.
        /// </summary>
        public bool hasVideo;

        public string Name { get; set; }
        public string Number { get; set; }
        public DateTime TimeStamp { get; set; }
        public string State { get; set; }
        /// <summary>
        /// Set in onCallMediaState to the call's audio port for the latest active audio entry; it
        /// stays null until media first becomes active.
        /// </summary>
        public AudioMedia audioMedia { get; set; }
        public string uuid { get; set; }
        public string callType { get; set; }
        public AudioMediaPlayer audiomediaplayer { get; set; }

        // Constructor
        public ActiveCall(TelephonyAccount acc, int call_id) : base(acc, call_id)
        {
            audioMedia = null;
            TimeStamp = DateTime.Now;
            // Each instance gets its own GUID, separate from the pjsua call id; it tags the log
            // lines and is the key passed to TelephonyApplication.TerminateCall.
            uuid = Guid.NewGuid().ToString();
            vidWin = null;
            vidPrev = null;
            callType = "";
        }

        /// <summary>
        /// Re-reads the remote URI and refreshes Name and Number from it. A URI that does not fit
        /// the pattern leaves both properties unchanged and is only logged.
        /// </summary>
        public void updateCallInfo()
        {
            try
            {
                CallInfo ci = getInfo();
                string remoteUri = ci.remoteUri;

                // The URI must be in angle brackets. For example, "Front Desk"
                // <sip:1001@pbx>;tag=x gives name Front Desk, user 1001 and host pbx. A bare
                // sip:1001@pbx has no brackets, so it does not match.
                Regex r = new Regex(@"^(""(?<name>[^""]+)""\s)?<(sip|sips):(?<user>[^@]+)@(?<host>[^>]+)>(;(?<params>.*))?$", RegexOptions.IgnoreCase);
                Match m = r.Match(remoteUri);

                if (m.Success)
                {
                    // Without a quoted display name the user part is used as the name, so
                    // <sip:1001@pbx> sets both Name and Number to 1001.
                    if (m.Groups["name"].Value.Equals(string.Empty))
                    {
                        Name = m.Groups["user"].Value;
                    }
                    else
                    {
                        Name = m.Groups["name"].Value;
                    }

                    Number = m.Groups["user"].Value;
                    string host = m.Groups["host"].Value;
                    string paramsStr = m.Groups["params"].Value;
                }
                else
                {
                    log.Info("Invalid URI : " + remoteUri + " for : callId : " + ci.callIdString);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error in updateCallInfo Error:{0} ", e));
            }
        }

        /// <summary>
        /// Sets Number and Name, with Name falling back to the number when name is empty, then
        /// dials. Any exception, including a null name, lands in the catch below rather than
        /// reaching the caller.
        /// </summary>
        public void createNewCall(string number, string name, bool isVideo, string tagValue, string tagName)
        {
            try
            {
                Number = number;
                if (name.Equals(string.Empty))
                {
                    Name = number;
                }
                else
                {
                    Name = name;
                }

                // An empty or null registrarServer falls back to the domain. For number 2005 and
                // domain d, the target is <sip:2005@d>. The same isVideo and tag values go to
                // getPRM in both branches.
                if (string.IsNullOrEmpty(ConfigureProperties.registrarServer))
                {
                    makeCall("<sip:" + number + "@" + ConfigureProperties.domain + ">", TelephonyApplication.getPRM(isVideo, tagValue, tagName));
                }
                else
                {
                    makeCall("<sip:" + number + "@" + ConfigureProperties.registrarServer + ">", TelephonyApplication.getPRM(isVideo, tagValue, tagName));
                }
            }
            catch (Exception ex)
            {
                // On failure the number is taken out of the shared dialed-numbers collection under
                // its own lock, so that entry no longer records the number as being dialed.
                lock (TelephonyApplication.currentDialedNumbers) TelephonyApplication.currentDialedNumbers.Remove(number);
                // This recognises the audio-device error only by this exact message text. Only
                // then is the dashboard told; every other failure is just logged.
                if (ex.Message.Contains("A device ID has been used that is out of range for your system"))
                {
                    log.Error("Error in createNewCall while missing audio device for " + number, ex);
                    TelephonyApplication.dashBoard.audiomikeerror("Could not Connetc the call");
                }
                else
                {
                    log.Error("Error while creating call for " + number, ex);
                }
            }
        }

        // Notification when call state has changed.
        public override void onCallState(OnCallStateParam prm)
        {
            // Maps each pjsip invite state to one TelephonyApplication call: CALLING and INCOMING
            // register the call as OUT or IN, EARLY and CONNECTING pass along the last status
            // code, CONFIRMED marks it answered, and DISCONNECTED tears it down. Any exception is
            // logged by message only.
            try
            {
                CallInfo ci = getInfo();
                DateTime timeConnected = DateTime.Now;
                int callId = ci.id;
                string stateText = ci.stateText;
                if (ci.lastStatusCode != pjsip_status_code.PJSIP_SC_TRYING && ci.lastStatusCode != pjsip_status_code.PJSIP_SC_RINGING)
                {
                    pjsip_status_code reason = ci.lastStatusCode;
                }

                pjsip_inv_state state = ci.state;
                string sipCallId = ci.callIdString;
                string sipAddress = "";
                // A remote video count of 0 means audio only; any other count marks the call as
                // video for the startCall calls below.
                hasVideo = (ci.remVideoCount != 0);

                string remoteNumber = getNumber(ci.remoteUri);
                string remoteName = getDisplayName(ci.remoteUri);

                log.Info(string.Format("CallState of {0} : {1}: {2} : {3}: is : {4} => {5} statuscode:{6}", uuid, ci.id, ci.callIdString, getNumber(ci.remoteUri), ci.state, ci.stateText, ci.lastStatusCode));

                if (state == pjsip_inv_state.PJSIP_INV_STATE_CALLING)
                {
                    TelephonyApplication.startCall(this, callId, sipCallId, sipAddress, "OUT", remoteNumber, remoteName, hasVideo, pjsip_inv_state.PJSIP_INV_STATE_CALLING);
                }
                else if (state == pjsip_inv_state.PJSIP_INV_STATE_INCOMING)
                {
                    TelephonyApplication.startCall(this, callId, sipCallId, sipAddress, "IN", remoteNumber, remoteName, hasVideo, pjsip_inv_state.PJSIP_INV_STATE_INCOMING);
                }
                else if (state == pjsip_inv_state.PJSIP_INV_STATE_EARLY)
                {
                    TelephonyApplication.updateCallState(callId, pjsip_inv_state.PJSIP_INV_STATE_EARLY, ci.lastStatusCode);
                }
                else if (state == pjsip_inv_state.PJSIP_INV_STATE_CONNECTING)
                {
                    TelephonyApplication.updateCallState(callId, pjsip_inv_state.PJSIP_INV_STATE_CONNECTING, ci.lastStatusCode);
                }
                else if (state == pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED)
                {
                    TelephonyApplication.answerCall(this, callId, pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED);
                }
                else if (state == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED)
                {
                    // The channel is torn down before the flag is set; once the flag is 1, a later
                    // terminateCall will not call TelephonyApplication.TerminateCall again.
                    TelephonyApplication.disconnectChannel(this, sipCallId, callId, remoteNumber);
                    isDisconnected = 1;
                }
                else
                {
                    log.Info("CallState : UNKNOWN - UNKNOWN " + sipCallId);
                }
            }
            catch (Exception e)
            {
                log.Error("Error : " + e.Message);
            }
        }

        /// <summary>
        /// Reads the Remote-Party-ID and Call-ID headers from the raw message behind the
        /// transaction event and forwards the display name for that SIP call id. If the header text
        /// is null or empty, getDisplayName yields an empty string.
        /// </summary>
        public override void onCallTsxState(OnCallTsxStateParam prm)
        {
            string rpid = TelephonyAccount.GetHeaderData(prm.e.body.tsxState.src.rdata.wholeMsg, "Remote-Party-ID");
            string callid = TelephonyAccount.GetHeaderData(prm.e.body.tsxState.src.rdata.wholeMsg, "Call-ID");

            TelephonyApplication.updateCallData(callid, getDisplayName(rpid));
        }

        /// <summary>
        /// Extracts the caller and the Replaces and Call-ID headers only to log them; prm is left
        /// untouched and no call state changes here.
        /// </summary>
        public override void onCallReplaceRequest(OnCallReplaceRequestParam prm)
        {
            try
            {
                // Extract headers
                string fromHeader = TelephonyAccount.GetHeaderData(prm.rdata.wholeMsg, "From");
                string remoteNumber = getNumber(fromHeader);
                string remoteName = getDisplayName(fromHeader);
                string replacesCallid = TelephonyAccount.GetHeaderData(prm.rdata.wholeMsg, "Replaces");  // which call is replaced
                string newCallId = TelephonyAccount.GetHeaderData(prm.rdata.wholeMsg, "Call-ID");        // new call id to replace

                log.Info("Initiate ReplacesCall:" + replacesCallid + " New Callid:" + newCallId + "-" + remoteNumber);
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error in onCallReplaceRequest Error:{0}", e));
            }
        }

        /// <summary>
        /// Treats the text after the first underscore in the re-INVITE's User-Agent as the serving
        /// host's name. A change of host means failover, so calls tied to the previous host are
        /// dropped.
        /// </summary>
        public override void onCallRxReinvite(OnCallRxReinviteParam prm)
        {
            if (prm.rdata != null)
            {
                log.Info(prm.rdata.wholeMsg);
                try
                {
                    var userAgent = extractUserAgent(prm.rdata.wholeMsg);
                    // For a User-Agent of A_node2_x, the parts are A, node2 and x, and node2 is
                    // compared. A value with no underscore yields one part and is ignored.
                    string[] userAgentParts = userAgent.Split('_');
                    if (userAgentParts.Length > 1 && !string.IsNullOrEmpty(userAgentParts[1]))
                    {
                        if (!string.Equals(TelephonyApplication.callHostname, userAgentParts[1]))
                        {
                            if (!string.IsNullOrEmpty(TelephonyApplication.callHostname))
                            {
                                log.Info("Onbased onCallRxReinvite of changing hostname oldhostname:" + TelephonyApplication.callHostname + " vs newHostName:" + userAgentParts[1] + " then clear all cureent calls");
                                // Calls are dropped using the old hostname before it is
                                // overwritten; the first hostname ever seen is simply stored, with
                                // nothing dropped.
                                TelephonyApplication.dropFailoverCalls(TelephonyApplication.callHostname);
                                TelephonyApplication.callHostname = userAgentParts[1];
                            }
                            else
                            {
                                TelephonyApplication.callHostname = userAgentParts[1];
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error onCallRxReinvite in fetching user-agent" + ex?.ToString());
                }
            }
        }
        /// <summary>
        /// Returns null for a null or empty message, an empty string when no User-Agent line
        /// exists, or the trimmed header value.
        /// </summary>
        private string extractUserAgent(string sipMessage)
        {
            string userAgentValue = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(sipMessage))
                {
                    return null;
                }
                // Multiline lets ^ and $ match at each header line. Because $ matches before the
                // \n of a CRLF line, the captured value keeps the \r, which Trim then removes.
                Match match = Regex.Match(sipMessage, @"^User-Agent:\s*(.+)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

                userAgentValue = match.Success ? match.Groups[1].Value.Trim() : "";
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error in extractUserAgent error:{0}", e));
            }

            return userAgentValue;
        }
        /// <summary>
        /// Registers the call that takes over from this one as a new incoming call. The ActiveCall
        /// is built on TelephonyApplication.acc with the new pjsua id, and its number and name are
        /// filled from the new call's remote URI.
        /// </summary>
        public override void onCallReplaced(OnCallReplacedParam prm)
        {
            try
            {
                log.Info(string.Format("Detect Replaced for new Channel:{0}", prm.newCallId));

                // Build new ActiveCall with same account
                ActiveCall newCall = new ActiveCall(TelephonyApplication.acc, prm.newCallId);
                // The name and number come from the new call's info, not from this call's.
                CallInfo ci = newCall.getInfo();
                string remoteNumber = getNumber(ci.remoteUri);
                string remoteName = getDisplayName(ci.remoteUri);
                newCall.Number = remoteNumber;
                newCall.Name = remoteName;

                log.Info(string.Format("Add new call on Replaced call:{0}-{1}-{2}-{3}", ci.id, newCall.uuid, ci.callIdString, remoteNumber));

                // The new call is always started as IN in the INCOMING state with video off,
                // whatever media the replaced call had.
                TelephonyApplication.startCall(newCall, ci.id, ci.callIdString, callType, "IN", remoteNumber, remoteName, false, pjsip_inv_state.PJSIP_INV_STATE_INCOMING);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in onCallReplaced Error:{0}", ex));
            }
        }

        /// <summary>
        /// Returns the leading digits after sip:, or an empty string when there are none or when
        /// sipAddress is null; the null case throws inside Regex.Match and the catch handles it.
        /// </summary>
        private string getNumber(string sipAddress)
        {
            string senderNumber = "";

            try
            {
                // An optional + is skipped, so sip:+4455@h gives 4455. For sip:alice@h and
                // sips:123@h there is no match, and the result is empty. The match is
                // case-sensitive.
                string pattern = @"sip:\+?(\d+)";
                Match match = Regex.Match(sipAddress, pattern);
                if (match.Success)
                {
                    senderNumber = match.Groups[1].Value;
                }
            }
            catch (Exception)
            {
                log.Error("Error in getNumber for " + sipAddress);
            }

            return senderNumber;
        }

        /// <summary>
        /// Returns the quoted display name, or the text before the &lt; trimmed, or else falls back
        /// to getNumber. For "Front Desk" &lt;sip:1001@pbx&gt; this gives Front Desk; for Reception
        /// &lt;sip:1001@pbx&gt; it gives Reception.
        /// </summary>
        private string getDisplayName(string fromUri)
        {
            try
            {
                // The closing quote is searched from index 1, so endQuote is either -1 or at least
                // 1. An unclosed quote skips this branch and falls through to getNumber.
                if (fromUri.StartsWith("\""))
                {
                    int endQuote = fromUri.IndexOf("\"", 1);
                    if (endQuote > 0)
                    {
                        return fromUri.Substring(1, endQuote - 1);
                    }
                }
                else if (fromUri.Contains("<"))
                {
                    // <sip:1001@pbx> yields an empty string here, and it is returned as is without
                    // falling back to the number.
                    return fromUri.Substring(0, fromUri.IndexOf("<")).Trim();
                }
            }
            catch (Exception)
            {
                log.Error("Error in ExtractDisplayName for " + fromUri);
            }

            // Reached for null input (via the catch), unclosed quotes and text without <, so the
            // result may be digits or empty.
            return getNumber(fromUri);
        }

        /// <summary>
        /// Check-and-set under the shared termination lock lets only the first caller, across all
        /// calls that use the lock, trigger TelephonyApplication.TerminateCall for this instance.
        /// Later callers and calls already seen as DISCONNECTED just log.
        /// </summary>
        public int terminateCall()
        {
            log.Info("Locking for Terminating " + uuid);
            lock (TelephonyApplication._terminationLock)
            {
                log.Info("Lock aquired for Terminating " + uuid);
                if (isDisconnected == 0)
                {
                    log.Info("Executing Terminate " + uuid);
                    isDisconnected = 1;
                    TelephonyApplication.TerminateCall(this, uuid);
                    log.Info("Executed Terminate " + uuid);
                }
                else
                {
                    log.Info("Already Terminate " + uuid + ". Sending to remove the call");
                }
                // The flag is returned from inside the lock. Whichever branch ran, the value is
                // non-zero.
                return isDisconnected;
            }
        }

        /// <summary>
        /// First checks the audio device and, if it is missing, starts a recovery in the background
        /// without waiting for it. Then, for each media entry, it wires active audio to the sound
        /// devices, shows active video, or reports hold state to TelephonyApplication.
        /// </summary>
        public override void onCallMediaState(OnCallMediaStateParam prm)
        {
            if (!TelephonyApplication.IsAudioDeviceConnected(TelephonyApplication.audMgr) || !TelephonyApplication.IsAudioDriverAlive(TelephonyApplication.audMgr))
            {
                log.Warn("Audio device not available. Attempting recovery...");
                // The task runs in the background and nothing waits for it. The media loop below
                // proceeds at once with whatever devices exist now, and the dashboard is told only
                // if the reset reports failure.
                Task.Run(async () =>
                {
                    if (!await TelephonyApplication.ResetAudioDevices())
                    {
                        log.Error("Still Audio Device Failed Not Connected");
                        TelephonyApplication.dashBoard.audiomikeerror("Audio Error, Check Audiodevice or Reconnect the HeadSet");
                    }
                });
            }
            CallInfo ci = null;
            try
            {
                // If the call info cannot be read, the method returns silently and no media state
                // is reported.
                ci = getInfo();
            }
            catch (Exception) { return; }
            // Iterate over all the call media to connect
            CallMediaInfoVector cmiv = ci.media;
            // The state codes passed to updateActiveCallState are 1 for active, 2 for local hold
            // and 3 for remote hold. Statuses other than these are ignored.
            for (int i = 0; i < cmiv.Count; i++)
            {
                CallMediaInfo cmi = cmiv[i];

                if (cmi.type == pjmedia_type.PJMEDIA_TYPE_AUDIO && cmi.status == pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE)
                {
                    log.Info(string.Format("Call {0} is Audio active.", ci.id));
                    TelephonyApplication.updateActiveCallState(ci.id, 1);

                    try
                    {
                        AudioMedia captureDev = TelephonyApplication.audMgr.getCaptureDevMedia();
                        AudioMedia playbackDev = TelephonyApplication.audMgr.getPlaybackDevMedia();
                        if (captureDev != null &&
                            playbackDev != null)
                        {

                            // The media index in CallInfo selects the call's audio port. It is
                            // stored on the instance as well as used here.
                            audioMedia = getAudioMedia((int)cmi.index);     // get the associated audio media with the call
                            if (audioMedia == null)
                            {
                                log.Error("On onCallMediaState audioMedia is null");
                                TelephonyApplication.TriggerAudioReset();
                                // Breaks out of the whole loop, so media entries after this one,
                                // such as a video entry, are not processed in this callback.
                                break;
                            }
                            // Connect the call audio media to sound device
                            audioMedia.startTransmit(playbackDev);
                            // The call port feeds playback and the capture device feeds the call,
                            // giving two-way audio; both links are needed for each side to hear.
                            captureDev.startTransmit(audioMedia);
                        }
                        else
                        {
                            log.Error("On onCallMediaState capturedevice and playbackdevice is null");
                            TelephonyApplication.TriggerAudioReset();
                        }

                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed connecting active media ports: " + ex.Message);
                        TelephonyApplication.TriggerAudioReset();
                    }
                }
                else if (cmi.type == pjmedia_type.PJMEDIA_TYPE_VIDEO && cmi.status == pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE)
                {
                    log.Info(string.Format("Call {0} is Video active.", ci.id));
                    TelephonyApplication.updateActiveCallState(ci.id, 1);
                    // Both preview updates receive the same window id from the media info.
                    TelephonyApplication.updatePreviewWindowreal(cmi.videoWindow);
                    TelephonyApplication.updatePreviewWindow(cmi.videoWindow);
                }
                else if (cmi.status == pjsua_call_media_status.PJSUA_CALL_MEDIA_LOCAL_HOLD)
                {
                    log.Info(string.Format("Call {0} is on local hold.", ci.id));
                    // Hold is checked on status alone, so any media type on hold reports 2 or 3.
                    // Active media are matched only for audio and video types.
                    TelephonyApplication.updateActiveCallState(ci.id, 2);
                }
                else if (cmi.status == pjsua_call_media_status.PJSUA_CALL_MEDIA_REMOTE_HOLD)
                {
                    log.Info(string.Format("Call {0} is on remote hold.", ci.id));
                    TelephonyApplication.updateActiveCallState(ci.id, 3);
                }
            }
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC, truncated toward zero, so 1970-01-01 00:01:30.9 gives 90.
        /// DateTime subtraction ignores Kind, so a local value such as TimeStamp is counted as if
        /// its clock reading were UTC.
        /// </summary>
        public static long ConvertToEpochSeconds(DateTime dateTime)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(dateTime - epoch).TotalSeconds;
        }
    }
}
