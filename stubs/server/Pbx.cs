// Stands in for the PBX the program registers with (SIP registrar and call server): the SIP-shaped text over UDP
// of shared/pbx-protocol.md. Registrations, calls between extensions and to the outside world, hold, DTMF,
// transfers, park and pick-up, presence, and the calls that POST /pbx/call brings in from the outside world.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandInServer
{
    /// <summary>One message: a request or a response.</summary>
    public class SipMsg
    {
        public string Method, Uri, Reason, Body = "", Raw;
        public int Code;
        public IPEndPoint Src;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public bool IsResponse => Method == null;
        public string CallId => this["Call-ID"];
        public string CSeq => this["CSeq"];

        public string this[string name] =>
            Headers.LastOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        public static SipMsg Parse(string text, IPEndPoint src)
        {
            var m = new SipMsg { Raw = text, Src = src };
            int cut = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            int skip = 4;
            if (cut < 0) { cut = text.IndexOf("\n\n", StringComparison.Ordinal); skip = 2; }
            string head = cut < 0 ? text : text.Substring(0, cut);
            if (cut >= 0) m.Body = text.Substring(cut + skip);
            var lines = head.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var first = lines[0].Split(new[] { ' ' }, 3);
            if (first[0] == "SIP/2.0")
            {
                m.Code = int.Parse(first[1]);
                m.Reason = first.Length > 2 ? first[2] : "";
            }
            else
            {
                m.Method = first[0];
                m.Uri = first.Length > 1 ? first[1] : "";
            }
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) m.Headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
            return m;
        }

        /// <summary>The user part of a URI or of a From/To/Refer-To value: sip:USER@HOST gives USER.</summary>
        public static string User(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            var match = Regex.Match(value, @"sip:([^@;>\s]+)");
            string s = match.Success ? match.Groups[1].Value : value.Trim().Trim('<', '>');
            int at = s.IndexOf('@');
            return at < 0 ? s : s.Substring(0, at);
        }

        /// <summary>The host part of a URI: sip:USER@HOST or sip:HOST gives HOST (with its port).</summary>
        public static string Host(string uri)
        {
            if (string.IsNullOrEmpty(uri)) return "";
            string s = uri.Trim().Trim('<', '>');
            if (s.StartsWith("sip:")) s = s.Substring(4);
            int at = s.IndexOf('@');
            if (at >= 0) s = s.Substring(at + 1);
            int end = s.IndexOfAny(new[] { ';', '>' });
            return end < 0 ? s : s.Substring(0, end);
        }

        public string Summary()
        {
            string first = IsResponse ? $"SIP/2.0 {Code} {Reason}" : $"{Method} {Uri}";
            string body = Body.Trim().Replace("\r\n", " ").Replace("\n", " ");
            return $"{first} | Call-ID {CallId} | CSeq {CSeq}" + (body.Length > 0 ? " | " + body : "");
        }
    }

    /// <summary>One side of a call: a client's SIP dialog with the PBX, or a party in the outside world.</summary>
    public class Leg
    {
        public string Id;                  // the SIP Call-ID for a client leg, a new id for an outside party
        public string Ext;                 // the registered extension of a client leg; null for the outside world
        public string Number, Name;        // who this side is
        public IPEndPoint Addr;            // where the client is
        public string Host;                // the PBX address as the client writes it
        public bool ToClient;              // the PBX sent the INVITE (a call coming in to the client)
        public SipMsg Invite;              // the client's INVITE, answered by the PBX (ToClient false)
        public string From, To;            // the From and To the PBX writes in its requests on this dialog
        public int CSeq;
        public string State = "calling";   // calling, ringing, talking, held, parked, waiting, ended
        public bool Answered, Held;
        public Leg Peer;
        public string Queue, Rank, ParkedIn, Reason;
        public long Joined;
        public StringBuilder Dtmf = new StringBuilder();
        public List<string> Headers = new List<string>();

        public bool Live => State != "ended";
    }

    public class Pbx
    {
        private class Registration { public string Ext, Host; public IPEndPoint Addr; public DateTime Until; }
        private class Subscription { public string Target, Subscriber, CallId, From, To, Host, Last; public IPEndPoint Addr; public int CSeq; }
        private class Pending { public Action<SipMsg> OnAnswer; public Timer Timer; }

        private static readonly string[] DialogHeaders = { "Call-ID", "CSeq", "From", "To" };

        private readonly object gate = new object();
        private readonly Dictionary<string, Registration> registrations = new Dictionary<string, Registration>();
        private readonly Dictionary<string, Leg> legs = new Dictionary<string, Leg>();
        private readonly List<Leg> order = new List<Leg>();
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private readonly Dictionary<string, Pending> pending = new Dictionary<string, Pending>();
        private readonly HashSet<Timer> timers = new HashSet<Timer>();
        private UdpClient udp;

        public void Start(int port)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            new Thread(Receive) { IsBackground = true, Name = "pbx" }.Start();
            After(1000, Housekeeping);
        }

        private void Receive()
        {
            while (true)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] bytes = udp.Receive(ref from);
                    var m = SipMsg.Parse(Encoding.UTF8.GetString(bytes), from);
                    Program.Log($"SIP < {from} {m.Summary()}");
                    lock (gate)
                    {
                        if (m.IsResponse) OnResponse(m); else OnRequest(m);
                        PresenceChanged();
                    }
                }
                catch (Exception e)
                {
                    Program.Log("SIP error: " + e.Message);
                }
            }
        }

        // ---- sending ----

        private void Send(string text, IPEndPoint to)
        {
            Program.Log($"SIP > {to} {SipMsg.Parse(text, to).Summary()}");
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            udp.Send(bytes, bytes.Length, to);
        }

        private static string Join(IEnumerable<string> lines, string body)
        {
            return string.Join("\r\n", lines) + "\r\n\r\n" + (body ?? "");
        }

        /// <summary>
        /// Only Call-ID, CSeq, From and To are echoed, unlike standard SIP, where a response also
        /// copies every Via header of the request.
        /// </summary>
        private void Respond(SipMsg req, int code, string reason, params string[] extra)
        {
            var lines = new List<string> { $"SIP/2.0 {code} {reason}" };
            lines.AddRange(DialogHeaders.Select(h => h + ": " + req[h]));
            lines.AddRange(extra);
            Send(Join(lines, ""), req.Src);
        }

        /// <summary>Sends a request; onAnswer gets each response, or null when none came within 5 s.</summary>
        private void Request(IPEndPoint to, string method, string uri, string callId, int cseq, string from, string toHeader,
            IEnumerable<string> extra, string body, Action<SipMsg> onAnswer)
        {
            var lines = new List<string> { $"{method} {uri} SIP/2.0", "Call-ID: " + callId, $"CSeq: {cseq} {method}", "From: " + from, "To: " + toHeader };
            if (extra != null) lines.AddRange(extra);
            string key = $"{callId}|{cseq} {method}";
            var p = new Pending { OnAnswer = onAnswer };
            pending[key] = p;
            // Each request goes out once: standard SIP over UDP retransmits an unanswered request
            // on a doubling timer and gives an INVITE 32 s before it times out, while here 5 s
            // without any answer counts as a timeout.
            p.Timer = After(5000, () =>
            {
                if (pending.TryGetValue(key, out var q) && q == p)
                {
                    pending.Remove(key);
                    Program.Log($"SIP ! no answer to {method} {uri} (Call-ID {callId}) within 5 s: given up");
                    onAnswer?.Invoke(null);
                }
            });
            Send(Join(lines, body), to);
        }

        private void Request(Leg l, string method, IEnumerable<string> extra, Action<SipMsg> onAnswer)
        {
            Request(l.Addr, method, $"sip:{l.Ext}@{l.Host}", l.Id, ++l.CSeq, l.From, l.To, extra, "", onAnswer);
        }

        private void OnResponse(SipMsg m)
        {
            string key = $"{m.CallId}|{m.CSeq}";
            if (!pending.TryGetValue(key, out var p)) return;
            CancelTimer(p.Timer);
            if (m.Code >= 200) pending.Remove(key);
            p.OnAnswer?.Invoke(m);
        }

        /// <summary>Runs an action under the PBX lock after a delay.</summary>
        private Timer After(int ms, Action action)
        {
            Timer t = null;
            t = new Timer(_ =>
            {
                lock (gate)
                {
                    t.Dispose();
                    if (!timers.Remove(t)) return;   // cancelled
                    try { action(); PresenceChanged(); }
                    catch (Exception e) { Program.Log("PBX error: " + e); }
                }
            });
            lock (gate) timers.Add(t);
            t.Change(ms, Timeout.Infinite);
            return t;
        }

        private void CancelTimer(Timer t)
        {
            if (t != null && timers.Remove(t)) t.Dispose();
        }

        private void Housekeeping()
        {
            foreach (var r in registrations.Values.Where(r => r.Until <= DateTime.UtcNow).ToList())
            {
                registrations.Remove(r.Ext);
                Program.Log($"PBX registration of {r.Ext} expired");
            }
            After(1000, Housekeeping);
        }

        // ---- requests from the clients ----

        private void OnRequest(SipMsg m)
        {
            switch (m.Method)
            {
                case "REGISTER": OnRegister(m); break;
                case "INVITE": OnInvite(m); break;
                // ACK is ignored, and the PBX never sends one for the 2xx its own INVITEs get,
                // though standard SIP requires the caller to ACK every 2xx.
                case "ACK": break;
                case "BYE": OnBye(m); break;
                case "INFO": OnInfo(m); break;
                case "REFER": OnRefer(m); break;
                case "SUBSCRIBE": OnSubscribe(m); break;
                // CANCEL lands here and gets 501, so a ringing INVITE cannot be cancelled, unlike
                // standard SIP, where CANCEL is a core method that servers must accept.
                default: Respond(m, 501, "Not Implemented"); break;
            }
        }

        private bool IsRegistered(string ext)
        {
            return ext != null && registrations.TryGetValue(ext, out var r) && r.Until > DateTime.UtcNow;
        }

        private void OnRegister(SipMsg m)
        {
            var data = Program.Data;
            string ext = SipMsg.User(m["To"] ?? m["From"]);
            string auth = (m["Authorization"] ?? "").Trim();
            int space = auth.IndexOf(' ');
            string authUser = space < 0 ? auth : auth.Substring(0, space);
            string password = space < 0 ? "" : auth.Substring(space + 1).Trim();
            // The Authorization value is read as a plain username and password, whereas standard
            // SIP registrars use digest authentication and first answer 401 with a challenge.
            if (!data.IsExtension(ext) || authUser != ext || password != data.SipPassword)
            {
                Respond(m, 403, "Forbidden");
                return;
            }
            int expires = int.TryParse(m["Expires"], out int e) ? e : 3600;
            if (expires <= 0)
            {
                registrations.Remove(ext);
                subscriptions.RemoveAll(s => s.Subscriber == ext);
            }
            else
            {
                registrations[ext] = new Registration { Ext = ext, Addr = m.Src, Host = SipMsg.Host(m.Uri), Until = DateTime.UtcNow.AddSeconds(expires) };
            }
            Respond(m, 200, "OK", "Expires: " + Math.Max(expires, 0));
        }

        private Leg NewLeg(string id)
        {
            var l = new Leg { Id = id, Joined = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
            legs[id] = l;
            order.Add(l);
            return l;
        }

        private static string NewCallId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static void Link(Leg a, Leg b)
        {
            a.Peer = b;
            b.Peer = a;
        }

        private void OnInvite(SipMsg m)
        {
            if (legs.TryGetValue(m.CallId, out var known))
            {
                // A re-INVITE on a call: hold (a=sendonly) or resume (a=sendrecv).
                if (!known.Live) { Respond(m, 481, "Call/Transaction Does Not Exist"); return; }
                if (m.Body.Contains("a=sendonly")) known.Held = true;
                else if (m.Body.Contains("a=sendrecv")) known.Held = false;
                if (known.State == "talking" || known.State == "held") known.State = known.Held ? "held" : "talking";
                Respond(m, 200, "OK");
                return;
            }

            var data = Program.Data;
            string ext = SipMsg.User(m["From"]);
            if (!IsRegistered(ext)) { Respond(m, 403, "Forbidden"); return; }
            var a = NewLeg(m.CallId);
            a.Ext = a.Number = ext;
            a.Name = data.NameOf(ext);
            a.Addr = m.Src;
            a.Host = SipMsg.Host(m.Uri);
            a.Invite = m;
            a.From = m["To"];
            a.To = m["From"];
            a.Headers = m.Headers.Where(h => !DialogHeaders.Contains(h.Key, StringComparer.OrdinalIgnoreCase)).Select(h => h.Key + ": " + h.Value).ToList();
            Respond(m, 100, "Trying");

            string parkedId = m["X-coral-connect-uuid"];
            if (!string.IsNullOrEmpty(parkedId))
            {
                // Pick-up of a parked call.
                if (!legs.TryGetValue(parkedId, out var p) || p.State != "parked") { Fail(a, 404, "Not Found"); return; }
                Unpark(p);
                Link(a, p);
                Talking(a);
                Talking(p);
                return;
            }

            string target = SipMsg.User(m.Uri);
            if (target == ext) { Fail(a, 486, "Busy Here"); return; }
            if (data.IsExtension(target))
            {
                if (!IsRegistered(target)) { Fail(a, 404, "Not Found"); return; }
                Link(a, Ring(target, a.Number, a.Name, null));
            }
            else
            {
                var o = Outside(target, data.NameOf(target));
                Link(a, o);
                RingOutside(o);
            }
        }

        /// <summary>Gives the client's pending INVITE a final failure and ends its leg.</summary>
        private void Fail(Leg l, int code, string reason)
        {
            Respond(l.Invite, code, reason);
            l.State = "ended";
            l.Reason = code.ToString();
        }

        private void Ringing(Leg l)
        {
            if (!l.Live) return;
            if (l.Invite != null && !l.Answered && l.State == "calling") Respond(l.Invite, 180, "Ringing");
            l.State = "ringing";
        }

        private void Talking(Leg l)
        {
            if (!l.Live) return;
            if (l.Invite != null && !l.Answered) Respond(l.Invite, 200, "OK");
            l.Answered = true;
            l.State = l.Held ? "held" : "talking";
        }

        /// <summary>Ends a leg; a client leg gets a BYE.</summary>
        private void End(Leg l, string reason)
        {
            if (!l.Live) return;
            bool parked = l.State == "parked";
            l.State = "ended";
            l.Reason = reason;
            if (parked) Unpark(l);
            if (l.Ext != null) Request(l, "BYE", null, null);
        }

        /// <summary>The far side of p went away.</summary>
        private void PeerGone(Leg p, int code, string reason)
        {
            p.Peer = null;
            if (!p.Live) return;
            if (p.Ext == null && p.Queue != null && !p.Answered) p.State = "waiting";   // a queue caller stays in the queue
            else if (p.Invite != null && !p.Answered) Fail(p, code, reason);
            else End(p, reason);
        }

        /// <summary>Rings a registered extension: the PBX sends its client an INVITE.</summary>
        private Leg Ring(string ext, string fromNumber, string fromName, string queue)
        {
            var reg = registrations[ext];
            var b = NewLeg(NewCallId());
            b.Ext = b.Number = ext;
            b.Name = Program.Data.NameOf(ext);
            b.Addr = reg.Addr;
            b.Host = reg.Host;
            b.ToClient = true;
            b.From = $"\"{fromName}\" <sip:{fromNumber}@{reg.Host}>";
            b.To = $"<sip:{ext}@{reg.Host}>";
            int colon = reg.Host.LastIndexOf(':');
            var extra = new List<string> { "User-Agent: StandInPBX_" + (colon < 0 ? reg.Host : reg.Host.Substring(0, colon)) };
            if (queue != null)
            {
                extra.Add("CC_Q: " + queue);
                extra.Add("X-CC_CALL: true");
            }
            Request(b, "INVITE", extra, r => OnInviteAnswer(b, r));
            return b;
        }

        private void OnInviteAnswer(Leg b, SipMsg r)
        {
            if (!b.Live) return;
            int code = r == null ? 408 : r.Code;
            if (code < 200)
            {
                Ringing(b);
                if (b.Peer != null) Ringing(b.Peer);
            }
            else if (code < 300)
            {
                Talking(b);
                if (b.Peer != null) Talking(b.Peer);
            }
            else
            {
                if (r == null) Request(b, "BYE", null, null);
                b.State = "ended";
                b.Reason = code.ToString();
                var p = b.Peer;
                b.Peer = null;
                if (p != null) PeerGone(p, code, r == null ? "Request Timeout" : r.Reason);
            }
        }

        private Leg Outside(string number, string name)
        {
            var o = NewLeg(NewCallId());
            o.Number = number;
            o.Name = string.IsNullOrEmpty(name) ? number : name;
            return o;
        }

        /// <summary>The outside world rings for a few seconds (180, then its own ringback as early media: 183), then answers.</summary>
        private void RingOutside(Leg o)
        {
            Ringing(o);
            if (o.Peer != null) Ringing(o.Peer);
            After(Program.Data.OutsideRingSeconds * 500, () =>
            {
                var p = o.Peer;
                if (o.State == "ringing" && p?.Invite != null && p.State == "ringing" && !p.Answered) Respond(p.Invite, 183, "Session Progress");
            });
            After(Program.Data.OutsideRingSeconds * 1000, () =>
            {
                if (o.State != "ringing") return;
                Talking(o);
                if (o.Peer != null) Talking(o.Peer);
            });
        }

        private void OnBye(SipMsg m)
        {
            if (!legs.TryGetValue(m.CallId, out var l) || !l.Live) { Respond(m, 481, "Call/Transaction Does Not Exist"); return; }
            Respond(m, 200, "OK");
            bool parked = l.State == "parked";
            l.State = "ended";
            l.Reason = "BYE";
            if (parked) Unpark(l);
            var p = l.Peer;
            l.Peer = null;
            if (p != null) PeerGone(p, 486, "Busy Here");
        }

        private void OnInfo(SipMsg m)
        {
            if (!legs.TryGetValue(m.CallId, out var l) || !l.Live) { Respond(m, 481, "Call/Transaction Does Not Exist"); return; }
            var match = Regex.Match(m.Body, @"Signal=\s*(\S+)");
            if (match.Success) l.Dtmf.Append(match.Groups[1].Value);
            Respond(m, 200, "OK");
        }

        private void OnRefer(SipMsg m)
        {
            if (!legs.TryGetValue(m.CallId, out var a) || !a.Live) { Respond(m, 481, "Call/Transaction Does Not Exist"); return; }
            string replaces = m["Replaces"];
            if (!string.IsNullOrEmpty(replaces))
            {
                AttendedTransfer(m, a, replaces.Split(';')[0].Trim());
                return;
            }
            var p = a.Peer;
            if (p == null) { Respond(m, 481, "Call/Transaction Does Not Exist"); return; }

            var data = Program.Data;
            string target = SipMsg.User(m["Refer-To"]);
            string park = data.Code("cpp");
            string lot = !string.IsNullOrEmpty(park) && target.StartsWith(park + "*") ? target.Substring(park.Length + 1) : null;
            if (lot != null ? !data.IsExtension(lot) : data.IsExtension(target) && !IsRegistered(target))
            {
                Respond(m, 404, "Not Found");
                return;
            }
            // After the 202 no NOTIFY reports how the transfer went, unlike standard SIP REFER,
            // where the recipient must send NOTIFY with the progress as a sipfrag body.
            Respond(m, 202, "Accepted");
            a.Peer = p.Peer = null;
            if (lot != null)
            {
                p.State = "parked";
                p.ParkedIn = lot;
                NotifyPark("Park-In", p);
            }
            else if (data.IsExtension(target))
            {
                Link(p, Ring(target, p.Number, p.Name, null));
                Ringing(p);
            }
            else
            {
                var o = Outside(target, data.NameOf(target));
                Link(p, o);
                RingOutside(o);
            }
            End(a, "transferred");
        }

        /// <summary>REFER with Replaces: the far parties of the two client legs are joined, both client legs end.</summary>
        private void AttendedTransfer(SipMsg m, Leg x, string otherId)
        {
            if (!legs.TryGetValue(otherId, out var y) || y == x || !y.Live || x.Peer == null || y.Peer == null)
            {
                Respond(m, 481, "Call/Transaction Does Not Exist");
                return;
            }
            Respond(m, 202, "Accepted");
            Leg p1 = x.Peer, p2 = y.Peer;
            x.Peer = y.Peer = null;
            Link(p1, p2);
            if (p2.Answered) Talking(p1); else Ringing(p1);
            End(x, "transferred");
            End(y, "transferred");
        }

        private void Unpark(Leg p)
        {
            NotifyPark("Park-Out", p);
            p.ParkedIn = null;
        }

        // ---- presence ----

        private void OnSubscribe(SipMsg m)
        {
            string target = SipMsg.User(m.Uri);
            string who = SipMsg.User(m["From"]);
            int expires = int.TryParse(m["Expires"], out int e) ? e : 3600;
            subscriptions.RemoveAll(s => s.CallId == m.CallId || (s.Target == target && s.Subscriber == who));
            Respond(m, 200, "OK", "Expires: " + Math.Max(expires, 0));
            if (expires <= 0) return;

            var sub = new Subscription { Target = target, Subscriber = who, Addr = m.Src, CallId = m.CallId, From = m["To"], To = m["From"], Host = SipMsg.Host(m.Uri) };
            subscriptions.Add(sub);
            if (target.StartsWith("pplot_"))
            {
                string lot = target.Substring("pplot_".Length);
                var parked = order.Where(l => l.State == "parked" && l.ParkedIn == lot).ToList();
                if (parked.Count == 0) Notify(sub, "Available");
                foreach (var p in parked) Notify(sub, ParkText("Park-In", p));
            }
            else
            {
                sub.Last = PresenceOf(target);
                Notify(sub, sub.Last);
            }
        }

        private void Notify(Subscription s, string text)
        {
            // These NOTIFY requests carry no Event header, which standard SIP requires on every
            // NOTIFY.
            Request(s.Addr, "NOTIFY", $"sip:{s.Subscriber}@{s.Host}", s.CallId, ++s.CSeq, s.From, s.To,
                new[] { "Subscription-State: active" }, text, null);
        }

        private static string ParkText(string kind, Leg p)
        {
            return $"{kind} {p.Number}|{p.Name}|{p.Id}";
        }

        private void NotifyPark(string kind, Leg p)
        {
            foreach (var s in subscriptions.Where(s => s.Target == "pplot_" + p.ParkedIn).ToList()) Notify(s, ParkText(kind, p));
        }

        /// <summary>An extension's status text, from its registration and its calls.</summary>
        private string PresenceOf(string ext)
        {
            if (!IsRegistered(ext)) return "offline";
            string[] ranks = { "calling-out", "ringing-out", "calling-in", "ringing-in", "parked", "held", "talking" };
            Leg best = null;
            int bestRank = -1;
            foreach (var l in order.Where(l => l.Ext == ext && l.Live))
            {
                string key = l.State == "calling" || l.State == "ringing" ? l.State + (l.ToClient ? "-in" : "-out") : l.State;
                int rank = Array.IndexOf(ranks, key);
                if (rank > bestRank) { best = l; bestRank = rank; }
            }
            if (best == null) return "Available";
            string party = best.Peer?.Number ?? "";
            string word = bestRank <= 1 ? "Call" : bestRank <= 3 ? "Ring" : bestRank <= 5 ? "Hold" : "Talk";
            return (word + " " + party).Trim();
        }

        private void PresenceChanged()
        {
            foreach (var s in subscriptions.Where(s => !s.Target.StartsWith("pplot_")).ToList())
            {
                string text = PresenceOf(s.Target);
                if (text == s.Last) continue;
                s.Last = text;
                Notify(s, text);
            }
        }

        // ---- control (HTTP /pbx/...) and queue counts ----

        /// <summary>A call from the outside world to an extension; answers the outside party's call id.</summary>
        public string IncomingCall(string from, string name, string to, string queue, string rank)
        {
            lock (gate)
            {
                var data = Program.Data;
                if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to)) throw new ApiError(400, "from and to are required");
                if (!data.IsExtension(to)) throw new ApiError(404, $"{to} is not an extension");
                if (!IsRegistered(to) && queue == null) throw new ApiError(404, $"{to} is not registered");
                var o = Outside(from, string.IsNullOrEmpty(name) ? data.NameOf(from) : name);
                o.Queue = queue;
                o.Rank = rank;
                if (IsRegistered(to)) Link(o, Ring(to, o.Number, o.Name, queue));
                else o.State = "waiting";
                PresenceChanged();
                return o.Id;
            }
        }

        /// <summary>The far end of a call hangs up: the outside party itself, or the peer of a client leg.</summary>
        public void HangUp(string callId)
        {
            lock (gate)
            {
                if (callId == null || !legs.TryGetValue(callId, out var l) || !l.Live) throw new ApiError(404, $"no call {callId}");
                var far = l.Ext == null ? l : (l.Peer ?? l);
                var p = far.Peer;
                far.Peer = null;
                End(far, "hung up");
                if (p != null) PeerGone(p, 486, "Busy Here");
                PresenceChanged();
            }
        }

        public List<object> Calls()
        {
            lock (gate)
            {
                return order.Select(l => (object)new
                {
                    callId = l.Id,
                    extension = l.Ext,
                    number = l.Number,
                    name = l.Name,
                    direction = l.Ext == null ? "outside" : l.ToClient ? "to client" : "from client",
                    state = l.State,
                    answered = l.Answered,
                    peer = l.Peer?.Id,
                    peerNumber = l.Peer?.Number,
                    peerName = l.Peer?.Name,
                    queue = l.Queue,
                    rank = l.Rank,
                    joined_epoch = l.Joined,
                    parkedIn = l.ParkedIn,
                    reason = l.Reason,
                    dtmf = l.Dtmf.ToString(),
                    headers = l.Headers,
                }).ToList();
            }
        }

        /// <summary>tiers/getCount: the queue calls waiting (ringing or queued, not answered), by type.</summary>
        public object QueueCounts()
        {
            lock (gate)
            {
                var waiting = order.Where(l => l.Ext == null && l.Queue != null && l.Live && !l.Answered).ToList();
                Func<Leg, string> type = l => { var parts = l.Queue.Split('_'); return parts.Length > 2 ? parts[2].ToUpperInvariant() : ""; };
                return new
                {
                    AS = waiting.Count(l => type(l) == "AS"),
                    AT = waiting.Count(l => type(l) == "AT"),
                    AV = waiting.Count(l => type(l) == "AV"),
                    AB = waiting.Count(l => type(l) == "AB"),
                    count = waiting.Count,
                    AV_list = waiting.Where(l => type(l) == "AV").Select(l => new
                    {
                        cid_name = l.Name,
                        cid_number = l.Number,
                        rank = l.Rank,
                        queue = l.Queue,
                        joined_epoch = l.Joined.ToString(),
                    }).ToList(),
                };
            }
        }
    }
}
