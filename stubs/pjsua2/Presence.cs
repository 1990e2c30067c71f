// Stands in for pjsua2's Buddy and its presence information: a SUBSCRIBE to the PBX of shared/pbx-protocol.md,
// and onBuddyState for each NOTIFY it sends, carrying the status text of its body.
using System;
using System.Linq;
using System.Net;

namespace pjsua2xamarin.pjsua2
{
    public class PresenceStatus : IDisposable
    {
        public pjsua_buddy_status status { get; set; }
        public string statusText { get; set; } = "";
        public virtual void Dispose() { }
    }

    public class BuddyInfo : IDisposable
    {
        public string uri { get; set; } = "";
        public string subStateName { get; set; } = "";
        public PresenceStatus presStatus { get; set; } = new PresenceStatus();
        public virtual void Dispose() { }
    }

    public class Buddy : IDisposable
    {
        private Account account;
        private string uri = "", subState = "NULL", statusText = "";
        private pjsua_buddy_status status;
        private IPEndPoint server;
        private readonly string callId = Sip.NewCallId();
        private int cseq;
        private bool created, subscribed;

        public virtual void onBuddyState() { }

        public void create(Account acc, BuddyConfig cfg)
        {
            const string title = "pjsua_buddy_add()";
            lock (Sip.Sync)
            {
                if (created) throw Sip.Error(title, "PJ_EEXISTS");
                if (acc == null || !acc.Created) throw Sip.Error(title, "PJ_EINVAL");
                account = acc;
                uri = cfg.uri ?? "";
                server = Sip.Resolve(acc.Proxy.Length > 0 ? acc.Proxy : uri);
                created = true;
                Sip.Buddies.Add(this);
                if (cfg.subscribe) Subscribe(true);
            }
        }

        public void subscribePresence(bool subscribe)
        {
            lock (Sip.Sync)
            {
                if (!created) throw Sip.Error("pjsua_buddy_subscribe_pres()", "PJ_EINVALIDOP");
                Subscribe(subscribe);
            }
        }

        public BuddyInfo getInfo()
        {
            var info = Sip.InfoInCallback<BuddyInfo>(this);
            if (info != null) return info;
            lock (Sip.Sync) return Info();
        }

        /// <summary>Ends the subscription still running; the buddy reports nothing afterwards.</summary>
        public virtual void Dispose()
        {
            lock (Sip.Sync)
            {
                if (!created) return;
                Subscribe(false);
                created = false;
                Sip.Buddies.Remove(this);
            }
        }

        private BuddyInfo Info()
        {
            return new BuddyInfo { uri = uri, subStateName = subState, presStatus = new PresenceStatus { status = status, statusText = statusText } };
        }

        /// <summary>SUBSCRIBE, or SUBSCRIBE with Expires 0 to end the subscription.</summary>
        private void Subscribe(bool on)
        {
            if (!on && !subscribed) return;
            subscribed = on;
            subState = on ? "SENT" : "TERMINATED";
            string target = Sip.UriOf(uri);
            var m = SipMessage.Request("SUBSCRIBE", target)
                .Add("Call-ID", callId)
                .Add("CSeq", $"{++cseq} SUBSCRIBE")
                .Add("From", $"<{account.IdUri}>")
                .Add("To", $"<{target}>")
                .Add("Contact", account.Contact)
                .Add("Event", "presence")
                .Add("Expires", on ? 600 : 0);
            Sip.SendRequest(m, server, r => { if (on) Accepted(r.Code); }, () => { if (on) Accepted(408); });
        }

        private void Accepted(int code)
        {
            if (code < 200 || !subscribed) return;
            if (code < 300)
            {
                if (subState == "SENT") subState = "ACCEPTED";
                return;
            }
            subscribed = false;
            subState = "TERMINATED";
            status = pjsua_buddy_status.PJSUA_BUDDY_STATUS_UNKNOWN;
            statusText = "";
            Changed();
        }

        /// <summary>A NOTIFY of the PBX: the subscription's state and the status text of its body.</summary>
        internal static void OnNotify(SipMessage m, IPEndPoint from)
        {
            var b = Sip.Buddies.FirstOrDefault(x => x.callId == m["Call-ID"])
                ?? Sip.Buddies.FirstOrDefault(x => x.subscribed && Sip.UserOf(x.uri) == Sip.UserOf(m["From"]));
            Sip.Send(SipMessage.Response(m, b == null ? 481 : 200), from);
            if (b == null || !b.subscribed) return;
            string state = m["Subscription-State"].Split(';')[0].Trim().ToUpperInvariant();
            b.subState = state.Length > 0 ? state : "ACTIVE";
            b.statusText = m.Body.Trim();
            if (b.subState == "TERMINATED")
            {
                b.subscribed = false;
                b.status = pjsua_buddy_status.PJSUA_BUDDY_STATUS_UNKNOWN;
            }
            else
            {
                // PJSIP takes the buddy's status from the PIDF or XPIDF document in the NOTIFY
                // body, using its basic open or closed. This stub reads the body as plain text:
                // only text that begins with offline counts as offline, and anything else counts
                // as online.
                b.status = b.statusText.StartsWith("offline", StringComparison.OrdinalIgnoreCase)
                    ? pjsua_buddy_status.PJSUA_BUDDY_STATUS_OFFLINE
                    : pjsua_buddy_status.PJSUA_BUDDY_STATUS_ONLINE;
            }
            b.Changed();
        }

        private void Changed()
        {
            Sip.Log(4, $"Presence of {uri}: {subState}, {status} \"{statusText}\"");
            // Here the callback waits in the queue until libHandleEvents runs. PJSIP with worker
            // threads instead calls onBuddyState on one of those threads while it handles the
            // NOTIFY.
            Sip.Post(this, Info(), () =>
            {
                if (created) onBuddyState();
            });
        }
    }
}
