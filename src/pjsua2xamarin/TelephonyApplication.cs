/*
 * Runs one SIP softphone on top of the pjsua2 library. start() builds the endpoint, the transport,
 * the codec priorities and the account, then starts a background thread that polls the stack and
 * runs queued actions. Dial, answer, hangup, hold, transfer, mute and registration requests are
 * wrapped in ExecuteAsync, so they run on that SIP thread. Call state arrives through startCall,
 * updateCallState, answerCall and updateActiveCallState; under updateControlLock these update the
 * per-channel ChannelInfo array and a row of activeCallData, then recount all channels for the
 * dashboard. Ending a call goes through executeCalltermination, which writes the call record,
 * clears the row and frees the channel, while audio-device checks, video preview windows and one
 * shared CallOpParam are static state used by all of it.
 */
using TaldeLia;
using TaldeLia.Model;
using TaldeLia.ThreadSafe;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using pjsua2xamarin.pjsua2;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace pjsua2xamarin
{
    public class TelephonyApplication
    {

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TelephonyApplication));

        /// <summary>
        /// Taken by startCall, updateCallState, updateCallData, answerCall, disconnectChannel,
        /// updateActiveCallState, muteCalls and unMuteCalls. It covers their writes to channelInfo
        /// and activeCallData and the updateCallSummary recount that follows, so a recount inside
        /// the lock sees each channel change as a whole.
        /// </summary>
        private static readonly Object updateControlLock = new object();
        public static string ip;
        public static string registeredNumber;
        public static DashBoard dashBoard;
        /// <summary>
        /// The single pjsua2 endpoint. stop() destroys and disposes it and then sets it to null,
        /// which is why checkThread and ResetAudioDevices test for null before using it.
        /// </summary>
        public static Endpoint ep = new Endpoint();
        public static SIPLog writer = new SIPLog();
        /// <summary>
        /// The one registered account, created in start() from accCfg. Outgoing calls and answered
        /// calls are bound to it, and stop() shuts it down, disposes it and sets it to null.
        /// </summary>
        public static TelephonyAccount acc = new TelephonyAccount();
        public static OnIncomingCallParam onIncomingCallprm = new OnIncomingCallParam();
        /// <summary>
        /// One CallOpParam shared by hangup, answer, hold, unhold, transfer and getPRM. Each
        /// operation sets only the fields it needs. A statusCode, opt or txOption written by one
        /// operation therefore stays in place for any later operation that does not set that field
        /// itself.
        /// </summary>
        public static CallOpParam prm = new CallOpParam(true);
        /// <summary>
        /// List of buddies kept in a thread-safe wrapper so it can be read from more than one
        /// thread.
        /// </summary>
        public static ThreadSafeListBuddy<ActiveBuddy> activeBuddy
           = new ThreadSafeListBuddy<ActiveBuddy>();
        /// <summary>
        /// Runs StartSIPInterface. StopSIPInterface joins it, so shutdown waits until its current
        /// loop iteration ends.
        /// </summary>
        private static Thread sipInterfaceThread;
        private static AutoResetEvent taskAvailable = new AutoResetEvent(false);
        /// <summary>
        /// Holds the time of the last successful registration. handleReRegistration measures the
        /// time since then and resets it after forcing a new registration.
        /// </summary>
        public static Epoch registrationSuccessUpdate = new Epoch();
        /// <summary>
        /// Heartbeat stamp refreshed every ten seconds by StartSIPMonitoringThread while the stack
        /// is running. Code that compares it with the current time can tell whether that loop is
        /// still alive.
        /// </summary>
        public static Epoch sipStackUpdate = new Epoch();
        public static Epoch sipEventUpdate = new Epoch();
        /// <summary>
        /// Built in start() and passed to acc.create. It stays null until start() reaches that
        /// step.
        /// </summary>
        public static AccountConfig accCfg = null;
        public static string lastdialed = "";
        public static object _terminationLock = new object();
        /// <summary>
        /// The call most recently started by MakeCall. RequestDisconnect hangs up this call, and
        /// getPRM reads its uuid for the broadcast record header.
        /// </summary>
        public static ActiveCall currentCall = null;
        /// <summary>
        /// The call the user is talking on. Answering, dialing or unholding another call first
        /// sends this one to hold. executeCalltermination clears it when this call ends.
        /// </summary>
        public static ActiveCall currentActiveCall = null;
        /// <summary>
        /// Taken from the library's default uaConfig.maxCalls in start(). It sizes channelInfo, and
        /// every channel index is checked against it before channelInfo is used in startCall,
        /// updateCallState and answerCall.
        /// </summary>
        public static int maxCalls;
        /// <summary>
        /// Recently dialed numbers for the context menu, newest first and at most five entries.
        /// MakeCall's queued task fills it and SetupContextMenu reads it.
        /// </summary>
        private static List<string> dialedNumbers = new List<string>();
        /// <summary>
        /// List of strings exposed to other classes; this class only creates it.
        /// </summary>
        public static List<string> breakList = new List<string>();
        /// <summary>
        /// Window handle that updatePreviewWindow attaches the incoming video window to.
        /// </summary>
        public static IntPtr displayWindow;
        /// <summary>
        /// Window handle that updatePreviewWindowreal attaches the local preview window to.
        /// </summary>
        public static IntPtr displayWindowprewviw;

        /// <summary>
        /// The call most recently put on hold. In passive hold mode it is also the call that
        /// receives the hold music.
        /// </summary>
        public static ActiveCall oldHoldCall = null;

        private static string description = "";
        private static string id = "";
        public static string newToken = "";
        public static string statusValue = "";
        public static System.Windows.Forms.Timer apiTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// One slot per possible call, indexed by the channel id the stack gives a call
        /// (call.getId()). It is allocated in start() with maxCalls entries.
        /// </summary>
        private static ChannelInfo[] channelInfo;
        /// <summary>
        /// The audio device manager currently in use. It is set by ResetAudioDevices,
        /// InitializeAudioDevice and ReinitializeAudio once devices are chosen. The mute code and
        /// the device checks before dialing and answering read it.
        /// </summary>
        public static AudDevManager audMgr;
        /// <summary>
        /// Local camera preview for capture device 0. startPreview and updatePreviewWindowreal
        /// start it, stopPreview stops it, and its window is what updatePreviewWindowreal resizes.
        /// </summary>
        private static VideoPreview vp = new VideoPreview(0);
        /// <summary>
        /// Set by getPRM whenever video calls are enabled in configuration. Disconnect and blind
        /// transfer stop the preview and clear it. HangupAllCalls stops the preview when it is set.
        /// </summary>
        public static bool isvideoCallPressed = false;
        /// <summary>
        /// Shared preview options; startPreview stores the target window handle here before a
        /// worker thread starts the preview with it.
        /// </summary>
        private static VideoPreviewOpParam previewParam = new VideoPreviewOpParam();

        /// <summary>
        /// Cleared by unMuteCalls under updateControlLock.
        /// </summary>
        private static bool isMuteOn = false;
        /// <summary>
        /// Receives the per-state call counts from updateCallSummary. answerCall asks it whether
        /// mute is on so a newly answered call can be muted too.
        /// </summary>
        public static CallSummary callSummary = new CallSummary();
        /// <summary>
        /// Table of call rows, one per channel index, that the dashboard reads. It is created in
        /// start() before any call can arrive.
        /// </summary>
        public static ActiveCallData activeCallData = null;
        public static WebApi webApi = null;
        /// <summary>
        /// Hostname stored in each new call row by startCall. dropFailoverCalls later selects rows
        /// by this value.
        /// </summary>
        public static string callHostname = String.Empty;
        public static Dictionary<string, bool> queueStatusMap = new Dictionary<string, bool>();
        public static volatile int AS = 0;
        public static volatile int AT = 0;
        public static volatile int AV = 0;
        public static volatile int AB = 0;
        public static List<AvCallItem> UrgentCallList = new List<AvCallItem>();
        /// <summary>
        /// Once true, checkThread registers no more threads. stop() sets it just before the
        /// endpoint is destroyed.
        /// </summary>
        public static bool sipThreadRegistered = false;
        /// <summary>
        /// Numbers with a dial in progress or a call up. MakeCall refuses a number already here,
        /// and executeCalltermination removes it when the call ends. Both lock on the list itself.
        /// </summary>
        public static List<string> currentDialedNumbers = new List<string>();
        /// <summary>
        /// Periodic timer created by StartRetryRegistration and disposed by StopRetryRegistration.
        /// </summary>
        private static System.Threading.Timer _retryTimer;
        public static bool isInitNetworkMonitorStarted= false;
        public static bool lastNetworkStatus= true;
        public static bool networkReRegister = false;
        /// <summary>
        /// Holds 0 or 1, switched with Interlocked in TriggerAudioReset, so at most one background
        /// audio reset is running at a time.
        /// </summary>
        private static int resettingAudio = 0;


        
        /// <summary>
        /// pjlib requires any thread that calls into it to be registered first, so each thread that
        /// reaches the stack registers under the given name. Nothing happens when
        /// sipThreadRegistered is set, when ep is null or when the thread is already registered. A
        /// failure is only logged and the caller carries on, so later stack calls on that thread
        /// may fail.
        /// </summary>
        public static void checkThread(string name)
        {
            try
            {
                if (!sipThreadRegistered && ep != null && !ep.libIsThreadRegistered())
                {
                    ep.libRegisterThread(name);
                }
            }
            catch (Exception e) {
                log.Error("Error in Registering Thread:" + name);
            }
        }

        /// <summary>
        /// Follows the pjsua2 start-up order: libCreate, then libInit with the endpoint config,
        /// then the transport and codec priorities, then libStart, and only then the account. Any
        /// exception anywhere is caught at the end and logged, and every later step is skipped,
        /// including the SIP thread.
        /// </summary>
        public static void start()
        {
            try
            {
                log.Info("initializing  with telephony Aplication");
                ep.libCreate();
                EpConfig c = new EpConfig();
                StringVector stun = new StringVector();
                // Uses about 80% of the cores, truncated by the cast. With 8 cores 6.4 becomes 6
                // worker threads; with 4 cores 3.2 becomes 3; with a single core the result is 0.
                c.uaConfig.threadCnt = (uint)(Environment.ProcessorCount * 0.8);
                c.uaConfig.enableUpnp = false;
                c.uaConfig.stunServer = stun;
                log.Info("Starting with telephony Aplication");
                log.Info(string.Format("Starting with {0} Threads. Max Calls {1}  ", c.uaConfig.threadCnt, c.uaConfig.maxCalls));
                // maxCalls is read before libInit, so it is the library default and not a
                // configured value.
                maxCalls = (int)c.uaConfig.maxCalls;
                
                log.Info("Starting with MAXCALL info");
                log.Info("Starting to Load ActiveCallData");
                activeCallData = new ActiveCallData();
                // One ChannelInfo per call slot is created up front, so later code can index
                // channelInfo without null checks on the slot.
                channelInfo = new ChannelInfo[maxCalls];
                for (int i = 0; i < maxCalls; i++)
                {
                    channelInfo[i] = new ChannelInfo();
                }
                webApi = new WebApi();
                dashBoard = new DashBoard();
                // The cleanup is async and not awaited, so start() continues at once and a failure
                // only reaches the log.
                deletingAllParkedCalls();
               
                // Sends the stack's own log output to the SIPLog writer.
                c.logConfig.writer = writer;
                // Only the exact strings "true" and "false" change the echo settings, and both
                // select the WebRTC canceller. Any other value, including empty, leaves the
                // library's echo defaults untouched and only logs.
                if (ConfigureProperties.echoCancel != "" && (string.Equals(ConfigureProperties.echoCancel, "true") || string.Equals(ConfigureProperties.echoCancel, "false")))
                {
                    c.medConfig.ecOptions =  (uint)pjmedia_echo_flag.PJMEDIA_ECHO_WEBRTC;
                    // A tail length of 0 turns echo cancellation off.
                    c.medConfig.ecTailLen = string.Equals(ConfigureProperties.echoCancel, "true") ? 20u : 0u;
                }
                else
                {
                    log.Error("echocancel is null or 0 and clock rate to set to 8000");
                }

                // VAD is switched only by the exact strings "true" or "false". "true" gives noVad
                // false, so voice activity detection is on; "false" gives noVad true. Any other
                // value leaves the default.
                if (ConfigureProperties.vad != "")
                {
                    if (string.Equals(ConfigureProperties.vad, "true") || string.Equals(ConfigureProperties.vad, "false"))
                    {
                        c.medConfig.noVad = !(Convert.ToBoolean(ConfigureProperties.vad));
                    }
                }
                ep.libInit(c);

                TransportConfig t = new TransportConfig();
                // Local SIP port used whichever transport is chosen below.
                t.port = 5088;

                // The match is exact and case-sensitive. Only "tls" and "tcp" select those
                // transports; any other value, including an empty one, gives UDP.
                if (string.Equals(ConfigureProperties.transport, "tls"))
                {
                    ep.transportCreate(pjsip_transport_type_e.PJSIP_TRANSPORT_TLS, t);
                }
                else if (string.Equals(ConfigureProperties.transport, "tcp"))
                {
                    ep.transportCreate(pjsip_transport_type_e.PJSIP_TRANSPORT_TCP, t);
                }
                else
                {
                    ep.transportCreate(pjsip_transport_type_e.PJSIP_TRANSPORT_UDP, t);
                }

                // Codec priorities are set after libInit, when the codec lists exist, and before
                // libStart.
                addCodecSetting();

                ep.libStart();
                log.Info("SIP Stack started");

                accCfg = new AccountConfig();

                // With no registrar server configured, both the identity and the registrar use the
                // domain, e.g. sip:<extension>@<domain> and sip:<domain>. Otherwise the registrar
                // server takes the place of the domain in both.
                if (string.IsNullOrEmpty(ConfigureProperties.registrarServer))
                {
                    accCfg.idUri = "sip:" + Login.loginExtension + "@" + ConfigureProperties.domain;
                    accCfg.regConfig.registrarUri = "sip:" + ConfigureProperties.domain;
                }
                else
                {
                    accCfg.idUri = "sip:" + Login.loginExtension + "@" + ConfigureProperties.registrarServer;
                    accCfg.regConfig.registrarUri = "sip:" + ConfigureProperties.registrarServer;
                }

                // Calls are dropped when registration fails. The first retry comes after 30
                // seconds, refresh is sent 15 seconds before expiry, and retries are spread by up
                // to 5 random seconds. Registration expiry and the retry interval come from
                // configuration.
                accCfg.regConfig.dropCallsOnFail = true;
                accCfg.regConfig.firstRetryIntervalSec = 30;
                accCfg.regConfig.delayBeforeRefreshSec = 15;
                accCfg.regConfig.randomRetryIntervalSec = 5;
                accCfg.regConfig.timeoutSec = (uint)ConfigureProperties.REGISTRATION_SECONDS;
                accCfg.regConfig.retryIntervalSec = (uint)ConfigureProperties.RE_REGISTRATION_SECONDS;
                // Digest credentials with realm "*", so the same extension and password answer a
                // challenge from any realm.
                accCfg.sipConfig.authCreds.Add(new AuthCredInfo("digest", "*", Login.loginExtension, 0, ConfigureProperties.sippassword));


                try
                {
                    if (!string.IsNullOrEmpty(ConfigureProperties.registrarServer))
                    {
                        // The outbound proxy carries the extension and the configured transport,
                        // e.g. sip:<extension>@<server>;transport=tcp. A failure here is only
                        // logged, and the account is still created without a proxy.
                        accCfg.sipConfig.proxies.Add("sip:" + Login.loginExtension + "@" + ConfigureProperties.registrarServer + ";transport=" + ConfigureProperties.transport);
                    }
                    else
                    {
                        accCfg.sipConfig.proxies.Add("sip:" + Login.loginExtension + "@" + ConfigureProperties.domain + ";transport=" + ConfigureProperties.transport);
                    }
                    log.Info("account proxy:" + accCfg.sipConfig.proxies.ToString());
                }
                catch (Exception e)
                {
                    log.Error("Error in adding account proxy error:" + e);
                }

                // ICE and SRTP are off. Incoming video is shown automatically and outgoing video
                // is sent as soon as a call has it.
                accCfg.natConfig.iceEnabled = false;
                accCfg.mediaConfig.srtpUse = pjmedia_srtp_use.PJMEDIA_SRTP_DISABLED;

                accCfg.mediaConfig.srtpSecureSignaling = 0;
                accCfg.videoConfig.autoShowIncoming = true;
                accCfg.videoConfig.autoTransmitOutgoing = true;
                // Creating the account sends the first REGISTER; the outcome arrives later through
                // callbacks.
                acc.create(accCfg);
                log.Info("Initial Registration sent");


                log.Info("Initalizing WebAPI Instance");
                // The handler is attached before Start so the first status event reaches it;
                // NetworkStatusChanged ignores that first event.
                NetworkMonitor.Instance.OnNetworkStatusChanged += NetworkStatusChanged;
                NetworkMonitor.Instance.Start();

                // The SIP thread starts last, after every object it may touch exists. As a
                // background thread it does not keep the process alive on exit.
                sipInterfaceThread = new Thread(StartSIPInterface);
                sipInterfaceThread.IsBackground = true;
                sipInterfaceThread.Start();
            }
            catch (Exception e)
            {
                log.Error("Error while initiating SIP Stack ", e);
            }
        }

        
        /// <summary>
        /// Called when a call begins on a channel. Under updateControlLock it fills the channel
        /// slot, writes a fresh table row, registers the call by its id in ActiveCallManager and
        /// recounts. An index of maxCalls or more is ignored completely: no slot, no row and no
        /// manager entry.
        /// </summary>
        internal static void startCall(ActiveCall call, int channelIndex, string callId, string callType, string callDirection, string remotePartyNumber, string remotePartyName, bool hasVideo, pjsip_inv_state callState)

        {
            log.Info("On StartCall on channelIndex:" + channelIndex + ",callid:" + callId + ",callType:" + callType + ",callDirection:" + callDirection + ",remotePartyNumber:" + remotePartyNumber + ",hasVideo:" + hasVideo + ",callState:" + callState);

            lock (updateControlLock)
            {


                if (channelIndex < maxCalls)
                {
                    
                    channelInfo[channelIndex].startCall(call, callId, callType, callDirection, remotePartyNumber, remotePartyName, hasVideo, callState);

                    String blank = "";
                    // Row values depend on state and direction. An incoming call in INCOMING state
                    // with a direction other than "OUT" gets CallState "Receiving" and CallStatus
                    // "Active". An outgoing "OUT" call gets "Outgoing" and "Calling". CallEpoch is
                    // Unix seconds as a string, and the caller, hold and answer fields start
                    // blank.
                    Dictionary<string, object> rowData = new Dictionary<string, object>
                    {
                        { "CallID", callId },
                        { "CallDirection", callDirection },
                        { "RemotePartyNumber",remotePartyNumber },
                        { "RemotePartyName",remotePartyName },
                        { "VideoCall", hasVideo },
                        { "CallState", Equals(callState, pjsip_inv_state.PJSIP_INV_STATE_INCOMING)
                            ? "Receiving"
                            : "Outgoing" },
                        { "CallEpoch", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
                        { "CallType", call.callType },
                        { "Active", true },
                        { "Caller", blank },
                        { "CallerName", blank },
                        { "RingEpoch", blank },
                        { "HoldEpoch", blank },                        
                        { "CallStatus", string.Equals(callDirection,"OUT")?"Calling":"Active"},
                        { "HoldCall", false },
                        { "AnswerEpoch", blank },
                        { "IsMute", false },
                        { "hostname", string.IsNullOrEmpty(callHostname) ? "" : callHostname }
                    };

                    // The row is addressed by channel index, and it stores the call id so later
                    // updates and cleanup can find it with UpdateRowByCallID.
                    activeCallData.UpdateRowById(channelIndex, rowData);

                    // Lets code that reads call ids from table rows, such as dropFailoverCalls and
                    // AttendentTransferBtn, get back the call object.
                    ActiveCallManager.Instance.AddCall(callId, call);
                    updateCallSummary();
                }
            }
        }

        /// <summary>
        /// Records a new invite state and status code on the channel and recounts. Only the row
        /// changes below are written here. EARLY with 180 becomes "Ringing", EARLY with 183 becomes
        /// "Media", and CONNECTING becomes "Connecting" with Active true. Any other state changes
        /// only the channel slot, and any other EARLY status changes nothing in the row.
        /// </summary>
        internal static void updateCallState(int channelIndex, pjsip_inv_state callState, pjsip_status_code callStatus)
        {
            log.Info(" on updateCallState on channel:" + channelIndex + ",callState:" + callState + ",callStatus:" + callStatus);
            lock (updateControlLock)
            {
                // The slot and the recount need the index in range. The row updates below are made
                // for whatever index was passed.
                if (channelIndex < maxCalls)
                {
                    channelInfo[channelIndex].callState = callState;
                    channelInfo[channelIndex].callStatus = callStatus;
                    updateCallSummary();
                }

                var state = "";
                if (Equals(callState, pjsip_inv_state.PJSIP_INV_STATE_EARLY))
                {
                    // Both early cases stamp RingEpoch with the current Unix seconds, so an early
                    // 180 or 183 resets the ring time of the row.
                    if (Equals(callStatus , pjsip_status_code.PJSIP_SC_RINGING))
                    {
                        state = "Ringing";

                        var updates = new Dictionary<string, object>
                        {
                            { "CallState", state },
                            { "RingEpoch", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() }
                        };

                        activeCallData.UpdateRowById(channelIndex, updates);

                    }else if((Equals(callStatus, pjsip_status_code.PJSIP_SC_PROGRESS)))
                    {
                        state = "Media";
                        var updates = new Dictionary<string, object>
                        {
                            { "CallState", state },
                            { "RingEpoch", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() }
                        };

                        activeCallData.UpdateRowById(channelIndex, updates);
                    }
                }

                if (Equals(callState, pjsip_inv_state.PJSIP_INV_STATE_CONNECTING))
                {
                    state = "Connecting";
                    var updates = new Dictionary<string, object>
                    {
                        { "CallState", state },
                        { "Active", true }
                    };

                    activeCallData.UpdateRowById(channelIndex, updates);
                }
            }
        }

        /// <summary>
        /// Replaces only the remote party name in the row with this call id. When either argument
        /// is null or empty nothing happens, and any error is only logged.
        /// </summary>
        internal static void updateCallData(String callid, String remotepartyName)
        {
            try
            {
                if (!string.IsNullOrEmpty(remotepartyName) && !string.IsNullOrEmpty(callid))
                {
                    log.Info(" on updateCallState on callid:" + callid + ",remotepartyname:" + remotepartyName);
                    lock (updateControlLock)
                    {                       

                        var updates = new Dictionary<string, object>
                        {
                            { "RemotePartyName", remotepartyName }
                        };

                        activeCallData.UpdateRowByCallID(callid, updates);
                    }
                }
            }catch(Exception e)
            {
                log.Error(string.Format("Error in updateCallData for : {0} Error:{1}", callid,e));
            }
        }

        /// <summary>
        /// Marks the channel answered, makes this call the current one and stamps the row "Talking"
        /// with AnswerEpoch. Under the lock, a different call that was current is sent to hold.
        /// HoldCallonBtn only queues that hold, so it runs later on the SIP thread.
        /// </summary>
        internal static void answerCall(ActiveCall activeCall,int channelIndex, pjsip_inv_state callState)
        {
            try
            {
                lock (updateControlLock)
                {
                    if (channelIndex < maxCalls)
                    {
                        channelInfo[channelIndex].answerCall(callState);
                        updateCallSummary();
                    }

                    if (currentActiveCall != null && currentActiveCall != activeCall)
                    {
                        HoldCallonBtn(currentActiveCall, "");
                    }
                    currentActiveCall = activeCall;

                    var updates = new Dictionary<string, object>
                    {
                        { "CallState","Talking"},
                        { "AnswerEpoch", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() }
                    };

                    activeCallData.UpdateRowById(channelIndex, updates);

                }
                // Checked after the lock is released. If mute is on, the newly answered call is
                // muted as well, through a queued muteCalls.
                if (callSummary.getMuteStatus())
                {
                    RequestMute("");
                }
            }catch(Exception e)
            {
                log.Error(string.Format("Error in answerCall for : {0} Error:{1}", channelIndex, e));
            }
        }

        /// <summary>
        /// Ends the bookkeeping for a call under updateControlLock. The channel passed to
        /// executeCalltermination is call.getId(); the channelIndex argument is only written to the
        /// log.
        /// </summary>
        internal static void disconnectChannel(ActiveCall call, string callid, int channelIndex, string number)
        {
            try
            {
                log.Info(string.Format("discconect Channel initiate for channel: {0}-{1}-{2}", callid, channelIndex, number));

                lock (updateControlLock)
                {
                    executeCalltermination(call, call.getId(), callid);
                    updateCallSummary();
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error in disconnectChannel for : {0}-{1}-{2} Error:{3}", callid, channelIndex, number, e));
            }
        }

        /// <summary>
        /// Callers do not wait for it. For the ROLE_OCADMIN role it writes a call record from the
        /// row with this call id and then clears the row. For any other role it clears the row at
        /// once. If no row matches, it only logs and clears nothing.
        /// </summary>
        private static async void creatingCDR(string callid, int channelIndex)
        {
            try
            {
                if (Login.loginUserRole == "ROLE_OCADMIN") // since onlt ROLE_OCAdmin only required record in report
                {
                    log.Info(" call is going enter creatingCDR for callid:" + callid);
                    DataRow[] callData = activeCallData.getOperatorsCallsData(callid);
                    if (callData != null && callData.Length > 0)
                    {                        
                        // The row is cleared only after the insert has finished. If the insert
                        // throws, the catch logs it and the row is left as it was.
                        await DatabaseHelper.Instance.InsertCDR(callData[0]["RemotePartyName"].ToString(), callData[0]["RemotePartyNumber"].ToString(), callData[0]["CallEpoch"].ToString(), callData[0]["AnswerEpoch"].ToString(), callData[0]["CallDirection"].ToString(), callData[0]["CallID"].ToString(), Login.loginUserName);
                        resetCallData(callid);
                    }
                    else
                    {
                        log.Info("creatingCDR failed for callid:" + callid + " or it is Already created");
                    }
                }else
                {
                    resetCallData(callid);
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error in creating CDR :{0}  Error:{1}", callid, e));
            }
        }

        /// <summary>
        /// Stores the media state on the channel. isOnHold is true only for the value 2, and the
        /// channel is then counted as held in the summary. The row shows "Active" only for 1; any
        /// other value writes "Hold" with a HoldEpoch. For example, the 3 used by passive hold
        /// writes a Hold row.
        /// </summary>
        internal static void updateActiveCallState(int channelIndex, int mediaState)
        {
            lock (updateControlLock)
            {
                channelInfo[channelIndex].mediaState = mediaState;
                channelInfo[channelIndex].isOnHold = (mediaState == 2);
                updateCallSummary();

                if (mediaState == 1)
                {                                  
                    DashBoard.isToggleFieldHandle = true;

                    var updates = new Dictionary<string, object>
                    {
                        { "CallStatus", "Active" },
                        { "HoldCall", false },
                        { "HoldEpoch", 0 }
                    };
                    activeCallData.UpdateRowById(channelIndex, updates);
                }
                else
                {
                    DashBoard.isToggleFieldHandle = true;
                    var updates = new Dictionary<string, object>
                    {
                        { "CallStatus", "Hold" },
                        { "HoldCall", true },
                        { "HoldEpoch", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() }
                    };
                    activeCallData.UpdateRowById(channelIndex, updates);
                }
            }
        }

        /// <summary>
        /// The dashboard shows mute first, outside the lock. Then every channel with a non-zero
        /// media state stops sending its call audio to the playback device.
        /// </summary>
        private static void muteCalls()
        {
            dashBoard.muteUpdate(true);
            lock (updateControlLock)
            {
                foreach (ChannelInfo chan in channelInfo)
                {
                    if (chan.mediaState != 0)
                    {   
                        chan.call.audioMedia.stopTransmit(audMgr.getPlaybackDevMedia());
                    }
                }
            }
        }

        /// <summary>
        /// Reverses muteCalls. The dashboard flag is cleared, isMuteOn is reset, and every channel
        /// with a non-zero media state sends its call audio to the playback device again.
        /// </summary>
        private static void unMuteCalls()
        {
            dashBoard.muteUpdate(false);
            lock (updateControlLock)
            {
                isMuteOn = false;
                foreach (ChannelInfo chan in channelInfo)
                {
                    if (chan.mediaState != 0)
                    {   
                        chan.call.audioMedia.startTransmit(audMgr.getPlaybackDevMedia());
                    }
                }
            }
        }

        /// <summary>
        /// Removes the parked calls stored for the logged-in user. start() calls it without
        /// waiting, and any error is only logged.
        /// </summary>
        public static async void deletingAllParkedCalls()
        {
            try
            {
                log.Info("Deleting parked all calls for callid:" + Login.loginUserName);
                await DatabaseHelper.Instance.DeleteAllParkedCallsByUser();
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error in deletingAllParkedCalls :{0}  Error:{1}", Login.loginUserName, e));
            }
        }

        /// <summary>
        /// Recounts every channel from scratch and pushes the totals to callSummary and the
        /// dashboard. The channel-update methods call it with updateControlLock held. Channels in
        /// NULL state are skipped. When several channels are talking or held, the one latest in the
        /// array is reported as the talking or held call.
        /// </summary>
        private static void updateCallSummary()
        {
            int total = 0;
            int early = 0;
            int ringing = 0;
            int active = 0;
            int hold = 0;
            int connecting = 0;
            int outbound = 0;
            ActiveCall activeCall = null;
            ActiveCall holdCall = null;
           

            foreach (ChannelInfo channel in channelInfo)
            {
                // Example: one CONFIRMED call not on hold, one CONFIRMED call on hold and one
                // outgoing EARLY call with 180 give total 3, active 1, hold 1, ringing 1 and
                // outbound 1, with early and connecting 0.
                if (!Equals(channel.callState ,pjsip_inv_state.PJSIP_INV_STATE_NULL))
                {
                    total++;
                    if (Equals(channel.callState , pjsip_inv_state.PJSIP_INV_STATE_CALLING))
                    {
                        outbound++;
                    }else if(Equals(channel.callState , pjsip_inv_state.PJSIP_INV_STATE_INCOMING))
                    {
                        ringing++;
                    } else if (Equals(channel.callState , pjsip_inv_state.PJSIP_INV_STATE_EARLY))
                    {
                        // Early calls are split by status and direction. An outgoing call with 180
                        // counts as outbound and ringing, and an outgoing call with 183 as
                        // outbound and early. Every other early call, including any incoming one,
                        // counts as ringing.
                        if((Equals(channel.callStatus ,pjsip_status_code.PJSIP_SC_RINGING)) && Equals(channel.callDirection,"OUT"))
                            {
                            outbound++;
                            ringing++;
                        }else if((Equals(channel.callStatus,pjsip_status_code.PJSIP_SC_PROGRESS))&& Equals(channel.callDirection, "OUT"))
                        {
                            outbound++;
                            early++;
                        }
                        else
                        {
                            ringing++;
                        }
                    }
                    else if(Equals(channel.callState , pjsip_inv_state.PJSIP_INV_STATE_CONNECTING))
                    {
                        connecting++;
                    }     
                    else if(Equals(channel.callState, pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED) && channel.isOnHold == false)
                    {
                        active++;
                        activeCall = channel.call;
                    }else if (Equals(channel.callState, pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED) && channel.isOnHold == true)
                    {   
                        hold++;
                        holdCall = channel.call;
                    }
                }
            }

            // The connecting count is computed but not passed on, and outbound goes only to the
            // dashboard.
            callSummary.updateSummary(total, early, ringing, active, hold, activeCall, holdCall);
            dashBoard.updateSummary(total, early, ringing, active, hold,outbound,activeCall, holdCall);
            
        }

        /// <summary>
        /// Refreshes sipStackUpdate every ten seconds as a heartbeat. Because of the sleep, the
        /// loop can take up to ten seconds to notice that running became false.
        /// </summary>
        public static void StartSIPMonitoringThread()
        {           
            checkThread("MONITPRING_THREAD");
            while (running )
            {
                log.Info("SIP Stack heartbeat OK");
                sipStackUpdate.UpdateEpochToCurrentTime(); // for every 10 sec                              
                Thread.Sleep(10000);
            }
            log.Info("Exiting Monitoring Thread");
            
        }
        
     

        private static volatile bool running = true;
        static readonly BlockingCollection<Action> taskQueue = new BlockingCollection<Action>();

        private static bool _firstNetworkEvent = true;
        private static bool _retryRunning = false;
   

        /// <summary>
        /// Reacts to the network going down or up, but the first event after Start is skipped.
        /// Going down marks the dashboard unregistered, queues a hangup of every call and stops API
        /// polling. Coming back queues a forced registration, restarts polling and sets
        /// networkReRegister. Errors are logged and not rethrown to the monitor.
        /// </summary>
        private static void NetworkStatusChanged(bool isUp)
        {
            try
            {
                log.Info(string.Format("Network status changed: {0}", isUp));
                if (_firstNetworkEvent)
                {
                    _firstNetworkEvent = false;
                    log.Info("Ignoring first network status event");
                    return;
                }

                if (!isUp)
                {
                    dashBoard.UpdateDSSStatus(false);
                    dashBoard.isAccountRegistered(false);
                    HangupAllCalls();
                    webApi.StopApiPolling();
                }
                else
                {
                    ForcceRegistration(true);
                    webApi.StartApiPolling();
                    networkReRegister = true;
                }
            }
            catch (Exception e)
            {
                log.Error("NetworkStatusChanged handler error", e);
            }
        }

        /// <summary>
        /// The only loop that polls the stack. Each pass handles stack events for up to 10 ms and
        /// then waits up to 10 ms for one queued action. So when idle a pass takes about 20 ms, and
        /// at most one action runs per pass, in the order they were queued.
        /// </summary>
        public static void StartSIPInterface()
        {
            checkThread("SIP_INTERFACE");
            log.Info("PjSIP Thread Started");
            try
            {  
                while (running)
                {
                    ep.libHandleEvents(10);

                    if (taskQueue.TryTake(out var task, 10))
                    {
                        try
                        {
                            // A failing action is logged and the loop keeps going, so one bad
                            // action cannot stop event handling.
                            task();
                        }
                        catch (Exception e)
                        {
                            log.Error("Task execution failed on StartSIPInterface Error:",e);
                        }
                    }
                   
                }
            }
            catch (Exception e1)
            {
                log.Fatal("SIP thread crashed on StartSIPInterface error:",e1);
            }
            log.Info("Exiting PJSIP Thread");
            
        }

        /// <summary>
        /// running is cleared before CompleteAdding, so ExecuteAsync turns away new actions instead
        /// of adding to a completed collection, which would throw. Join waits for the loop to
        /// finish its current pass. Actions still in the queue are not run.
        /// </summary>
        public static void StopSIPInterface()
        {
            try {
                running = false;
                taskQueue.CompleteAdding();
                sipInterfaceThread?.Join();
            }
            catch(Exception e)
            {
                log.Error(string.Format("Error in closing StopSIPInterface thread Error:{0}", e));

            }
        }

        /// <summary>
        /// Queues an action for the SIP thread and returns at once, so the caller sees neither its
        /// result nor its errors. After running becomes false the action is silently dropped.
        /// </summary>
        public static void ExecuteAsync(Action task)
        {
            if (!running) return;

            taskQueue.Add(task);
        }


        /// <summary>
        /// Hangs up currentCall, the call last started by MakeCall. The callId is only used for
        /// logging and for the row-state lookup in TerminateCall. The preview is stopped first when
        /// a video call was started with video enabled.
        /// </summary>
        public static void RequestDisconnect(string callId)
        {
            ExecuteAsync(() =>
            {
                log.Info("Initiating Disconnect For " + callId);

                if (isvideoCallPressed && string.Equals(ConfigureProperties.showVideoCall, "true"))
                {
                    stopPreview();
                    isvideoCallPressed = false;
                }
                TerminateCall(currentCall, callId);
            });
        }

        /// <summary>
        /// Queues muteCalls on the SIP thread; the callId only appears in the log.
        /// </summary>
        public static void RequestMute(string callId)
        {
            ExecuteAsync(() =>
            {
                muteCalls();
                log.Info("Initiating Mute For " + callId);
            });
        }

        /// <summary>
        /// Queues unMuteCalls on the SIP thread; the callId only appears in the log.
        /// </summary>
        public static void RequestUnmute(string callId)
        {
            ExecuteAsync(() =>
            {
                unMuteCalls();
                log.Info("Initiating Unmute For " + callId);
            });
        }

        /// <summary>
        /// Forces registration when at least RE_REGISTRATION_SECONDS have passed since the last
        /// stamp, then restamps. For example, with a setting of 60 and 75 seconds since the stamp,
        /// registration is queued and the next one needs another 60 seconds.
        /// </summary>
        public static void handleReRegistration()
        {
            if ((registrationSuccessUpdate.GetDurationSinceLastEpoch() >= ConfigureProperties.RE_REGISTRATION_SECONDS))
            {
                log.Info("Sending for force registration");
                ForcceRegistration(true);
                registrationSuccessUpdate.UpdateEpochToCurrentTime();
            }
        }

        /// <summary>
        /// Starts a timer whose first tick is immediate and which then fires every
        /// RE_REGISTRATION_SECONDS × 1000 ms. Each tick only queues a forced registration.
        /// _retryRunning stops a second call from creating another timer until
        /// StopRetryRegistration runs.
        /// </summary>
        public static void StartRetryRegistration()
        {
            if (_retryRunning) return;

            _retryRunning = true;
            _retryTimer = new System.Threading.Timer(_ =>
            {
                try
                {
                    ForcceRegistration(true);
                }
                catch (Exception e)
                {
                    log.Error("Retry StartRetryRegistrationr Error:", e);
                }
            },
            null,
            0,
            ConfigureProperties.RE_REGISTRATION_SECONDS*1000);
        }

        /// <summary>
        /// Clears the flag so StartRetryRegistration can run again, then disposes the timer; a tick
        /// already running may still finish.
        /// </summary>
        public static void StopRetryRegistration()
        {
            try
            {
                _retryRunning = false;
                _retryTimer?.Dispose();
                _retryTimer = null;
            }catch(Exception e)
            {
                log.Error("Retry StopRetryRegistrationr Error:", e);
            }
        }

        /// <summary>
        /// Queues a registration refresh for the SIP thread. The non-short-circuit | still reads
        /// IsNetworkUp when isForce is true. With isForce true the refresh is always sent, and with
        /// false only while the monitor reports the network up. The check happens when the action
        /// runs, not when it is queued.
        /// </summary>
        public static void ForcceRegistration(bool isForce)
        {
            ExecuteAsync(() =>
            {
                if (NetworkMonitor.Instance.IsNetworkUp | isForce)
                {
                    log.Info("request ForcceRegistration..");
                    acc.forceRegistration();
                }
                else
                {
                    log.Info("Due to network down ForcceRegistration is suspended..");
                }
            });
        }

        /// <summary>
        /// Blanks every field of the row with this call id, so the slot looks free again. The
        /// hostname column is not in the map and keeps its value. Errors are only logged.
        /// </summary>
        public static void resetCallData(string callID)
        {
            try
            {   
                string defaultValue = "";
                Dictionary<string, object> rowData = new Dictionary<string, object>
                {
                    { "CallID", defaultValue},
                    { "CallDirection", defaultValue },
                    { "RemotePartyNumber", defaultValue },
                    { "RemotePartyName", defaultValue },
                    { "VideoCall", false },
                    { "CallState", defaultValue },
                    { "CallType", defaultValue },
                    { "CallEpoch", defaultValue },
                    { "Active", false },                    
                    { "Caller",defaultValue },
                    { "CallerName", defaultValue},
                    { "RingEpoch", defaultValue },
                    { "HoldEpoch", defaultValue },
                    { "CallStatus", defaultValue },
                    { "HoldCall", false },
                    { "AnswerEpoch", defaultValue },
                    { "IsMute", false }
                };
                activeCallData.UpdateRowByCallID(callID, rowData);
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error on resetCallData Error:{0} for callid:{1}", e,callID));
            }
        }

        /// <summary>
        /// Marks the channel row as released and inactive before the hangup is sent, so the table
        /// shows the release without waiting for the stack to report it.
        /// </summary>
        public static void SetReleaseCall(int channelIndex)
        {
            try
            {
                log.Info(string.Format("Execute Set Release Call for Channel index:{0} for Callid:{1}", channelIndex,activeCallData.GetCallIDFromChannelID(channelIndex)));
                var updates = new Dictionary<string, object>
                {
                    { "CallState","disconnect"},
                    { "CallStatus","disconnect"},
                    { "Active",false }
                };
                activeCallData.UpdateRowById(channelIndex, updates);
            }catch(Exception e)
            {
                log.Error(string.Format("Error on SetReleaseCall Error:{0} for channelindex:{1}", e,channelIndex));
            }
        }

        /// <summary>
        /// Common end-of-call cleanup. It writes the record, removes the call from the manager,
        /// clears currentActiveCall if this is that call, drops the number from
        /// currentDialedNumbers, frees the channel and recounts. The call id comes from the
        /// channel's row; when the row has none, sipCallid is used instead. When both are empty,
        /// nothing is cleaned up and only an error is logged.
        /// </summary>
        public static void executeCalltermination(ActiveCall call, int channelIndex, string sipCallid)
        {
            try
            {                
                var callid = activeCallData.GetCallIDFromChannelID(channelIndex);
                if (!string.IsNullOrEmpty(callid))
                {

                    log.Info(string.Format("Execution Starting executeCalltermination for callid:{0}-{1}-{2}", call.Number, channelIndex,callid));
                    // creatingCDR is not awaited, so the steps below run before the record is
                    // written and the row is cleared.
                    creatingCDR(callid, channelIndex);
                    ActiveCallManager.Instance.RemoveCall(callid);

                    if (currentActiveCall == call)
                    {
                        currentActiveCall = null;
                    }
                    // The list is locked because MakeCall reads and adds to it on the UI thread.
                    lock (currentDialedNumbers) currentDialedNumbers.Remove(call.Number);
                    channelInfo[channelIndex].disconnect();
                    log.Info(string.Format("Execution Completed executeCalltermination for channel:{0}-{1}-{2}", call.Number, channelIndex,callid));
                    updateCallSummary();
                }else if (!string.IsNullOrEmpty(sipCallid))
                {
                    log.Info(string.Format("Execution Starting executeCalltermination for sipCallid:{0}-{1}-{2}", call.Number, channelIndex, sipCallid));
                    creatingCDR(sipCallid, channelIndex);
                    ActiveCallManager.Instance.RemoveCall(sipCallid);

                    if (currentActiveCall == call)
                    {
                        currentActiveCall = null;
                    }
                    lock (currentDialedNumbers) currentDialedNumbers.Remove(call.Number);
                    channelInfo[channelIndex].disconnect();
                    log.Info(string.Format("Execution Completed executeCalltermination for sipCallid:{0}-{1}-{2}", call.Number, channelIndex, sipCallid));
                    updateCallSummary();

                }
                else
                {
                    log.Error(string.Format("Execution Failed  executeCalltermination for sipCallid:{0}-{1}", call.Number, channelIndex));
                }
            }
            catch (Exception )
            {
                log.Error(string.Format("Error on executeCalltermination for channel:{0}", channelIndex));
            }
        }

        /// <summary>
        /// Ends every call whose row carries the given hostname, then sets available mode. It runs
        /// on the SIP thread. Rows whose call id is no longer in the manager give a null call,
        /// which TerminateCall skips.
        /// </summary>
        public static void dropFailoverCalls(string hostname)
        {
            ExecuteAsync(() =>
            {
                try
                {
                    log.Info("=====================================================  OnRecovery EXECUTE START ==========================================================");
                    DataRow[] hostnameCalls = activeCallData.gethostNameCalls(hostname);
                    if (hostnameCalls != null && hostnameCalls.Length > 0)
                    {
                        foreach (DataRow row in hostnameCalls)
                        {
                            string callid = row["CallID"].ToString();
                            ActiveCall call = ActiveCallManager.Instance.GetCall(row["CallID"].ToString());
                            log.Info("Executing Terminatecall on dropFailoverCalls callid:" + callid);
                            // TerminateCall queues another action, so these hangups run on later
                            // passes of the SIP loop in row order, after setAvailableMode below.
                            TerminateCall(call, callid);
                        }

                    }
                    webApi.setAvailableMode();
                    log.Info("=====================================================  OnRecovery EXECUTE FINISH  ==========================================================");
                }
                catch (Exception e)
                {
                    log.Error("Erorr in function dropFailoverCalls");
                }
            });
        }

        /// <summary>
        /// Queues a hangup of the call. A null call is ignored. A call the stack still reports as
        /// active is marked released and hung up. An inactive call goes straight to
        /// executeCalltermination. A "session terminated" error during the hangup also leads to
        /// that cleanup; any other error is only logged.
        /// </summary>
        public static void TerminateCall(ActiveCall call, string callid)
        {
            if (call != null)
            {
                ExecuteAsync(() =>
                {
                    try
                    {
                        if (call.isActive())
                        {
                            var currentStatus = "";
                            if(!String.IsNullOrEmpty(callid))
                            {
                                currentStatus = activeCallData.GetCallStateOfCallID(callid);
                            }

                            // While the row is still ringing, the shared prm gets 486 so the call
                            // is rejected as busy. prm keeps that status for later operations that
                            // do not set their own.
                            if (String.Equals(currentStatus,"Ringing") || String.Equals(currentStatus, "Connecting Media")) {  //This to Handle only for Remote party
                                prm.statusCode = pjsip_status_code.PJSIP_SC_BUSY_HERE;  // instesd of 488 set to 486
                            }

                            SetReleaseCall(call.getId());
                            log.Info("Initiating Call Termination " + call.uuid + " vs callid:"+callid);
                            call.hangup(prm);
                        }else
                        {
                            log.Info(string.Format("On TerminateCall Remove this call from list due to invalid session currentStatus:{0}-{1}-{2}-{3}-{4}-{5}", call.getId(),call.uuid,callid, call.Number, call.isActive(), call.isDisconnected));
                            executeCalltermination(call, call.getId(), callid);
                        }
                    }
                    catch (Exception e)
                    {
                        if (e.Message.Contains("PJSIP_ESESSIONTERMINATED"))
                        {
                            log.Error(string.Format("On TerminateCall PJSIP_ESESSIONTERMINATED Remove this call from list due to invalid session currentStatus:{0}-{1}-{2}-{3}-{4}-{5} Error:{6}", call.getId(),callid,call.uuid, call.Number, call.isActive(), call.isDisconnected, e));
                            executeCalltermination(call, call.getId(), callid);
                        }
                        else
                        {
                            log.Error("An error occurred on TerminateCall remving invalid session callid Error: " + e.Message);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Same as TerminateCall but without a call id, so there is no ringing check and no busy
        /// status. The hangup uses whatever prm last held, and cleanup has only the channel's row
        /// to find the call id.
        /// </summary>
        public static void TerminateActiveCall(ActiveCall call)
        {
            if (call != null)
            {
                ExecuteAsync(() =>
                {
                    try
                    {
                        if (call.isActive())
                        {
                            SetReleaseCall(call.getId());
                            log.Info("Initiating Call TerminateActiveCall " + call.uuid);

                            call.hangup(prm);
                        }
                        else
                        {
                            log.Info(string.Format("On TerminateActiveCall Remove this call from list due to invalid session currentStatus:{0}-{1}-{2}-{3}-{4}", call.getId(),call.uuid, call.Number, call.isActive(), call.isDisconnected));
                            executeCalltermination(call, call.getId(), "");
                        }
                    }
                    catch (Exception e)
                    {
                        if (e.Message.Contains("PJSIP_ESESSIONTERMINATED"))
                        {
                            log.Error(string.Format("On TerminateActiveCall PJSIP_ESESSIONTERMINATED Remove this call from list due to invalid session currentStatus:{0}-{1}-{2}-{3}-{4} Error:{5}", call.getId(),call.uuid, call.Number, call.isActive(), call.isDisconnected, e));
                            executeCalltermination(call, call.getId(), "");
                        }
                        else
                        {
                            log.Error("An error occurred on TerminateActiveCall remving invalid session callid  Error: " + e.Message);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs on the UI thread, since it moves the contact label, and is async void, so callers
        /// do not wait for it. Dialing is refused when the audio device cannot be recovered, when
        /// the number already has a call in progress or when break mode is on. The dial itself is
        /// queued for the SIP thread.
        /// </summary>
        public static async void MakeCall(string number, bool isVideo, string tagValue, string tagName, string dialName, string labelContactChange)
        {
            try
            {
                // Either check failing triggers a device reset. The dial goes ahead only if that
                // reset reports success; otherwise the user sees an audio error.
                if (!IsAudioDeviceConnected(audMgr) || !IsAudioDriverAlive(audMgr))
                {
                    if (!await ResetAudioDevices())
                    {
                        log.Error("MakeCall Still Audio Device Failed Not Connected");
                        dashBoard.audiomikeerror("Could not dial the number, Check Audiodevice or Reconect the HeadSet");
                        return;
                    }
                }

                // The list is also changed on the SIP thread when a call ends.
                lock (currentDialedNumbers)
                if (!currentDialedNumbers.Contains(number) && !DashBoard.isBreakPausePressed)
                {
                    // The number is reserved before the queued dial runs, so a second request for
                    // it is refused even before the stack has started the call.
                    currentDialedNumbers.Add(number);
                    if (!string.IsNullOrEmpty(labelContactChange))
                    {
                        dashBoard.lableContactName.Text = labelContactChange;
                        // Long names get more room. A label longer than 25 characters starts at x
                        // 20, shorter ones at x 65, both at y 11.
                        if (dashBoard.lableContactName.Text.Length > 25)
                        {
                            dashBoard.lableContactName.Location = new Point(20, 11);
                        }
                        else
                        {
                            dashBoard.lableContactName.Location = new Point(65, 11);
                        }
                    }
                    ExecuteAsync(() =>
                    {
                        log.Info("Dialing " + number);
                        // Id -1 means a new call rather than an existing one. currentCall is set
                        // before the hold and before createNewCall are reached.
                        ActiveCall ac = new ActiveCall(acc, -1);
                        currentCall = ac;
                        // HoldCallonBtn queues the hold behind this action, so the held call
                        // changes state after the new call has been started.
                        if (currentActiveCall != null)
                        {
                            HoldCallonBtn(currentActiveCall, "");
                        }
                        ac.createNewCall(number, dialName, isVideo, tagValue, tagName);

                        log.Info("Dialing Sent " + number);
                        lastdialed = number;
                        // Keeps the five most recent distinct numbers, newest first. With five
                        // stored, a new sixth goes to index 0 and the entry pushed to index 5 is
                        // dropped. A number already in the list is not moved to the top.
                        if (!dialedNumbers.Contains(number))
                        {
                            dialedNumbers.Insert(0, number);
                            if (dialedNumbers.Count > 5)
                            {
                                dialedNumbers.RemoveAt(5);
                            }
                        }
                    });
                }
                else
                {

                    log.Info("Could not make call Number alread in currentDialedNumbers list or in breakmode");
                }
            }catch(Exception e)
            {
                log.Error(string.Format("Error while makeing outcall number:{0} Error:{1}", number, e));
            }
        }
        /// <summary>
        /// Queues a 200 OK answer for the call with this id, using a new ActiveCall object for the
        /// account and that id; errors are only logged.
        /// </summary>
        public static void getActiveCallAnswer(int rowindex)
        {
            ExecuteAsync(() =>
            {
                try
                {
                    ActiveCall answercall = new ActiveCall(acc, rowindex);
                    prm.statusCode = pjsip_status_code.PJSIP_SC_OK;
                    answercall.answer(prm);
                }
                catch (Exception e)
                {
                    log.Error("error in function getActiveCallAnswer:  Error:" + e.ToString());
                }
            });
        }

        /// <summary>
        /// Rebuilds the redial menu from dialedNumbers, newest first. Each item gets a 14-point
        /// bold font, left padding 190 and right padding the menu width minus 100, and a click
        /// handler. For example a 300-pixel menu gives a right padding of 200.
        /// </summary>
        public static void SetupContextMenu()
        {
            dashBoard.contextMenuStrip.Items.Clear();
            dashBoard.contextMenuStrip.ShowImageMargin = false;

            foreach (String number in dialedNumbers)
            {
                dashBoard.contextMenuStrip.Items.Add(number);
            }
            foreach (ToolStripMenuItem item in dashBoard.contextMenuStrip.Items)
            {
                item.Font = new Font(item.Font.FontFamily, 14, FontStyle.Bold);
                item.Padding = new Padding(190, 0, dashBoard.contextMenuStrip.Width - 100, 0);
                dashBoard.contextMenuStrip.PerformLayout();
                item.Click += new EventHandler(dashBoard.ContextMenuItem_Click);
            }
        }

        /// <summary>
        /// Shuts the account down on the calling thread. The endpoint is torn down on a separate
        /// thread because StopSIPInterface joins the SIP thread, and the caller then does not wait
        /// for that. The two threads run in no fixed order, and running is cleared on this thread
        /// as well.
        /// </summary>
        public static void stop()
        {
            try
            {
                acc.shutdown();
                acc.Dispose();
                acc = null;
                log.Info("Shutting down Account");
            }
            catch(Exception e)
            {
                log.Error("While Shutting down Account",e);
            }

            new Thread(() =>
            {
                try
                {                    
                    if (ep != null)
                    {
                        checkThread("pjsua2.stop.2");
                        StopSIPInterface();
                        // Set after the SIP thread has stopped and before libDestroy, so
                        // checkThread no longer registers threads with a stack that is being
                        // destroyed.
                        sipThreadRegistered = true;
                        ep.libDestroy();                        
                        ep.Dispose();
                        ep = null;
                        log.Info("Endpoint destroyed");
                    }

                    
                    log.Info("SIP Stack Shutdown");
                }
                catch(Exception e1)
                {
                    log.Error("While shutting sip stack", e1);
                }
                
            }).Start();            

            try
            {
                // Clearing running here also ends the monitoring loop and makes ExecuteAsync drop
                // new actions, even if the teardown thread has not reached StopSIPInterface yet.
                running = false;
                taskAvailable.Set();               
                log.Info("SIP stack stopped cleanly");
            }catch(Exception e2)
            {
                log.Error(string.Format("Error SIP stack stopped Failed Error:{0}",e2));
            }
        }

        /// <summary>
        /// Queues a hangup of every call the endpoint holds. Per-call cleanup is left to the
        /// stack's callbacks. The preview is stopped when video was in use, but isvideoCallPressed
        /// is not cleared.
        /// </summary>
        public static void HangupAllCalls()
        {
            ExecuteAsync(() =>
            {
                log.Info("Executing all call hangup");
                ep.hangupAllCalls();

                if (isvideoCallPressed && string.Equals(ConfigureProperties.showVideoCall, "true"))
                {
                    stopPreview();
                }
            });
        }


        /// <summary>
        /// Answers a ringing call from the dashboard and makes it the current call. The break-mode
        /// and null-call checks run on the calling thread; the answer itself runs on the SIP
        /// thread.
        /// </summary>
        public static void AnswerCallonBtn(ActiveCall activeCall, string callid)
        {
            if (DashBoard.isBreakPausePressed)
            {
                log.Info("Onbreaking could not allow to operate AnswerCallonBtn");
                return;
            }

            if (activeCall == null)
            {
                log.Error("Could not able to pickup answercall due to not finding Active Call:" + callid);
                return;
            }

            
            // To avoid call drop and poor audio by enforcing check before executing the 200 OK 
            if (activeCall.isActive())
            {
                // The device reset runs in the background and is not awaited, so the answer below
                // is queued either way. A failed reset only shows an error.
                if (!IsAudioDeviceConnected(audMgr) || !IsAudioDriverAlive(audMgr))
                {
                    log.Warn("On AnswerCallonBtn Audio device not available. Attempting recovery...");
                    Task.Run(async () =>
                    {
                        if (!await ResetAudioDevices())
                        {
                            log.Error("On AnswerCallonBtn Still Audio Device Failed Not Connected");
                            dashBoard.audiomikeerror("Audio Error, Check Audiodevice or Reconnect the HeadSet");
                        }
                    });
                }
            }
            else
            {
                // A call the stack no longer reports as active is cleaned up here. The answer is
                // still queued, and its handler covers the terminated-session error that follows.
                log.Info(string.Format("On AnswerCallonBtn Remove this call from list due to invalid session currentStatus:{0}-[{1}]-[{2}]-{3}-{4}-{5}", activeCall.getId(), activeCall.uuid,callid, activeCall.Number, activeCall.isActive(), activeCall.isDisconnected));
                executeCalltermination(activeCall, activeCall.getId(), callid);
            }

      
            ExecuteAsync(() =>
            {
                try
                {
                    // The hold is queued behind this action. So the previous call is held after
                    // the new one has been answered, and "Hold Call SucessFul" in the log means
                    // only that the hold was queued.
                    if (currentActiveCall != null)
                    {
                        HoldCallonBtn(currentActiveCall, "");
                       log.Info("On AnswerCallonBtn Hold Call SucessFul for Number:"+currentActiveCall.Number);
                    }

                    // The answer sends 200 OK. Only the exact value "false" for showVideoCall
                    // makes the answer audio only; any other value offers one video stream as
                    // well.
                    prm.statusCode = pjsip_status_code.PJSIP_SC_OK;
                    CallSetting opt = new CallSetting();
                    if (string.Equals(ConfigureProperties.showVideoCall, "false"))
                    {
                        opt.videoCount = 0;
                        opt.audioCount = 1;
                    }
                    else
                    {
                        opt.videoCount = 1;
                        opt.audioCount = 1;
                        opt.reqKeyframeMethod = 2;
                    }

                    prm.opt = opt;
                    activeCall.answer(prm);
                    currentActiveCall = activeCall;
                    activeCall.updateCallInfo();
                }
                catch (Exception e)
                {
                    // Besides a terminated session, an invalid-operation error also counts as a
                    // dead call and triggers cleanup; other errors are only logged.
                    if(e.Message.Contains("PJSIP_ESESSIONTERMINATED") || e.Message.Contains("PJ_EINVALIDOP"))
                    {
                        log.Info(string.Format("On AnswerCallonBtn Remove this call from list due to invalid session currentStatus:{0}-[{1}]-[{2}]-{3}-{4}-{5}", activeCall.getId(),activeCall.uuid, callid, activeCall.Number, activeCall.isActive(), activeCall.isDisconnected));
                        executeCalltermination(activeCall, activeCall.getId(), callid);
                    }
                    else
                    {
                        log.Error(string.Format("An error occurred on AnswerCallonBtn remving invalid session callid Error:{0}", e));
                    }
                }
            });
            log.Info("On AnswerCallonBtn Execute Completed for callid:" + callid);
        }

        /// <summary>
        /// Puts a call on hold, in one of two ways chosen by passivehold. Active mode sends a SIP
        /// hold for a CONFIRMED call. Passive mode keeps the SIP dialog up, cuts the call off from
        /// the microphone and speaker and plays hold music into it. Both increment HoldCallCount
        /// and remember the call in oldHoldCall. Break mode or a null call turns the request away.
        /// </summary>
        public static void HoldCallonBtn(ActiveCall activeCall, string callid)
        {
            if (DashBoard.isBreakPausePressed)
            {
                log.Info("Onbreaking could not allow to operate HoldCallonBtn");
                return;
            }

            if (activeCall == null)
            {
                log.Info("On HoldCallonBtn Active Call Already is Not Avaialble for callid:"+callid);
                return;
            }            

            ExecuteAsync(() =>
            {
                if (!ConfigureProperties.passivehold)
                {
                    try
                    {
                        var info = activeCall.getInfo();
                        // A call that is not yet CONFIRMED, such as one still ringing, is left
                        // alone, and the counter is not touched.
                        if (info.state != pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED)
                        {
                            log.Info(string.Format("Hold ignored: call not in CONFIRMED state. Current={0}", info.state));
                            return;
                        }
                        log.Info("Active Execute HoldCallonBtn: " + activeCall.Number);
                        activeCall.setHold(prm);
                        oldHoldCall = activeCall;
                        DashBoard.HoldCallCount++;

                    }
                    catch (Exception e)
                    {
                        if(e.Message.Contains("PJSIP_ESESSIONTERMINATED"))
                        {
                            log.Error(string.Format("On Active HoldCallonBtn on PJSIP_ESESSIONTERMINATED Remove this call from list due to invalid session currentStatus:{0}-[{1}]-[{2}]-{3}-{4}-{5} Error:{6}", activeCall.getId(),activeCall.uuid, callid, activeCall.Number, activeCall.isActive(), activeCall.isDisconnected, e));
                            executeCalltermination(activeCall, activeCall.getId(), callid);
                        }
                        else
                        {
                            log.Error("An error occurred on Active HoldCallonBtn Error:" + e);
                        }
                    }

                }
                else
                {
                    try
                    {
                        log.Info("Passive Execute HoldCallonBtn: " + activeCall.Number);
                        oldHoldCall = activeCall;
                        // The row is marked held before the media is rewired, so the dashboard
                        // shows Hold at once. It is marked again once the music has started.
                        updateActiveCallState(oldHoldCall.getId(), 3);
                        // Both directions are cut: the microphone no longer feeds the call and the
                        // call no longer reaches the speaker.
                        ep.audDevManager().getCaptureDevMedia().stopTransmit(oldHoldCall.audioMedia);
                        oldHoldCall.audioMedia.stopTransmit(audMgr.getPlaybackDevMedia());
                        
                        log.Info("on Passive hold call uuid "+ oldHoldCall.uuid);
                        // The call port's transmit level goes to 0 here; UnHoldCallonBtn puts it
                        // back to 1.
                        oldHoldCall.audioMedia.adjustTxLevel(0);                       

                        // Any previous player is disposed and a new one is made, so each hold plays
                        // the music from the start.
                        if (oldHoldCall.audiomediaplayer != null)
                        {
                            oldHoldCall.audiomediaplayer.Dispose();
                            oldHoldCall.audiomediaplayer = null;
                        }

                        if (oldHoldCall.audiomediaplayer == null)
                        {
                            oldHoldCall.audiomediaplayer = new AudioMediaPlayer();
                            oldHoldCall.audiomediaplayer.createPlayer(ConfigureProperties.TONES_HOLD_MUSIC, 0);
                            // The player feeds the call's first media stream, so the remote party
                            // hears the configured hold music file.
                            oldHoldCall.audiomediaplayer.startTransmit(AudioMedia.typecastFromMedia(oldHoldCall.getMedia(0)));
                        }

                        DashBoard.HoldCallCount++;
                        updateActiveCallState(oldHoldCall.getId(), 3);
                    }
                    catch (Exception e)
                    {
                        if (e.Message.Contains("PJSIP_ESESSIONTERMINATED"))
                        {
                            log.Error(string.Format("On Passive HoldCallonBtn on PJSIP_ESESSIONTERMINATED Remove this call from list due to invalid session currentStatus:{0}-[{1}]-[{2}]-{3}-{4}-{5} Error:{6}", activeCall.getId(), activeCall.uuid, callid, activeCall.Number, activeCall.isActive(), activeCall.isDisconnected, e));
                            executeCalltermination(activeCall, activeCall.getId(), callid);
                        }
                        else
                        {
                            log.Error("An error occurred on Passive HoldCallonBtn Error:" + e);
                        }
                    }
                    

                }

            });
            log.Info("On HoldCallonBtn Execute Completed for callid:"+callid);
        }

        /// <summary>
        /// Takes a call off hold and makes it the current call. Active mode sends a re-INVITE for a
        /// CONFIRMED call. Passive mode restores the audio links that HoldCallonBtn removed. In
        /// both modes HoldCallCount is decremented but never below zero, and a terminated session
        /// triggers cleanup.
        /// </summary>
        public static void UnHoldCallonBtn(ActiveCall activeCall, string callid)
        {
          
            if (DashBoard.isBreakPausePressed)
            {
                log.Info("Onbreaking could not allow to operate UnHoldCallonBtn");
                return;
            }

            if (activeCall == null)
            {
                log.Info("On UnHoldCallonBtn Active Call Already is Not Avaialble for callid:" + callid);
                return;
            }

            ExecuteAsync(() =>
            {
                if (!ConfigureProperties.passivehold)
                {
                    try
                    {
                        var info = activeCall.getInfo();
                        if (info.state != pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED)
                        {
                            log.Info(string.Format("UnHold ignored: call not in CONFIRMED state. Current={0}", info.state));
                            return;
                        }
                        log.Info("Active Button unhold Called for :" + activeCall.Number);
                        // The options sent are whatever the last operation left in prm.opt, with
                        // only the flag set here.
                        prm.opt.flag = 1;
                        activeCall.reinvite(prm);
                        currentActiveCall = activeCall;

                        if (DashBoard.HoldCallCount > 0)
                        {
                            DashBoard.HoldCallCount--;
                        }

                    }catch (Exception e)
                    {
                        if (e.Message.Contains("PJSIP_ESESSIONTERMINATED"))
                        {
                            log.Error(string.Format("On Active UnHoldCallonBtn PJSIP_ESESSIONTERMINATED Remove this call from list due to invalid session currentStatus:{0}-[{1}]-[{2}]-{3}-{4}-{5} Error:{6}", activeCall.getId(),activeCall.uuid, callid, activeCall.Number, activeCall.isActive(), activeCall.isDisconnected, e));
                            executeCalltermination(activeCall, activeCall.getId(), callid);
                        }
                        else
                        {
                            log.Error("An error occurred on Active UnHoldCallonBtn Error:" + e);
                        }
                    }
                }
                else
                {
                    try
                    {
                        log.Info("Passive Button unhold Called");
                        currentActiveCall = activeCall;

                        log.Info("on Passive unhold call uuid " + currentActiveCall.uuid);
                        // Restores the transmit level and reconnects the microphone to the call
                        // and the call to the speaker before stopping the music.
                        currentActiveCall.audioMedia.adjustTxLevel(1);
                        ep.audDevManager().getCaptureDevMedia().startTransmit(currentActiveCall.audioMedia);
                        currentActiveCall.audioMedia.startTransmit(ep.audDevManager().getPlaybackDevMedia());
                        if(currentActiveCall.audiomediaplayer!= null)
                        {
                            // The music stops reaching the call, but the player is kept; the next
                            // passive hold disposes it and creates a new one.
                            currentActiveCall.audiomediaplayer.stopTransmit(AudioMedia.typecastFromMedia(currentActiveCall.getMedia(0)));
                        }

                        if (DashBoard.HoldCallCount > 0)
                        {
                            DashBoard.HoldCallCount--;
                        }

                        // Media state 1 writes the row back to Active with HoldCall false and
                        // recounts the channels.
                        updateActiveCallState(currentActiveCall.getId(), 1);

                    }catch (Exception e)
                    {
                        if (e.Message.Contains("PJSIP_ESESSIONTERMINATED"))
                        {
                            log.Error(string.Format("On Passive UnHoldCallonBtn PJSIP_ESESSIONTERMINATED Remove this call from list due to invalid session currentStatus:{0}-[{1}]-[{2}]-{3}-{4}-{5} Error:{6}", activeCall.getId(), activeCall.uuid, callid, activeCall.Number, activeCall.isActive(), activeCall.isDisconnected, e));
                            executeCalltermination(activeCall, activeCall.getId(), callid);
                        }
                        else
                        {
                            log.Error("An error occurred on Passive UnHoldCallonBtn Error:" + e);
                        }
                    }

                    
                }

            });
            log.Info("On UnHoldCallonBtn Execute Completed for callid:" + callid);
        }

        /// <summary>
        /// Runs on the UI thread of the first open form, so it does nothing when no form is open.
        /// Any role containing ROLE_AGENT gets textBox1 disabled; every other role gets it enabled.
        /// </summary>
        public static void showDashBoard()
        {
            if (Application.OpenForms.Count > 0)
            {
                Application.OpenForms[0].Invoke((Action)(() =>
                {
                    dashBoard.Show();
                    if (Login.loginUserRole.Contains("ROLE_AGENT"))
                    {
                        dashBoard.textBox1.Enabled = false;
                    }
                    else
                    {
                        dashBoard.textBox1.Enabled = true;
                    }
                }));
            }
        }

        /// <summary>
        /// Closes the dashboard only when it exists, at least one form is open and it is not
        /// already disposed; errors are only logged.
        /// </summary>
        public static void closeDashboard()
        {
            if (dashBoard != null)
            {
                if (Application.OpenForms.Count > 0)
                {
                    try
                    {
                        if (!dashBoard.IsDisposed)
                            dashBoard.Close();
                    }
                    catch (Exception e)
                    {
                        log.Error("An error occurred on closeDashboard Error:" + e);
                    }
                }

            }
        }

        /// <summary>
        /// Queues a blind transfer of the call to sip:&lt;number&gt;@&lt;registrar or domain&gt;,
        /// the same host choice as registration. The shared prm is set to audio only with status
        /// 200. After the transfer request the preview is stopped if video was in use, and errors
        /// are only logged.
        /// </summary>
        public static void BlindTransferBtn(ActiveCall activeCall, string transfernumber)
        {

            if (DashBoard.isBreakPausePressed)
            {
                log.Info("Could not continue process due to in breaking mod BlindTransferBtn");
                return;
            }

            ExecuteAsync(() =>
            {
                try
                {
                    log.Info("Executing BlindTransferBtn for " + activeCall.Number + " vs TransferNumber:" + transfernumber);
                    CallSetting opt = new CallSetting();
                    opt.videoCount = 0;
                    opt.audioCount = 1;
                    prm.opt = opt;
                    prm.statusCode = pjsip_status_code.PJSIP_SC_OK;

                    if (string.IsNullOrEmpty(ConfigureProperties.registrarServer))
                    {
                        activeCall.xfer("sip:" + transfernumber + "@" + ConfigureProperties.domain, prm);
                    }
                    else
                    {
                        activeCall.xfer("sip:" + transfernumber + "@" + ConfigureProperties.registrarServer, prm);
                    }

                    if (isvideoCallPressed && string.Equals(ConfigureProperties.showVideoCall, "true"))
                    {
                        stopPreview();
                        isvideoCallPressed = false;
                    }

                }
                catch (Exception e)
                {
                    log.Error("Error in attended transfer:" + transfernumber + ", Error:" + e);
                }
            });
        }

        /// <summary>
        /// Joins the most recent held call with another call by sending a transfer with Replaces
        /// from the held call. The transfernumber argument is used only in log messages. The target
        /// call depends on the case chosen below, and the work runs on the SIP thread.
        /// </summary>
        public static void AttendentTransferBtn(ActiveCall activeCall, string transfernumber)
        {
            if (DashBoard.isBreakPausePressed)
            {
                log.Info("Could not continue process due to in breaking mod AttendentTransferBtn");
                return;
            }
            string lastHoldCallid = "";

            ExecuteAsync(() =>
            {
                try
                {
                    log.Info("on AttendentTransferBtn executing");
                    CallSetting opt = new CallSetting();
                    opt.videoCount = 0;
                    opt.audioCount = 1;
                    prm.opt = opt;
                    prm.statusCode = pjsip_status_code.PJSIP_SC_OK;

                    //To Get only Last Hold call from the List of Hold
                    DataRow[] callData = activeCallData.getHoldCallsData();
                    if (callData != null && callData.Length > 0)
                    {
                        lastHoldCallid = callData[0]["CallID"].ToString();

                        if (!string.IsNullOrEmpty(lastHoldCallid))
                        {
                            ActiveCall lastHoldCall = ActiveCallManager.Instance.GetCall(lastHoldCallid);

                            log.Info("on AttendentTransferBtn execution get lastHoldParty:" + lastHoldCallid + " holdparty:" + (lastHoldCall != null ? lastHoldCall.Number : "") + " vs Activecall:" + (activeCall != null ? activeCall.Number : "") + " currentCall:" + (currentCall != null ? currentCall.Number : ""));

                            //Attandent Transfer Process 
                            if (lastHoldCall != null && activeCall!= null &&  lastHoldCall == activeCall )
                            {
                                // When the held call and the given call are the same, or no call
                                // was given, the target is the call from the first row of
                                // getAttendantTransferCall. Otherwise the held call is transferred
                                // to replace the given call. If the needed call cannot be found,
                                // nothing is sent and only a log line is written.
                                log.Info("Case2 When active call and holdcall are same and not current call is present then find last talking call");

                                DataRow[] talkingCallData = activeCallData.getAttendantTransferCall();
                                if (talkingCallData != null && talkingCallData.Length > 0)
                                {
                                    string talkingCallid = talkingCallData[0]["CallID"].ToString();
                                    ActiveCall talkingCall = ActiveCallManager.Instance.GetCall(talkingCallid);

                                    log.Info("Case2 when fetching talking call status:" + talkingCall?.Number);
                                    if (talkingCall != null) {
                                        lastHoldCall.xferReplaces(talkingCall, prm);
                                    }
                                    else {
                                        log.Info("Case2 execution of not find last talking call");
                                    }
                                }
                                 else
                                {
                                    log.Info("Case2 execution of not find last talking callid");
                                }
                            }
                            else if (lastHoldCall != null && activeCall!= null && activeCall != lastHoldCall)
                            {
                                log.Info("Case3 When holdcall present and different from activecall");

                                lastHoldCall.xferReplaces(activeCall, prm);
                            }else if(lastHoldCall !=null && activeCall == null)
                            {
                                log.Info("Case4 When active call is null holdcall not null");

                                DataRow[] talkingCallData = activeCallData.getAttendantTransferCall();
                                if (talkingCallData != null && talkingCallData.Length > 0)
                                {
                                    string talkingCallid = talkingCallData[0]["CallID"].ToString();
                                    ActiveCall talkingCall = ActiveCallManager.Instance.GetCall(talkingCallid);

                                    log.Info("Case2 when fetching talking call status:" + talkingCall?.Number);
                                    if (talkingCall != null)
                                    {
                                        lastHoldCall.xferReplaces(talkingCall, prm);
                                    }
                                    else
                                    {
                                        log.Info("Case4 execution of not find last talking call");
                                    }

                                }
                                else
                                {
                                    log.Info("Case4 execution of not find last talking callid");
                                }
                            }
                            else
                            {
                                log.Info("missing lastHoldCall data so failed to execute attandanttransfer: "+ transfernumber);                         
                            }
                        }
                        else
                        {
                            log.Info("missing hold call so failed to execute attandanttransfer:" + transfernumber);
                        }
                    }
                    else
                    {
                        log.Info("Can not process the attandant transfer due to not one hold the call found");
                    }
                }
                catch (Exception e)
                {
                    log.Error("Error in attended transfer:" + transfernumber + ", Error:" + e);
                }
            });
        }

        /// <summary>
        /// Switches every audio and video codec off by setting priority 0, then re-enables the ones
        /// named in defaultCodec in the order listed. Any failure stops the rest of the setup and
        /// is only logged.
        /// </summary>
        private static void addCodecSetting()
        {
            try
            {
                CodecInfoVector2 codecVec = ep.codecEnum2();
                CodecInfoVector2 videoCodecVec = ep.videoCodecEnum2();

                // An empty setting falls back to "PCMU,PCMA", and the setting itself is changed.
                if (ConfigureProperties.defaultCodec.Equals(""))
                {
                    ConfigureProperties.defaultCodec = "PCMU,PCMA";
                }
                String[] codecs = ConfigureProperties.defaultCodec.Split(',');
                int size = codecs.Length;
                byte prio = 50;
                int priority = 1;
                foreach (CodecInfo ci in codecVec)
                {   
                    log.Info("Available Audio Codec In Media Library: " + ci.codecId);

                     ep.codecSetPriority(ci.codecId, 0);
                }
                foreach (CodecInfo ci in videoCodecVec)
                {
                    log.Info("Available Video Codec In Media Library: " + ci.codecId);

                    ep.videoCodecSetPriority(ci.codecId, 0);
                }

                // For each name in order, the first audio codec whose id contains it gets the
                // current priority, which then drops by one. For example "PCMU,PCMA" gives PCMU 50
                // and PCMA 49. A name with no match enables nothing and does not use up a
                // priority.
                for (int i = 0; i < size; i++) 
                {
                    for (int j = 0; j < codecVec.Count; j++)
                    {
                        if (codecVec[j].codecId.Contains(codecs[i]) )
                        {
                            log.Info("Enabled Audio with Priority  " + codecs[i] + " and Priority:" + priority++);

                            ep.codecSetPriority(codecVec[j].codecId, prio);
                            prio--;
                           break;
                        }
                    }
                }

                prio = 50;
                priority = 1;

                for (int i = 0; i < size; i++)
                {
                    for(int j = 0; j < videoCodecVec.Count; j++)
                    {
                        if (videoCodecVec[j].codecId.Contains(codecs[i]) && videoCodecVec[j].codecId.Contains("H264"))
                        {
                            log.Info("Enabled Video with Priority  " + codecs[i]+" and Priority:"+priority++);
                            ep.videoCodecSetPriority(videoCodecVec[j].codecId, prio);
                            prio--;
                            VidCodecParam param = ep.getVideoCodecParam(videoCodecVec[j].codecId);
                            // Matching H264 codecs get a 240-wide, 320-high encoder format,
                            // written back through setVideoCodecParam.
                            param.encFmt.width = 240;
                            param.encFmt.height = 320;
                            ep.setVideoCodecParam(videoCodecVec[j].codecId, param);
                            
                            break;
                        }
                        else {
                            log.Info("Enabled Video with Priority  " + codecs[i] + " and Priority:" + priority++);
                            ep.videoCodecSetPriority(videoCodecVec[j].codecId, prio);
                            prio--;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Error in addCodecSetting {} ", e);
            }
        }

        /// <summary>
        /// Builds the shared prm for a new call: audio only, or one video stream, depending on
        /// showVideoCall and isVideo. It then adds custom SIP headers chosen by tagName with tagValue as the
        /// value. When either tag is empty, or tagName is unknown, a fresh empty SipTxOption replaces
        /// any headers left from earlier.
        /// </summary>
        public static CallOpParam getPRM(bool isVideo, string tagValue, string tagName)
        {
            // The flag is set whenever video calls are enabled, even for an audio-only dial, so
            // disconnect and transfer then stop the preview.
            if (string.Equals(ConfigureProperties.showVideoCall, "true"))
            {
                isvideoCallPressed = true;
            }
            CallSetting opt = new CallSetting();
            // Only the exact value "false" forces audio only. Any other value honours isVideo and
            // also sets the keyframe request method.
            if (string.Equals(ConfigureProperties.showVideoCall, "false"))
            {
                opt.videoCount = 0;
                opt.audioCount = 1;
            }
            else
            {
                if (isVideo)
                {
                    opt.videoCount = 1;
                    opt.audioCount = 1;
                }
                else
                {
                    opt.videoCount = 0;
                    opt.audioCount = 1;
                }
                opt.reqKeyframeMethod = 2;
            }
            prm.opt = opt;

            try
            {
                if (!string.IsNullOrEmpty(tagValue) && !string.IsNullOrEmpty(tagName))
                {
                    log.Info("Finding tag from Event:" + tagValue + ",tag2:" + tagName);
                    bool headerFlag = false;
                    SipHeaderVector infoVector = null;
                    SipTxOption sto = null;

                    SipHeader eventHeader = null;
                    SipHeader brodcastHeader = null;
                    SipHeader puiHeader = null;


                    // This check stands apart from the chain below. For "X-Conferencecall" none of
                    // the later names match, so its header remains the one sent.
                    if (String.Equals("X-Conferencecall", tagName))
                    {
                        log.Info("uc conference call tag");
                        infoVector = new SipHeaderVector();

                        headerFlag = true;
                        eventHeader = new SipHeader();
                        eventHeader.hName = tagName;
                        eventHeader.hValue = tagValue;
                        infoVector.Add(eventHeader);

                    }


                    // Each tag name maps to fixed header names. GroupCall and Pa-List also add a
                    // header with a fixed "true" value, and the header value is tagValue
                    // elsewhere.
                    if (String.Equals("ConnectBarging", tagName))
                    {
                        log.Info("connect bargin call tag");
                        infoVector = new SipHeaderVector();

                        headerFlag = true;
                        eventHeader = new SipHeader();
                        eventHeader.hName = "X-operatordialinbargin";
                        eventHeader.hValue = tagValue;
                        infoVector.Add(eventHeader);
                    }
                    else if (String.Equals("connectcall", tagName))
                    {
                        infoVector = new SipHeaderVector();

                        headerFlag = true;
                        eventHeader = new SipHeader();
                        eventHeader.hName = "X-coral-connect-uuid";
                        eventHeader.hValue = tagValue;
                        infoVector.Add(eventHeader);
                    }
                    else if (String.Equals("GroupCall", tagName))
                    {

                        infoVector = new SipHeaderVector();

                        headerFlag = true;
                        eventHeader = new SipHeader();
                        eventHeader.hName = "X-DISPATCHER";
                        eventHeader.hValue = "true";

                        infoVector.Add(eventHeader);
                    }
                    else if (String.Equals("Pa-List", tagName))
                    {

                        infoVector = new SipHeaderVector();

                        headerFlag = true;
                        brodcastHeader = new SipHeader();
                        brodcastHeader.hName = "X-Pa-Broadcast";
                        brodcastHeader.hValue = "true";
                        eventHeader = new SipHeader();
                        eventHeader.hName = "X-Pa-List";
                        eventHeader.hValue = tagValue;

                        infoVector.Add(brodcastHeader);
                        infoVector.Add(eventHeader);
                    }
                    else if (String.Equals("Public-Emergency", tagName))
                    {
                        log.Info("public emergency call tag");
                        infoVector = new SipHeaderVector();

                        headerFlag = true;
                        brodcastHeader = new SipHeader();
                        brodcastHeader.hName = "X-Public-Emergency";
                        brodcastHeader.hValue = tagValue;

                        infoVector.Add(brodcastHeader);
                    }
                    else if(String.Equals(tagName, "department") || String.Equals(tagName, "zone"))
                    {
                        // Department and zone broadcasts send three headers: the broadcast flag,
                        // X-Dept or X-Zone with tagValue, and a record header with
                        // currentCall.uuid. This branch therefore needs currentCall to be set.
                        headerFlag = true;
                        infoVector = new SipHeaderVector();
                            
                        brodcastHeader = new SipHeader();
                        brodcastHeader.hName = "X-Ec-Broadcast";
                        brodcastHeader.hValue = "true";

                         //dept or zone
                        if (String.Equals(tagName, "department")) {
                            eventHeader = new SipHeader();
                            eventHeader.hName = "X-Dept";
                            eventHeader.hValue = tagValue;
                        }else if (String.Equals(tagName, "zone")) {
                            eventHeader = new SipHeader();
                            eventHeader.hName = "X-Zone";
                            eventHeader.hValue = tagValue;
                        }                       
                        puiHeader = new SipHeader();
                        puiHeader.hName = "X-BrodcastRecordUUID";
                        puiHeader.hValue = currentCall.uuid;

                        infoVector.Add(brodcastHeader);
                        infoVector.Add(eventHeader);
                        infoVector.Add(puiHeader);
                    }

                    // Headers go into a new SipTxOption. Without a recognised tag name an empty
                    // one is used, so headers from an earlier call are not sent again.
                    if (headerFlag)
                    {
                        sto = new SipTxOption();
                        sto.headers = infoVector;
                        prm.txOption = sto;
                    }
                    else
                    {
                        prm.txOption = new SipTxOption();
                    }
                }
                else
                {
                    prm.txOption = new SipTxOption();
                }
            }
            catch (Exception e)
            {
                log.Error("Excption in getting Windos event" + e);
            }
            // The shared prm object itself is returned, not a copy, so later operations that
            // change prm also change what the caller holds.
            return prm;
        }

        /// <summary>
        /// The preview is started on a new registered thread so the caller does not wait. The
        /// window handle is stored in the shared previewParam before that thread reads it.
        /// </summary>
        public static void startPreview(IntPtr hwnd)
        {
            try
            {
                // The handle is written on the calling thread before the worker starts, so the
                // worker always sees it.
                previewParam.window.handle.setWindow(hwnd.ToInt64());
                new Thread(() =>
                {
                    try {
                        checkThread("pjsua2.startPreview");

                        vp.start(previewParam);
                        log.Info("Preview started");
                    }
                    catch (Exception e)
                    {
                        log.Error("Exception in startPreview: " + e.Message);
                    }
                }).Start();
                
            }
            catch (Exception e)
            {
                log.Error("Exception in startPreview: " + e.Message);
            }
        }


        /// <summary>
        /// On a new registered thread, attaches the given video window to displayWindow and sets
        /// its size to 335 × 205. A null window is only logged; errors inside the thread are logged
        /// there and never reach the caller.
        /// </summary>
        public static void updatePreviewWindow(VideoWindow videoWindow)
        {
            try
            {
                if (videoWindow != null)
                {

                    new Thread(() =>
                    {
                        try
                        {
                            log.Info("Preview window updated Thread Started");
                            checkThread("pjsua2.updatePreviewWindow");
                            VideoWindowHandle vwh = new VideoWindowHandle();
                            if (vwh != null)
                            {
                                vwh.handle.setWindow(displayWindow.ToInt64());
                                VideoWindow vw = videoWindow;
                                MediaSize ms = new MediaSize();
                                ms.h = 205;
                                ms.w = 335;
                                vw.setSize(ms);
                                vw.setWindow(vwh);
                                log.Info("Preview window updated");
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error("Exception in updatePreviewWindow: " + e.Message);
                        }
                    }).Start();
                }
                else
                {
                    log.Error("updatePreviewWindow is not setting videoWindow due to null");
                }
            }
            catch (Exception e)
            {
                log.Error("Exception in updatePreviewWindow: " + e.Message);
            }
        }

        /// <summary>
        /// Like updatePreviewWindow, but for the local preview. It attaches the preview's own
        /// window to displayWindowprewviw at 335 × 205 and then starts the preview again on one
        /// more registered thread. The videoWindow argument is only checked for null and is not
        /// used otherwise.
        /// </summary>
        public static void updatePreviewWindowreal(VideoWindow videoWindow)
        { 
            try
            {
                if (videoWindow != null)
                {
                    new Thread(() =>
                    {
                        try
                        {
                            log.Info("updatePreviewWindowreal Thread Started");
                            checkThread("pjsua2.updatePreviewWindow");
                            VideoWindowHandle vwh = new VideoWindowHandle();
                            if (vwh != null)
                            {
                                vwh.handle.setWindow(displayWindowprewviw.ToInt64());
                                VideoWindow vw = vp.getVideoWindow();
                                MediaSize ms = new MediaSize();
                                ms.h = 205;
                                ms.w = 335;
                                vw.setSize(ms);
                                vw.setWindow(vwh);

                                // start() in this class start the Preview which is needed when windows audio device is changed 
                                new Thread(() =>
                                {
                                    try
                                    {
                                        log.Info("Preview starting Thread");
                                        checkThread("pjsua2.startPreview");
                                        vp.start(previewParam);
                                        log.Info("Preview started Thread");
                                    }
                                    catch (Exception e)
                                    {
                                        log.Error("Exception in Preview started of updatePreviewWindowreal: " + e.Message);
                                    }
                                }).Start();

                                log.Info("Preview window updated (updatePreviewWindowreal)");
                            }   
                           
                        }
                        catch (Exception e)
                        {
                            log.Error("Exception in (pjsua.2)updatePreviewWindowreal: " + e.Message);
                        }
                    }).Start();
                }
                else
                {
                    log.Error("updatePreviewWindowreal is not setting videoWindow due to null");
                }
            }
            catch (Exception e)
            {
                log.Error("Exception in updatePreviewWindowreal: " + e.Message);
            }
        }

        /// <summary>
        /// Registers the calling thread, since stopPreview is called from threads such as the SIP
        /// thread and UI handlers, then stops the preview. Errors are only logged.
        /// </summary>
        public static void stopPreview()
        {
            try
            {
                checkThread("pjsua2.stopPreview");
                log.Info("Preview stopped");
                vp.stop();
            }
            catch (Exception e)
            {
                log.Error("Exception in stopPreview: " + e.Message);
            }
        }

        /// <summary>
        /// Treats the driver as alive when the manager exists and enumerates at least one device. A
        /// null manager, an empty list or any exception gives false.
        /// </summary>
        public static bool IsAudioDriverAlive(AudDevManager adm)
        {
            try
            {
                if (adm == null)
                {
                    log.Error("Audio driver missing from IsAudioDriverAlive");
                    return false;
                }
                AudioDevInfoVector2 devices = adm.enumDev2();
                if (devices != null && devices.Count > 0)
                    return true;
                else
                    return false;

            }catch(Exception e)
            {
                log.Error(string.Format("Audio driver missing from IsAudioDriverAlive Error:{0}", e));
                return false;
            }
        }

        /// <summary>
        /// True only when the capture and playback media ports can be read and both device ids are
        /// non-negative. A null manager gives false, and so does an exception, which the library
        /// raises when no sound device is open.
        /// </summary>
        public static bool IsAudioDeviceConnected(AudDevManager audivicemgr)
        {
            try
            {
                if (audivicemgr == null)
                {
                    log.Error("Audio driver missing from IsAudioDeviceConnected");
                    return false;
                }

                AudioMedia capture = audivicemgr.getCaptureDevMedia();
                AudioMedia playback = audivicemgr.getPlaybackDevMedia();
                int capId = audivicemgr.getCaptureDev();
                int playbackId = audivicemgr.getPlaybackDev();
                if (capture == null || playback == null || capId < 0 || playbackId < 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                log.Error(string.Format("Audio device not connected or invalid. Error:{0}", e));
                return false;
            }
        }

        /// <summary>
        /// Refreshes the device list and reselects capture and playback devices, first by the
        /// configured names and otherwise by the first device with inputs or outputs. It returns
        /// true only after both are set and audMgr points at the manager. Every failure path
        /// returns false.
        /// </summary>
        public static async Task<bool> ResetAudioDevices()
        {
            try
            {
                log.Info("Called ResetAudioDevices..");
                // ep is copied to a local first, because stop() can set the field to null from
                // another thread.
                var endpoint = ep;
                if (endpoint == null)
                {
                    log.Error("[ResetAudioDevices] No EndPoint detected.");
                    return false;
                }
                AudDevManager adm = endpoint.audDevManager();
                if (adm == null)
                {
                    log.Error("[ResetAudioDevices] No audio device manager.");
                    return false;                 
                    
                }

                adm.refreshDevs();
                var devices = adm.enumDev2();
                if (devices == null || devices.Count == 0)
                {
                    log.Error("[ResetAudioDevices] No audio devices detected.");
                    return false;
                }

                int captureDev = -1, playbackDev = -1;
                for (int i = 0; i < devices.Count; i++)
                {
                    var di = devices[i];
                    log.Info(string.Format("AudioDev[{0}] name={1}", i, di.name));

                    if (captureDev == -1 && di.inputCount > 0)
                    {
                        // A device matches when the configured name starts with the device name,
                        // ignoring case, or when either name contains the other. For example, the
                        // name "Headset Microphone (USB)" matches a device called "Headset
                        // Microphone". The first match wins.
                        if (ConfigureProperties.microphonedevice.StartsWith(devices[i].name, StringComparison.OrdinalIgnoreCase) ||
                        devices[i].name.Contains(ConfigureProperties.microphonedevice) ||
                        ConfigureProperties.microphonedevice.Contains(devices[i].name))
                        {
                            captureDev = i;
                            
                        }                      
                    }
                    if (playbackDev == -1 && di.outputCount > 0)
                    {
                        if (ConfigureProperties.speakerdevice.StartsWith(devices[i].name, StringComparison.OrdinalIgnoreCase) ||
                        devices[i].name.Contains(ConfigureProperties.speakerdevice) ||
                        ConfigureProperties.speakerdevice.Contains(devices[i].name))
                        {
                            playbackDev = i;                           
                        }
                    }
                }

                if (captureDev == -1)
                {
                    for (int i = 0; i < devices.Count; i++)
                    {
                        if (devices[i].inputCount > 0)
                        {
                            captureDev = i;
                            
                            break;
                        }
                    }
                }

                if (playbackDev == -1)
                {
                    for (int i = 0; i < devices.Count; i++)
                    {
                        if (devices[i].outputCount > 0)
                        {
                            playbackDev = i;
                            
                            break;
                        }
                    }
                }

                if (captureDev < 0 || playbackDev < 0)
                {
                    log.Error("No valid audio devices found.");
                    return false;
                }

                // The null device is set first and the code pauses 100 ms, so the old devices are
                // closed before the new ones are opened.
                adm.setNullDev();
                await Task.Delay(100);
                adm.setCaptureDev(captureDev);
                adm.setPlaybackDev(playbackDev);

                audMgr = adm;

                log.Info(string.Format("[ResetAudioDevices] Capture={0}, Playback={1}", captureDev, playbackDev));
                return true;
            }catch(Exception e)
            {
                log.Error("[ResetAudioDevices] Failed", e);
                return false;
            }
        }

        /// <summary>
        /// Chooses capture and playback devices by the configured names only, with the same
        /// matching as ResetAudioDevices but without the fallback. If either has no match, no
        /// device is set and audMgr is left as it was. The local audMgr hides the static field, so
        /// the field is set through the class name.
        /// </summary>
        public static AudDevManager InitializeAudioDevice()
        {
            AudDevManager adm = null;
            try
            {
                AudDevManager audMgr = ep.audDevManager();
                audMgr.refreshDevs();
                
                AudioDevInfoVector2 devices = audMgr.enumDev2();
                if (devices == null || devices.Count == 0)
                {
                    log.Error("[InitializeAudioDevice] No audio devices detected after refresh.");
                    return null;
                }
                int capId = -1, playbackId = -1;

                for (int i = 0; i < devices.Count; i++)
                {
                    var device = devices[i];
                    log.Info(string.Format("InitializeAudioDevice AudioDev[{0}] name={1}", i,device.name));
                    if (capId == -1 && device.inputCount > 0)
                    {
                        if (ConfigureProperties.microphonedevice.StartsWith(devices[i].name, StringComparison.OrdinalIgnoreCase) ||
                        devices[i].name.Contains(ConfigureProperties.microphonedevice) ||
                        ConfigureProperties.microphonedevice.Contains(devices[i].name))
                        {
                            capId = i;                           
                            log.Info(String.Format("[Windows Default Capture] {0} captureid:{1}", devices[capId].name, capId));
                        }
                    }
                    if (playbackId == -1 && device.outputCount > 0)
                    {
                        if (ConfigureProperties.speakerdevice.StartsWith(devices[i].name, StringComparison.OrdinalIgnoreCase) ||
                        devices[i].name.Contains(ConfigureProperties.speakerdevice) ||
                        ConfigureProperties.speakerdevice.Contains(devices[i].name))
                        {
                            playbackId = i;                           
                            log.Info(String.Format("[Windows Default Playback] {0} playbackid:{1}", devices[playbackId].name, playbackId));
                        }                        
                    }
                }

                if (capId == -1 || playbackId == -1)
                {
                    log.Error("[InitializeAudioDevice] No valid capture/playback devices found.");
                    return adm;
                }

                audMgr.setCaptureDev(capId);
                audMgr.setPlaybackDev(playbackId);
                TelephonyApplication.audMgr = audMgr;
                log.Info(string.Format("[InitializeAudioDevice] Audio initialized to system default devices.Cap={0}, Play={1}", capId, playbackId));
                

            }
            catch (Exception e)
            {
                log.Error("[InitializeAudioDevice] Audio initialization failed.", e);
            }
            return adm;
        }

        /// <summary>
        /// Refreshes the devices and keeps the current ones if both media ports can be read.
        /// Otherwise it picks devices by name, with the first device that has inputs or outputs as
        /// a fallback when no name matches.
        /// </summary>
        public static bool ReinitializeAudio()
        {
            try
            {
                // Again the local audMgr hides the field; the field is set only when devices are
                // chosen manually below.
                AudDevManager audMgr = ep.audDevManager();
                audMgr.refreshDevs();

                try
                {
                    var cap = audMgr.getCaptureDevMedia();
                    var play = audMgr.getPlaybackDevMedia();
                    if (cap != null && play != null)
                    {
                        // When both media ports can be read, the current devices are kept and
                        // nothing else, including audMgr, is changed.
                        return true;
                    }
                }
                catch
                {
                    log.Warn("[ReinitializeAudio] Default device not available, trying manual selection...");
                }

                int capId = -1, playbackId = -1, capFallback = -1, playbackFallback = -1;
                var devices = audMgr.enumDev2();
                for (int i = 0; i < devices.Count; i++)
                {
                    var device = devices[i];
                    log.Info(string.Format("[ReinitializeAudio] AudioDev[{0}] name={1}", i, device.name));
                    if (capId == -1 && device.inputCount > 0)
                    {
                        if (ConfigureProperties.microphonedevice.StartsWith(devices[i].name, StringComparison.OrdinalIgnoreCase) ||
                        devices[i].name.Contains(ConfigureProperties.microphonedevice) ||
                        ConfigureProperties.microphonedevice.Contains(devices[i].name))
                        {
                            capId = i;                           
                            log.Info(String.Format("[Windows Default Capture] {0} captureid:{1}", devices[capId].name, capId));
                        }
                    }
                    if (playbackId == -1 && device.outputCount > 0)
                    {
                        if (ConfigureProperties.speakerdevice.StartsWith(devices[i].name, StringComparison.OrdinalIgnoreCase) ||
                        devices[i].name.Contains(ConfigureProperties.speakerdevice) ||
                        ConfigureProperties.speakerdevice.Contains(devices[i].name))
                        {
                            playbackId = i;                            
                            log.Info(String.Format("[Windows Default Playback] {0} playbackid:{1}", devices[playbackId].name, playbackId));
                        }                        
                    }

                    // fallback - pick any working device
                    if (capFallback == -1 && device.inputCount > 0) capFallback = i;
                    // The fallback keeps the first device with inputs or outputs, so a name match
                    // later in the list still takes precedence.
                    if (playbackFallback == -1 && device.outputCount > 0) playbackFallback = i;
                }
                if (capId == -1) capId = capFallback;
                if (playbackId == -1) playbackId = playbackFallback;

                if (capId >= 0 && playbackId >= 0)
                {
                    audMgr.setCaptureDev(capId);
                    audMgr.setPlaybackDev(playbackId);
                    log.Info(string.Format("[ReinitializeAudio] Audio reinitialized manually. Cap={0}, Play={1}", capId, playbackId));
                    TelephonyApplication.audMgr = audMgr;
                    return true;
                }

                log.Error("[ReinitializeAudio] No usable audio devices found.");
                return false;

            }
            catch (Exception e)
            {
                log.Error("[ReinitializeAudio] Audio reinitialization failed.", e);
                return false;
            }
        }

        /// <summary>
        /// Starts at most one background device reset. A call made while one is running returns at
        /// once without showing anything. Otherwise the flag is cleared when the reset ends, even
        /// if it throws, and the audio error is shown on the UI thread at once, without waiting for
        /// the result.
        /// </summary>
        public static void TriggerAudioReset()
        {
            if (Interlocked.Exchange(ref resettingAudio, 1) == 1)
            {
                return; // already resetting
            }

            Task.Run(async () =>
            {
                try
                {
                    await ResetAudioDevices();
                }
                finally
                {
                    Interlocked.Exchange(ref resettingAudio, 0);
                }
            });

            dashBoard.BeginInvoke((Action)(() =>
            {
                dashBoard.audiomikeerror("Audio Error, Check Audiodevice or Reconnect the HeadSet");
            }));
        }
    }

   
}
