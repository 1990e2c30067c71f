// Stands in for pjsua2's Call and the call information and callback parameters it hands out: one INVITE session
// with the PBX of shared/pbx-protocol.md per call slot (0 … maxCalls-1), its states and the callbacks they raise.
using System;
using System.Net;

namespace pjsua2xamarin.pjsua2
{
    /// <summary>
    /// Only these fields exist here, while pjsua2's CallInfo also carries the role, account id,
    /// local URI, remote contact, durations and the call setting.
    /// </summary>
    public class CallInfo : IDisposable
    {
        public int id { get; set; } = -1;
        public string callIdString { get; set; } = "";
        public string remoteUri { get; set; } = "";
        public string localContact { get; set; } = "";
        public pjsip_inv_state state { get; set; }
        public string stateText { get; set; } = "";
        public pjsip_status_code lastStatusCode { get; set; }
        public uint remVideoCount { get; set; }
        public CallMediaInfoVector media { get; set; } = new CallMediaInfoVector();
        public virtual void Dispose() { }
    }

    public class CallMediaInfo : IDisposable
    {
        public pjmedia_type type { get; set; }
        public pjsua_call_media_status status { get; set; }
        public uint index { get; set; }
        public VideoWindow videoWindow { get; set; } = new VideoWindow();
        public virtual void Dispose() { }
    }

    public class CallMediaInfoVector : System.Collections.Generic.List<CallMediaInfo>, IDisposable
    {
        public virtual void Dispose() { }
    }

    public class OnCallStateParam : IDisposable
    {
        public virtual void Dispose() { }
    }

    public class OnCallMediaStateParam : IDisposable
    {
        public virtual void Dispose() { }
    }

    public class OnCallTsxStateParam : IDisposable
    {
        public SipEvent e { get; set; } = new SipEvent();
        public virtual void Dispose() { }
    }

    public class SipEvent : IDisposable
    {
        public SipEventBody body { get; set; } = new SipEventBody();
        public virtual void Dispose() { }
    }

    public class SipEventBody : IDisposable
    {
        public TsxStateEvent tsxState { get; set; } = new TsxStateEvent();
        public virtual void Dispose() { }
    }

    public class TsxStateEvent : IDisposable
    {
        public TsxStateEventSrc src { get; set; } = new TsxStateEventSrc();
        public virtual void Dispose() { }
    }

    public class TsxStateEventSrc : IDisposable
    {
        public SipRxData rdata { get; set; } = new SipRxData();
        public virtual void Dispose() { }
    }

    public class OnCallReplaceRequestParam : IDisposable
    {
        public SipRxData rdata { get; set; } = new SipRxData();
        public virtual void Dispose() { }
    }

    public class OnCallReplacedParam : IDisposable
    {
        public int newCallId { get; set; } = -1;
        public virtual void Dispose() { }
    }

    public class OnCallRxReinviteParam : IDisposable
    {
        public SipRxData rdata { get; set; } = new SipRxData();
        public virtual void Dispose() { }
    }

    public class Call : IDisposable
    {
        private readonly Account account;
        private int id;
        private CallSession session;

        /// <summary>An id of an existing call makes this object the receiver of that call's callbacks; -1 is for makeCall.</summary>
        public Call(Account acc, int callId)
        {
            account = acc;
            id = callId;
            if (callId < 0) return;
            lock (Sip.Sync)
            {
                session = callId < Sip.Slots.Length ? Sip.Slots[callId] : null;
                if (session != null) session.Receiver = this;
            }
        }

        public virtual void onCallState(OnCallStateParam prm) { }
        public virtual void onCallTsxState(OnCallTsxStateParam prm) { }
        public virtual void onCallMediaState(OnCallMediaStateParam prm) { }
        public virtual void onCallReplaceRequest(OnCallReplaceRequestParam prm) { }
        public virtual void onCallReplaced(OnCallReplacedParam prm) { }
        public virtual void onCallRxReinvite(OnCallRxReinviteParam prm) { }

        /// <summary>The call's slot; it stays the same after the call has ended.</summary>
        public int getId()
        {
            return id;
        }

        public bool isActive()
        {
            lock (Sip.Sync) return session != null && !session.Freed && session.State != pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED;
        }

        public CallInfo getInfo()
        {
            var info = Sip.InfoInCallback<CallInfo>(session);
            if (info != null) return info;
            lock (Sip.Sync) return Live("pjsua_call_get_info()").Info();
        }

        /// <summary>Sends the INVITE; as in pjsua2, onCallState(CALLING) runs before this returns.</summary>
        public void makeCall(string dst_uri, CallOpParam prm)
        {
            CallSession s;
            CallInfo calling;
            lock (Sip.Sync)
            {
                if (session != null) throw Sip.Error("pjsua_call_make_call()", "PJ_EINVALIDOP");
                s = CallSession.Dial(account, dst_uri, prm);
                s.Receiver = this;
                session = s;
                id = s.Slot;
                calling = s.Info();
            }
            Sip.Invoke(s, calling, () => s.Receiver?.onCallState(new OnCallStateParam()));
        }

        public void answer(CallOpParam prm)
        {
            lock (Sip.Sync) Live("pjsua_call_answer2()").Answer(prm);
        }

        public void hangup(CallOpParam prm)
        {
            lock (Sip.Sync) Live("pjsua_call_hangup()").Hangup((int)prm.statusCode, prm);
        }

        public void setHold(CallOpParam prm)
        {
            lock (Sip.Sync) Live("pjsua_call_set_hold2()").Reinvite(true, null, prm);
        }

        /// <summary>opt.flag 1 (PJSUA_CALL_UNHOLD) takes the call off hold; otherwise a held call stays held.</summary>
        public void reinvite(CallOpParam prm)
        {
            lock (Sip.Sync)
            {
                var s = Live("pjsua_call_reinvite2()");
                s.Reinvite((prm.opt.flag & 1) == 0 && s.LocalHold, prm.opt, prm);
            }
        }

        public void xfer(string dest, CallOpParam prm)
        {
            lock (Sip.Sync) Live("pjsua_call_xfer()").Refer(dest, null, prm);
        }

        public void xferReplaces(Call dest_call, CallOpParam prm)
        {
            lock (Sip.Sync)
            {
                var s = Live("pjsua_call_xfer_replaces()");
                var other = dest_call?.Live("pjsua_call_xfer_replaces()");
                if (other == null || other.State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED)
                    throw Sip.Error("pjsua_call_xfer_replaces()", "PJSIP_ESESSIONTERMINATED");
                s.Refer(other.RemoteTarget, other.CallId, prm);
            }
        }

        public void dialDtmf(string digits)
        {
            lock (Sip.Sync) Live("pjsua_call_dial_dtmf()").Dtmf(digits);
        }

        /// <summary>Media 0 is the call's audio port once its media is up; anything else gives null.</summary>
        public Media getMedia(uint med_idx)
        {
            lock (Sip.Sync)
            {
                var s = session;
                return s != null && !s.Freed && med_idx == 0 && s.Audio.Live ? s.Audio : null;
            }
        }

        public AudioMedia getAudioMedia(int med_idx)
        {
            lock (Sip.Sync)
            {
                var s = Live("Call::getAudioMedia()");
                if ((med_idx == 0 || med_idx == -1) && s.Audio.Live) return s.Audio;
                throw Sip.Error("Call::getAudioMedia()", "PJ_EINVAL");
            }
        }

        /// <summary>As in pjsua2: the receiver of a call's callbacks lets go of it and hangs up a call still going.</summary>
        public virtual void Dispose()
        {
            lock (Sip.Sync)
            {
                var s = session;
                if (s == null || s.Receiver != this) return;
                s.Receiver = null;
                if (!s.Freed) s.Hangup(0, null);
            }
        }

        private CallSession Live(string title)
        {
            if (session == null && id < 0) throw Sip.Error(title, "PJ_EINVAL");
            if (session == null || session.Freed) throw Sip.Error(title, "PJSIP_ESESSIONTERMINATED");
            return session;
        }
    }

    /// <summary>One call: the INVITE session with the PBX in a slot, from the first INVITE until DISCONNECTED is reported.</summary>
    internal sealed class CallSession
    {
        private static readonly string[] stateNames = { "NULL", "CALLING", "INCOMING", "EARLY", "CONNECTING", "CONFIRMED", "DISCONNCTD" };

        internal readonly int Slot;
        internal readonly string CallId;
        internal readonly bool Incoming;
        internal readonly AudioMedia Audio = new AudioMedia();
        internal IPEndPoint Peer;
        internal string LocalHeader = "", RemoteHeader = "", RemoteTarget = "", LocalContact = "";
        internal pjsip_inv_state State;
        internal pjsip_status_code LastCode;
        internal bool Answered, LocalHold, Freed;
        internal pjsua_call_media_status MediaStatus;
        internal uint VideoCount;
        internal volatile Call Receiver;
        private readonly VideoWindow video = new VideoWindow();
        private SipMessage invite;   // the PBX's INVITE of an incoming call
        private int cseq;

        private CallSession(int slot, string callId, bool incoming, string contact)
        {
            Slot = slot;
            CallId = callId;
            Incoming = incoming;
            LocalContact = contact;
            Sip.Slots[slot] = this;
        }

        private static int FreeSlot()
        {
            return Array.IndexOf(Sip.Slots, null);
        }

        private string RemoteUri
        {
            get
            {
                int end = RemoteHeader.IndexOf('>');
                return end < 0 ? RemoteHeader : RemoteHeader.Substring(0, end + 1);
            }
        }

        internal CallInfo Info()
        {
            var ci = new CallInfo
            {
                id = Slot,
                callIdString = CallId,
                remoteUri = RemoteUri,
                localContact = LocalContact,
                state = State,
                stateText = stateNames[(int)State],
                lastStatusCode = LastCode,
                remVideoCount = MediaStatus == pjsua_call_media_status.PJSUA_CALL_MEDIA_NONE ? 0 : VideoCount,
            };
            if (MediaStatus != pjsua_call_media_status.PJSUA_CALL_MEDIA_NONE)
            {
                ci.media.Add(new CallMediaInfo { type = pjmedia_type.PJMEDIA_TYPE_AUDIO, status = MediaStatus, index = 0 });
                if (VideoCount > 0)
                    ci.media.Add(new CallMediaInfo { type = pjmedia_type.PJMEDIA_TYPE_VIDEO, status = MediaStatus, index = 1, videoWindow = video });
            }
            return ci;
        }

        // ---- starting a call ----

        internal static CallSession Dial(Account acc, string dstUri, CallOpParam prm)
        {
            const string title = "pjsua_call_make_call()";
            if (acc == null || !acc.Created) throw Sip.Error(title, "PJ_EINVALIDOP");
            int slot = FreeSlot();
            if (slot < 0) throw Sip.Error(title, "PJ_ETOOMANY");
            string target = Sip.UriOf(dstUri);
            var peer = Sip.Resolve(acc.Proxy.Length > 0 ? acc.Proxy : target);
            var s = new CallSession(slot, Sip.NewCallId(), false, acc.Contact)
            {
                Peer = peer,
                LocalHeader = $"<{acc.IdUri}>",
                RemoteHeader = $"<{target}>",
                RemoteTarget = target,
                State = pjsip_inv_state.PJSIP_INV_STATE_CALLING,
            };
            s.SetVideo(prm.opt);
            Sip.Log(3, $"Making call {slot} to {target}");
            var m = s.NewRequest("INVITE").Add("Contact", s.LocalContact);
            AddHeaders(m, prm);
            s.SendRequest(m, s.OnInviteResponse, () => s.Disconnect(408));
            return s;
        }

        /// <summary>An INVITE from the PBX: onIncomingCall, then onCallState(INCOMING) unless the call was ended in it.</summary>
        internal static void OnIncoming(SipMessage m, IPEndPoint from)
        {
            var acc = Sip.AccountFor(m);
            int slot = FreeSlot();
            if (acc == null || slot < 0)
            {
                Sip.Send(SipMessage.Response(m, acc == null ? 480 : 486), from);
                return;
            }
            var s = new CallSession(slot, m["Call-ID"], true, acc.Contact)
            {
                Peer = from,
                invite = m,
                LocalHeader = m["To"],
                RemoteHeader = m["From"],
                RemoteTarget = Sip.UriOf(m["From"]),
                State = pjsip_inv_state.PJSIP_INV_STATE_INCOMING,
            };
            Sip.Log(3, $"Incoming call {slot} from {s.RemoteUri}");
            Sip.Post(s, s.Info(), () =>
            {
                acc.onIncomingCall(new OnIncomingCallParam { callId = slot, rdata = new SipRxData { wholeMsg = m.Raw } });
                Call receiver;
                lock (Sip.Sync) receiver = s.State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED ? null : s.Receiver;
                receiver?.onCallState(new OnCallStateParam());
            });
        }

        // ---- what the program does with a call ----

        internal void Answer(CallOpParam prm)
        {
            const string title = "pjsua_call_answer2()";
            if (State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) throw Sip.Error(title, "PJSIP_ESESSIONTERMINATED");
            if (!Incoming || Answered) throw Sip.Error(title, "PJ_EINVALIDOP");
            int code = prm.statusCode == 0 ? 200 : (int)prm.statusCode;
            if (code >= 300)
            {
                Respond(code, prm);
                Disconnect(code);
            }
            else if (code >= 200)
            {
                SetVideo(prm.opt);
                Respond(200, prm);
                Connected();
            }
            else
            {
                Respond(code, prm);
                LastCode = (pjsip_status_code)code;
                State = pjsip_inv_state.PJSIP_INV_STATE_EARLY;
                PostState();
            }
        }

        /// <summary>An unanswered incoming call is refused (603 unless an error code is given); any other call gets BYE.</summary>
        internal void Hangup(int code, CallOpParam prm)
        {
            if (State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) return;
            if (Incoming && !Answered)
            {
                if (code < 300 || code > 699) code = 603;
                Respond(code, prm);
                Disconnect(code);
                return;
            }
            // An outgoing call that is still unanswered also gets a BYE here and is reported with
            // 487, while PJSIP ends such a call with CANCEL.
            var bye = NewRequest("BYE");
            AddHeaders(bye, prm);
            SendRequest(bye, null, null);
            Disconnect(Answered ? 200 : 487);
        }

        /// <summary>Hold (a=sendonly) or resume (a=sendrecv) by INVITE on the same Call-ID; the media state follows the 200.</summary>
        internal void Reinvite(bool hold, CallSetting opt, CallOpParam prm)
        {
            string title = hold ? "pjsua_call_set_hold2()" : "pjsua_call_reinvite2()";
            if (State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) throw Sip.Error(title, "PJSIP_ESESSIONTERMINATED");
            if (State != pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED) throw Sip.Error(title, "PJSIP_ESESSIONSTATE");
            if (opt != null) SetVideo(opt);
            var m = NewRequest("INVITE").Add("Contact", LocalContact);
            AddHeaders(m, prm);
            // The body is a single direction attribute, while PJSIP's re-INVITE carries a full SDP
            // offer.
            m.Body = hold ? "a=sendonly" : "a=sendrecv";
            SendRequest(m, r =>
            {
                if (State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) return;
                PostTsx(r.Raw);
                if (r.Code / 100 != 2) return;
                LocalHold = hold;
                MediaUp(hold ? pjsua_call_media_status.PJSUA_CALL_MEDIA_LOCAL_HOLD : pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE);
            }, null);
        }

        internal void Refer(string target, string replaces, CallOpParam prm)
        {
            if (State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) throw Sip.Error("pjsua_call_xfer()", "PJSIP_ESESSIONTERMINATED");
            var m = NewRequest("REFER").Add("Refer-To", $"<{Sip.UriOf(target)}>");
            // The other call's Call-ID alone goes in a separate Replaces header, while PJSIP puts
            // Replaces, with both tags, as a parameter of the Refer-To URI.
            if (replaces != null) m.Add("Replaces", replaces);
            AddHeaders(m, prm);
            SendRequest(m, ResponseSeen, null);
        }

        internal void Dtmf(string digits)
        {
            const string title = "pjsua_call_dial_dtmf()";
            if (State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) throw Sip.Error(title, "PJSIP_ESESSIONTERMINATED");
            if (State != pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED) throw Sip.Error(title, "PJ_EINVALIDOP");
            if (string.IsNullOrEmpty(digits)) throw Sip.Error(title, "PJ_EINVAL");
            var m = NewRequest("INFO");
            // Digits go as a SIP INFO with a Signal body, while pjsua2's dialDtmf sends them as
            // RFC 2833 events in the audio stream.
            m.Body = "Signal=" + digits;
            SendRequest(m, ResponseSeen, null);
        }

        // ---- what the PBX sends ----

        private void OnInviteResponse(SipMessage r)
        {
            if (State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) return;
            PostTsx(r.Raw);
            if (r.Code >= 300)
            {
                Disconnect(r.Code);
            }
            else if (r.Code >= 200)
            {
                // No ACK goes back for the 2xx here, while PJSIP sends one before it reports
                // CONFIRMED.
                if (!Answered) Connected();
            }
            else
            {
                LastCode = (pjsip_status_code)r.Code;
                if (r.Code == 100) return;
                State = pjsip_inv_state.PJSIP_INV_STATE_EARLY;
                // Early media starts on any 183, with or without a body, while PJSIP starts it
                // only when a provisional response carries SDP, whatever its code.
                if (r.Code == 183 && MediaStatus == pjsua_call_media_status.PJSUA_CALL_MEDIA_NONE)
                    MediaUp(pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE);
                PostState();
            }
        }

        /// <summary>A request of the PBX on this call: BYE ends it, a re-INVITE may hold it from the far side, INFO/NOTIFY are answered.</summary>
        internal void OnRequest(SipMessage m, IPEndPoint from)
        {
            if (State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED)
            {
                Sip.Send(SipMessage.Response(m, m.Method == "BYE" ? 200 : 481), from);
                return;
            }
            // A repeated INVITE gets no reply here, while PJSIP's transaction layer sends its
            // latest response again.
            if (m.Method == "INVITE" && !Answered) return;   // the first INVITE again: it is being answered already
            PostTsx(m.Raw);
            var reply = SipMessage.Response(m, 200);
            if (m.Method == "INVITE")
            {
                var rdata = new SipRxData { wholeMsg = m.Raw };
                Sip.Post(this, Info(), () => Receiver?.onCallRxReinvite(new OnCallRxReinviteParam { rdata = rdata }));
                Sip.Send(reply.Add("Contact", LocalContact), from);
                PostTsx("");
                bool held = m.Body.Contains("a=sendonly") || m.Body.Contains("a=inactive");
                MediaUp(held ? pjsua_call_media_status.PJSUA_CALL_MEDIA_REMOTE_HOLD
                    : LocalHold ? pjsua_call_media_status.PJSUA_CALL_MEDIA_LOCAL_HOLD : pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE);
                return;
            }
            Sip.Send(reply, from);
            PostTsx("");
            if (m.Method == "BYE") Disconnect(Answered ? 200 : 487);
        }

        private void ResponseSeen(SipMessage r)
        {
            if (State != pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) PostTsx(r.Raw);
        }

        // ---- state changes and the callbacks they queue ----

        private void Connected()
        {
            Answered = true;
            LastCode = pjsip_status_code.PJSIP_SC_OK;
            State = pjsip_inv_state.PJSIP_INV_STATE_CONNECTING;
            MediaUp(pjsua_call_media_status.PJSUA_CALL_MEDIA_ACTIVE);
            PostState();
            // CONFIRMED follows CONNECTING at once, while PJSIP, on an incoming call it answered,
            // waits for the PBX's ACK before it reports CONFIRMED.
            State = pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED;
            PostState();
        }

        internal void Disconnect(int code)
        {
            if (State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED) return;
            State = pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED;
            LastCode = (pjsip_status_code)code;
            MediaStatus = pjsua_call_media_status.PJSUA_CALL_MEDIA_NONE;
            PostState();
        }

        private void MediaUp(pjsua_call_media_status status)
        {
            MediaStatus = status;
            Audio.Attach();
            Sip.Post(this, Info(), () => Receiver?.onCallMediaState(new OnCallMediaStateParam()));
        }

        /// <summary>After DISCONNECTED has been reported the slot is free again and the call's port leaves the bridge.</summary>
        private void PostState()
        {
            Sip.Log(3, $"Call {Slot} state changed to {stateNames[(int)State]} ({(int)LastCode})");
            bool last = State == pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED;
            Sip.Post(this, Info(), () =>
            {
                try
                {
                    Receiver?.onCallState(new OnCallStateParam());
                }
                finally
                {
                    if (last) lock (Sip.Sync) Free();
                }
            });
        }

        private void PostTsx(string wholeMsg)
        {
            var prm = new OnCallTsxStateParam();
            prm.e.body.tsxState.src.rdata.wholeMsg = wholeMsg;
            Sip.Post(this, Info(), () => Receiver?.onCallTsxState(prm));
        }

        private void Free()
        {
            if (Freed) return;
            Freed = true;
            if (Slot < Sip.Slots.Length && Sip.Slots[Slot] == this) Sip.Slots[Slot] = null;
            Audio.Detach();
        }

        // ---- messages ----

        private void SetVideo(CallSetting opt)
        {
            if (opt.audioCount > 0 || opt.videoCount > 0) VideoCount = opt.videoCount;
        }

        private SipMessage NewRequest(string method)
        {
            return SipMessage.Request(method, RemoteTarget)
                .Add("Call-ID", CallId)
                .Add("CSeq", $"{++cseq} {method}")
                .Add("From", LocalHeader)
                .Add("To", RemoteHeader);
        }

        private void SendRequest(SipMessage m, Action<SipMessage> onResponse, Action onTimeout)
        {
            Sip.SendRequest(m, Peer, onResponse, onTimeout);
            PostTsx("");
        }

        private void Respond(int code, CallOpParam prm)
        {
            var r = SipMessage.Response(invite, code);
            if (code / 100 == 2) r.Add("Contact", LocalContact);
            AddHeaders(r, prm);
            Sip.Send(r, Peer);
            PostTsx("");
        }

        private static void AddHeaders(SipMessage m, CallOpParam prm)
        {
            if (prm?.txOption?.headers == null) return;
            foreach (var h in prm.txOption.headers)
                if (!string.IsNullOrEmpty(h?.hName)) m.Add(h.hName, h.hValue ?? "");
        }
    }
}
