using System;
using System.Text.RegularExpressions;
using System.Timers;
using log4net;
using pjsua2xamarin;
using pjsua2xamarin.pjsua2;

namespace TaldeLia
{
    public class TelephonyAccount : Account
    {
        public string incomingNumber;
        static readonly ILog log = LogManager.GetLogger(typeof(TelephonyAccount));
        public string remoteNumber;
        public static DashBoard dashboard;

        /// <summary>
        /// Only logs when the account is finalized; it releases nothing.
        /// </summary>
        ~TelephonyAccount()
        {
            log.Debug("Account being unloaded");
        }

        public override void onRegState(OnRegStateParam prm)
        {
            try
            {
                // Exceptions are logged and swallowed here and in the other callbacks, because
                // they run on the SIP library's callback thread.
                var info = getInfo();
                String statusText = info.regIsActive == true ? "Registered" : "Unregistered";

                log.Info("Registration update : " + statusText + " ");
                if (info.regIsActive)
                {
                    TelephonyApplication.StopRetryRegistration();

                    // Once registered, the registration expiry is reset to the configured interval
                    // and the account is modified so re-registrations use it.
                    TelephonyApplication.accCfg.regConfig.timeoutSec = (uint)ConfigureProperties.REGISTRATION_SECONDS;
                    TelephonyApplication.acc.modify(TelephonyApplication.accCfg);
                    TelephonyApplication.registrationSuccessUpdate.UpdateEpochToCurrentTime();
                    // The network monitor is hooked up and started only on the first successful
                    // registration; the flag keeps later re-registrations from adding another
                    // handler or starting it again.
                    if (!TelephonyApplication.isInitNetworkMonitorStarted)
                    {
                        TelephonyApplication.isInitNetworkMonitorStarted = true;
                        NetworkMonitor.Instance.OnNetworkStatusChanged += (isUp) =>
                        {
                            if (isUp)
                            {
                                log.Info("Initially network monitor Status is UP");
                            }
                            else
                            {
                                log.Info("Initially network monitor Status is DOWN");
                            }
                        };
                        NetworkMonitor.Instance.Start();
                    }
                    else
                    {
                        TelephonyApplication.StopRetryRegistration();
                    }
                }
                else
                {
                    log.Info("Registration Failed, attempting again");
                    // Every failed or inactive registration state asks for another retry, so
                    // retrying keeps going until a registration succeeds and stops it.
                    TelephonyApplication.StartRetryRegistration();
                }
                // The dashboard gets the raw SIP status code of the registration attempt, whether
                // it succeeded or failed.
                TelephonyApplication.dashBoard.registrationStatus(prm.code.ToString());
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error in onRegState Error:{0}", e));
            }
        }

        public void forceRegistration()
        {
            try
            {
                log.Info("Forcing re-registration");
                setRegistration(true);
            }
            catch (Exception e)
            {
                log.Error($"Error while forceing registration", e);
            }
        }

        public string findNumber(string sipAddress)
        {
            string number = "";
            try
            {

                // Takes the digits after "sip:" and an optional "+". For example,
                // "sip:+15551234@host" gives "15551234". A URI with no digits there gives "".
                string patternNumber = @"sip:\+?(\d+)";
                Match match = Regex.Match(sipAddress, patternNumber);

                if (match.Success)
                {
                    number = match.Groups[1].Value;
                }
            }
            catch (Exception e)
            {
                log.Error($"Error in findNumber for remoteuri: "+ sipAddress+" Error:"+ e);
            }
            return number;
        }

        public string findIpAddress(string sipAddress)
        {
            string ipAddress = "";
            try
            {
                // IndexOf returns -1 when there is no '@', so atIndex becomes 0 and the check
                // below leaves the result empty. The host ends at the first ':' (port) or ';'
                // (parameter), or else runs to the end of the string.
                int atIndex = sipAddress.IndexOf('@') + 1;
                int endIndex = sipAddress.IndexOfAny(new char[] { ':', ';' }, atIndex);

                if (atIndex > 0)
                {
                    if (endIndex > atIndex)
                    {
                        ipAddress = sipAddress.Substring(atIndex, endIndex - atIndex);
                    }
                    else
                    {
                        ipAddress = sipAddress.Substring(atIndex);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error($"Error in findIpAddress for remoteuri: " + sipAddress + " Error:" + e);
            }
            return ipAddress.Replace(">","").Replace("<","");
        }

        private string extractDisplayName(string remoteUri, string remoteNumber) {
            try
            {
                // The display name is the text between the first and last double quote. For
                // example, "\"Jane Doe\" <sip:100@host>" gives "Jane Doe". With no quoted part,
                // the caller number is used in its place.
                int startQuoteIndex = remoteUri.IndexOf('"') + 1;
                int endQuoteIndex = remoteUri.LastIndexOf('"');

                if (startQuoteIndex > 0 && endQuoteIndex > startQuoteIndex)
                {
                    return remoteUri.Substring(startQuoteIndex, endQuoteIndex - startQuoteIndex).Trim();
                }
            } catch(Exception e) {
                log.Error($"Error in ExtractDisplayName for remoteuri: " + remoteUri + " Error:" + e);
            }
            return remoteNumber;
        }

        public static string GetHeaderData(string sipMessage, string value) {
            string headerValue = "";
            try
            {
                // Both CRLF and bare LF line endings are accepted. Lines are matched by prefix, so
                // a header name that starts another header's name also matches, and the last
                // matching line wins. If nothing matches, the result is "".
                string[] lines = sipMessage.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                foreach (var line in lines)
                {
                    if (line.StartsWith(value))
                    {
                        // Everything after the first ':' on the line is returned trimmed, so a
                        // value that itself contains ':' is kept whole.
                        headerValue = line.Substring(line.IndexOf(":") + 1).Trim();
                    }
                }
            }
            catch (Exception e) {
                log.Error($"Error in GetHeaderData for header: "+value+ " Error:" + e);
            }
            return headerValue;
        }

        public override void onIncomingCall(OnIncomingCallParam prm)
        {
            try
            {
                // Manual dial or break/pause takes priority over role and call count: the call is
                // declined before any ActiveCall is created, so it never reaches the dashboard or
                // currentCall.
                if (DashBoard.isManualDialPressed || DashBoard.isBreakPausePressed)
                {
                    log.Info($"Onbased isManualDialPressed:{DashBoard.isManualDialPressed} / isBreakPausePressed:{DashBoard.isBreakPausePressed} on role Agent:{Login.loginUserRole} onIncomingCall decline cureent calls");
                    CallOpParam hangupParam = null;
                    // This Call object only exists to send the decline, and the method returns
                    // before anything else is set up; it and its parameters are disposed as in the
                    // busy paths.
                    Call call = new Call(this, prm.callId);
                    hangupParam = new CallOpParam();
                    hangupParam.statusCode = pjsip_status_code.PJSIP_SC_DECLINE;
                    call.hangup(hangupParam);
                    hangupParam.Dispose();
                    call.Dispose();
                    return;
                }
                if (Login.loginUserRole == "ROLE_OCADMIN")
                {
                    // In single mode an admin takes a new call only while no other call is active;
                    // outside single mode calls are accepted regardless of how many are already
                    // up.
                    if ((!ConfigureProperties.singlemode) || (ConfigureProperties.singlemode && TelephonyApplication.activeCallData.GetCallCount() == 0))
                    {
                        // The new call becomes the application's current call before the popup is
                        // shown, so the dashboard works on this call.
                        ActiveCall call = new ActiveCall(TelephonyApplication.acc, prm.callId);
                        TelephonyApplication.currentCall = call;
                        TelephonyApplication.prm.statusCode = pjsip_status_code.PJSIP_SC_OK;
                        var info = call.getInfo();
                        TelephonyApplication.dashBoard.incomingcallPopup();
                        string number = findNumber(info.localContact);
                        string remoteNumber = findNumber(info.remoteUri);
                        DashBoard.remoteName = extractDisplayName(info.remoteUri, remoteNumber);
                        try
                        {
                            string[] hostnames = GetHeaderData(prm.rdata.wholeMsg, "User-Agent").Split('_');
                            // The server hostname is the second "_" piece of the User-Agent value.
                            // A value with no "_" gives one piece and leaves callHostname as is.
                            // When a different non-empty hostname arrives and one was already
                            // known, calls tied to the old host are dropped before the new one is
                            // stored. The first hostname ever seen is only recorded.
                            if (hostnames.Length > 1 && !string.IsNullOrEmpty(hostnames[1]) && !string.Equals(TelephonyApplication.callHostname, hostnames[1]))
                            {
                                if (!string.IsNullOrEmpty(TelephonyApplication.callHostname))
                                {
                                    log.Info($"Onbased onIncomingCall of changing hostname oldhostname:{TelephonyApplication.callHostname} vs newHostName:{hostnames[1]} then clear all cureent calls");
                                    TelephonyApplication.dropFailoverCalls(TelephonyApplication.callHostname);
                                    TelephonyApplication.callHostname = hostnames[1];
                                }
                                else
                                {
                                    TelephonyApplication.callHostname = hostnames[1];
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error("Error in onIncoming Call fetching user-agent" + e);
                        }
                        string headerValue = GetHeaderData(prm.rdata.wholeMsg, "X-CC_CALL");
                        var headers = GetHeaderData(prm.rdata.wholeMsg, "CC_Q").Split('_');
                        // The call type is the third "_" piece of the CC_Q header. Any other piece
                        // count leaves callType unset.
                        if (headers.Length == 3)
                        {
                            call.callType = headers[2];
                        }
                        else if (headers.Length == 4)
                        {
                            call.callType = headers[2];
                        }
                        // The number on this account is only replaced when the caller URI gave
                        // digits, so an anonymous call shows the number from the previous caller.
                        if (!string.IsNullOrEmpty(remoteNumber))
                        {
                            this.remoteNumber = remoteNumber;
                            findIpAddress(info.remoteUri);

                        }
                        log.Info("ChannelID:" + info.id + " Incoming Call Received from :" + remoteNumber + " to number:" + number + " callid:" + info.callIdString);
                        DashBoard.remoteNumber = this.remoteNumber + " ";
                        CallOpParam ringingParam = new CallOpParam();
                        // 180 Ringing is sent first; the 200 OK comes later, either from the user
                        // or from auto-answer.
                        ringingParam.statusCode = pjsip_status_code.PJSIP_SC_RINGING;
                        try
                        {
                            call.answer(ringingParam);
                            if (ConfigureProperties.autoanswer)
                            {
                                // Auto-answer waits one second after the 180 Ringing so the caller
                                // hears ringing first. The timer fires once (AutoReset false), and
                                // the 200 OK is sent through ExecuteAsync instead of directly on
                                // the timer thread.
                                System.Timers.Timer timer = new System.Timers.Timer(1000) { AutoReset = false };
                                timer.Elapsed += (s, e) =>
                                {
                                    TelephonyApplication.ExecuteAsync(() =>
                                    {
                                        CallOpParam answerParam = new CallOpParam();
                                        answerParam.statusCode = pjsip_status_code.PJSIP_SC_OK;
                                        call.answer(answerParam);
                                    });
                                };
                                timer.Start();
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error("Error in answing on ringing call" + e);
                        }
                    }
                    else
                    {
                        log.Error($"Decaline call on Mode={ConfigureProperties.singlemode} and total call count={TelephonyApplication.activeCallData.GetCallCount()}");
                        Call call = null;
                        CallOpParam hangupParam = null;
                        try
                        {
                            // Rejected calls get 486 Busy Here, and the temporary Call and its
                            // parameters are disposed in finally even if the hangup throws.
                            call = new Call(this, prm.callId);
                            hangupParam = new CallOpParam();
                            hangupParam.statusCode = pjsip_status_code.PJSIP_SC_BUSY_HERE;
                            call.hangup(hangupParam);
                        }
                        catch (Exception e)
                        {
                            log.Error("on singlecall mode Error in sending busy message for call" + e);
                        }
                        finally
                        {
                            hangupParam?.Dispose();
                            call?.Dispose();
                        }
                        return;
                    }
                }
                else
                {
                    // A non-admin agent gets a call only when no call is active and the status is
                    // neither "ACW" nor "Logged In"; anything else is rejected as busy.
                    if (TelephonyApplication.callSummary.getActiveCalls() == 0 && TelephonyApplication.webApi.statusValue != "ACW" && TelephonyApplication.webApi.statusValue != "Logged In")
                    {
                        ActiveCall call = new ActiveCall(TelephonyApplication.acc, prm.callId);
                        TelephonyApplication.currentCall = call;
                        TelephonyApplication.prm.statusCode = pjsip_status_code.PJSIP_SC_OK;
                        var info = call.getInfo();
                        TelephonyApplication.dashBoard.incomingcallPopup();
                        string number = findNumber(info.localContact);
                        string remoteNumber = findNumber(info.remoteUri);
                        DashBoard.remoteName = extractDisplayName(info.remoteUri, remoteNumber);
                        log.Info("rowindex onIncomingCall: " + prm.callId.ToString() + " " + remoteNumber);
                        string headerValue = GetHeaderData(prm.rdata.wholeMsg, "X-CC_CALL");
                        if (!string.IsNullOrEmpty(remoteNumber))
                        {
                            this.remoteNumber = remoteNumber;
                            findIpAddress(info.remoteUri);
                        }
                        log.Info("Incoming Call Received from :" + remoteNumber + ", to number:" + number + ",on activecallcount:" + TelephonyApplication.callSummary.getActiveCalls());
                        DashBoard.remoteNumber = this.remoteNumber + " ";
                        CallOpParam ringingParam = new CallOpParam();
                        ringingParam.statusCode = pjsip_status_code.PJSIP_SC_RINGING;
                        try
                        {
                            call.answer(ringingParam);
                        }
                        catch (Exception e)
                        {
                            log.Error("Error in answing on ringing call" + e);
                        }
                    }
                    else
                    {
                        Call call = null;
                        CallOpParam hangupParam = null;
                        try
                        {
                            call = new Call(this, prm.callId);
                            hangupParam = new CallOpParam();
                            hangupParam.statusCode = pjsip_status_code.PJSIP_SC_BUSY_HERE;
                            call.hangup(hangupParam);
                        }
                        catch (Exception e)
                        {
                            log.Error("Error in sending busy message for call" + e);
                        }
                        finally
                        {
                            hangupParam?.Dispose();
                            call?.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error($"Error onincomig Call error:{e}");
            }
        }
    }
}
