// Stands in for the PJSIP stack underneath pjsua2: the UDP transport speaking shared/pbx-protocol.md, message
// parsing, client transactions with their 5 s timeout, the log lines handed to LogWriter, and the queue of
// callbacks that Endpoint.libHandleEvents delivers on the thread that calls it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// The tests may read what the stand-in keeps (audio connections and levels, players, video windows).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TaldeLia.Tests")]

namespace pjsua2xamarin.pjsua2
{
    /// <summary>One SIP-shaped message of pbx-protocol.md: a request or a response, headers in their order.</summary>
    internal sealed class SipMessage
    {
        internal string Method = "", Uri = "", Reason = "", Body = "", Raw = "";
        internal int Code;
        internal readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        internal bool IsResponse => Method.Length == 0;

        /// <summary>
        /// Headers are found by their full name only. PJSIP's parser also accepts the compact forms
        /// of RFC 3261, such as i for Call-ID or f for From, which this lookup does not find.
        /// </summary>
        internal string this[string name] =>
            Headers.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value ?? "";

        /// <summary>Call-ID and CSeq tie a response to its request.</summary>
        internal string TsxKey =>
            this["Call-ID"] + "|" + string.Join(" ", this["CSeq"].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

        internal static SipMessage Request(string method, string uri)
        {
            return new SipMessage { Method = method, Uri = uri };
        }

        /// <summary>A response repeats Call-ID, CSeq, From and To of its request.</summary>
        internal static SipMessage Response(SipMessage request, int code)
        {
            var m = new SipMessage { Code = code, Reason = ReasonOf(code) };
            foreach (var name in new[] { "Call-ID", "CSeq", "From", "To" }) m.Add(name, request[name]);
            return m;
        }

        internal SipMessage Add(string name, object value)
        {
            Headers.Add(new KeyValuePair<string, string>(name, Convert.ToString(value)));
            return this;
        }

        internal static SipMessage Parse(string text)
        {
            var m = new SipMessage { Raw = text };
            int cut = text.IndexOf("\r\n\r\n", StringComparison.Ordinal), skip = 4;
            if (cut < 0) { cut = text.IndexOf("\n\n", StringComparison.Ordinal); skip = 2; }
            if (cut >= 0) m.Body = text.Substring(cut + skip);
            var lines = (cut < 0 ? text : text.Substring(0, cut)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var first = lines[0].Split(new[] { ' ' }, 3);
            if (first.Length < 2) throw new FormatException("not a SIP message: " + lines[0]);
            if (first[0] == "SIP/2.0")
            {
                m.Code = int.Parse(first[1]);
                m.Reason = first.Length > 2 ? first[2] : "";
            }
            else
            {
                m.Method = first[0];
                m.Uri = first[1];
            }
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) m.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            return m;
        }

        public override string ToString()
        {
            var sb = new StringBuilder(IsResponse ? $"SIP/2.0 {Code} {Reason}\r\n" : $"{Method} {Uri} SIP/2.0\r\n");
            foreach (var h in Headers) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            return sb.Append("\r\n").Append(Body).ToString();
        }

        internal static string ReasonOf(int code)
        {
            switch (code)
            {
                case 100: return "Trying";
                case 180: return "Ringing";
                case 183: return "Session Progress";
                case 200: return "OK";
                case 202: return "Accepted";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 408: return "Request Timeout";
                case 480: return "Temporarily Unavailable";
                case 481: return "Call/Transaction Does Not Exist";
                case 486: return "Busy Here";
                case 487: return "Request Terminated";
                case 501: return "Not Implemented";
                case 603: return "Decline";
                // Codes missing from this switch get OK or Error. PJSIP's status text table gives
                // the standard phrase instead, for example Method Not Allowed for 405.
                default: return code < 300 ? "OK" : "Error";
            }
        }
    }

    /// <summary>A request sent and waiting for its answer.</summary>
    internal sealed class ClientTsx
    {
        internal DateTime Deadline;
        internal bool Answered;
        internal Action<SipMessage> OnResponse;
        internal Action OnTimeout;
    }

    /// <summary>The library's state and its one lock. Callbacks never run while the lock is held.</summary>
    internal static class Sip
    {
        internal static readonly object Sync = new object();
        internal static int Stage;   // 0 before libCreate, 1 created, 2 initialised, 3 started
        internal static LogWriter Writer;
        internal static CallSession[] Slots = new CallSession[4];
        internal static readonly List<Account> Accounts = new List<Account>();
        internal static readonly List<Buddy> Buddies = new List<Buddy>();
        internal static readonly List<AudioMedia> Ports = new List<AudioMedia>();   // the conference bridge's ports
        internal static int Port;

        private static readonly Dictionary<string, ClientTsx> pending = new Dictionary<string, ClientTsx>();
        private static readonly BlockingCollection<Action> events = new BlockingCollection<Action>();
        private static Socket socket;
        private static Timer timer;

        // What getInfo() answers while a callback runs: the state of the moment the event happened.
        [ThreadStatic] private static object current;
        [ThreadStatic] private static object currentInfo;

        private static readonly Dictionary<string, string> errors = new Dictionary<string, string>
        {
            ["PJ_EINVAL"] = "Invalid argument",
            ["PJ_ENOTFOUND"] = "Not found",
            ["PJ_ETOOMANY"] = "Too many objects of the specified type",
            ["PJ_EINVALIDOP"] = "Invalid operation",
            ["PJ_EEXISTS"] = "Object already exists",
            ["PJSIP_ESESSIONTERMINATED"] = "INVITE session already terminated",
            ["PJSIP_ESESSIONSTATE"] = "Invalid INVITE session state",
            ["PJMEDIA_ENOTVALIDWAVE"] = "Invalid WAVE file",
        };

        internal static ApplicationException Error(string title, string symbol)
        {
            string text = errors.TryGetValue(symbol, out var t) ? t : symbol;
            Log(1, $"{title}: {text} ({symbol})");
            return new ApplicationException($"C++ pj::Error:\nTitle: {title}\nDescription: {text} ({symbol})\n");
        }

        internal static bool HasTransport => socket != null;

        internal static void Require(int stage, string title)
        {
            if (Stage < stage) throw Error(title, "PJ_EINVALIDOP");
        }

        // ---- transport ----

        internal static int Bind(pjsip_transport_type_e type, uint port)
        {
            lock (Sync)
            {
                Require(2, "pjsua_transport_create()");
                if (socket != null) throw Error("pjsua_transport_create()", "PJ_EEXISTS");
                // Always opens a UDP socket, even when TCP or TLS is asked for, whereas PJSIP
                // would open a transport of that type. The requested type only changes the log
                // line below.
                var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    s.Bind(new IPEndPoint(IPAddress.Any, (int)port));
                }
                catch (SocketException e)
                {
                    s.Close();
                    Log(1, $"Unable to bind UDP port {port}: {e.Message}");
                    throw new ApplicationException($"C++ pj::Error:\nTitle: pjsua_transport_create()\nDescription: {e.Message}\n");
                }
                socket = s;
                Port = ((IPEndPoint)s.LocalEndPoint).Port;
                new Thread(() => Receive(s)) { IsBackground = true, Name = "pjsua2 udp" }.Start();
                Log(3, $"SIP UDP transport started on 0.0.0.0:{Port}" +
                    (type == pjsip_transport_type_e.PJSIP_TRANSPORT_UDP ? "" : $" ({type} asked for; the PBX speaks UDP only)"));
                return 0;
            }
        }

        internal static void Start()
        {
            lock (Sync)
            {
                Require(2, "pjsua_start()");
                Stage = 3;
                if (timer == null) timer = new Timer(Tick, null, 200, 200);
            }
        }

        internal static void Destroy()
        {
            lock (Sync)
            {
                foreach (var call in Slots.Where(c => c != null)) call.Hangup(0, null);
                foreach (var a in Accounts.ToList()) a.shutdown();
                Stage = 0;
                var s = socket;
                socket = null;
                s?.Close();
                timer?.Dispose();
                timer = null;
                pending.Clear();
                while (events.TryTake(out _)) { }
                Buddies.Clear();
                Slots = new CallSession[Slots.Length];
                Log(3, "pjsua destroyed");
            }
        }

        private static void Receive(Socket s)
        {
            var buffer = new byte[65535];
            while (socket == s)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try
                {
                    n = s.ReceiveFrom(buffer, ref from);
                }
                catch (Exception)
                {
                    continue;   // ICMP port unreachable on Windows, or the socket was closed (the loop then ends)
                }
                string text = Encoding.UTF8.GetString(buffer, 0, n);
                try
                {
                    lock (Sync)
                    {
                        Log(4, $"RX {n} bytes from UDP {from}:\r\n{text}\r\n--end msg--");
                        Dispatch(SipMessage.Parse(text), (IPEndPoint)from);
                    }
                }
                catch (Exception e)
                {
                    Log(2, $"Error handling a message from {from}: {e.Message}");
                }
            }
        }

        private static void Dispatch(SipMessage m, IPEndPoint from)
        {
            if (m.IsResponse)
            {
                // A response is matched to its request only by Call-ID and CSeq through TsxKey.
                // PJSIP matches a response to its client transaction by the branch parameter of
                // the top Via header.
                if (!pending.TryGetValue(m.TsxKey, out var tsx)) return;
                tsx.Answered = true;
                if (m.Code >= 200) pending.Remove(m.TsxKey);
                tsx.OnResponse?.Invoke(m);
                return;
            }
            if (m.Method == "ACK") return;
            var call = Slots.FirstOrDefault(s => s != null && s.CallId == m["Call-ID"]);
            if (call != null && m.Method is "INVITE" or "BYE" or "INFO" or "NOTIFY")
                call.OnRequest(m, from);
            else if (m.Method == "INVITE")
                CallSession.OnIncoming(m, from);
            else if (m.Method == "NOTIFY")
                Buddy.OnNotify(m, from);
            else
                Send(SipMessage.Response(m, m.Method == "OPTIONS" ? 200 : m.Method is "BYE" or "INFO" ? 481 : 501), from);
        }

        internal static void Send(SipMessage m, IPEndPoint to)
        {
            string text = m.ToString();
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            try
            {
                if (socket == null) throw new InvalidOperationException("no SIP transport");
                socket.SendTo(bytes, to);
                Log(4, $"TX {bytes.Length} bytes to UDP {to}:\r\n{text}\r\n--end msg--");
            }
            catch (Exception e)
            {
                Log(2, $"Sending to {to} failed: {e.Message}");
            }
        }

        /// <summary>Sends a request; onResponse gets each answer, onTimeout runs when none came within 5 s.</summary>
        internal static string SendRequest(SipMessage m, IPEndPoint to, Action<SipMessage> onResponse, Action onTimeout)
        {
            string key = m.TsxKey;
            // The 5 s deadline stands in for PJSIP's transaction timeout, which over UDP is 64
            // times T1 (32 s by default) and comes with retransmissions of the request. This stub
            // sends the request once and never retransmits it.
            pending[key] = new ClientTsx { Deadline = DateTime.UtcNow.AddSeconds(5), OnResponse = onResponse, OnTimeout = onTimeout };
            Send(m, to);
            return key;
        }

        internal static void Cancel(string key)
        {
            if (key != null) pending.Remove(key);
        }

        private static void Tick(object state)
        {
            lock (Sync)
            {
                try
                {
                    var now = DateTime.UtcNow;
                    foreach (var late in pending.Where(p => !p.Value.Answered && p.Value.Deadline <= now).ToList())
                    {
                        pending.Remove(late.Key);
                        Log(3, $"No answer within 5 s to {late.Key}: 408 Request Timeout");
                        late.Value.OnTimeout?.Invoke();
                    }
                    foreach (var a in Accounts.ToList()) a.Refresh(now);
                }
                catch (Exception e)
                {
                    Log(1, "Timer error: " + e);
                }
            }
        }

        // ---- callbacks ----

        /// <summary>Queues a callback for libHandleEvents; info is what getInfo() of target answers inside it.</summary>
        internal static void Post(object target, object info, Action callback)
        {
            events.Add(() => Invoke(target, info, callback));
        }

        internal static void Invoke(object target, object info, Action callback)
        {
            object outerTarget = current, outerInfo = currentInfo;
            current = target;
            currentInfo = info;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Log(1, "Unhandled exception in a callback: " + e);
            }
            finally
            {
                current = outerTarget;
                currentInfo = outerInfo;
            }
        }

        internal static T InfoInCallback<T>(object target) where T : class
        {
            return target != null && ReferenceEquals(current, target) ? currentInfo as T : null;
        }

        internal static int HandleEvents(uint msec)
        {
            if (!events.TryTake(out var next, (int)Math.Min(msec, int.MaxValue))) return 0;
            int count = 0;
            do
            {
                next();
                count++;
            } while (count < 100 && events.TryTake(out next));
            return count;
        }

        // ---- addresses and names ----

        /// <summary>The URI inside a header value: "Name" &lt;sip:1001@host&gt;;tag=x gives sip:1001@host.</summary>
        internal static string UriOf(string value)
        {
            value = value ?? "";
            int lt = value.IndexOf('<');
            if (lt < 0) return value.Trim();
            int gt = value.IndexOf('>', lt);
            return value.Substring(lt + 1, (gt < 0 ? value.Length : gt) - lt - 1).Trim();
        }

        internal static string UserOf(string value)
        {
            string s = UriOf(value);
            if (s.StartsWith("sip:", StringComparison.OrdinalIgnoreCase)) s = s.Substring(4);
            int at = s.IndexOf('@');
            return at < 0 ? "" : s.Substring(0, at);
        }

        /// <summary>host:port of a URI, e.g. sip:1001@127.0.0.1:8088;transport=udp gives 127.0.0.1:8088.</summary>
        internal static string HostOf(string value)
        {
            string s = UriOf(value);
            if (s.StartsWith("sip:", StringComparison.OrdinalIgnoreCase)) s = s.Substring(4);
            s = s.Substring(s.IndexOf('@') + 1);
            int end = s.IndexOf(';');
            return end < 0 ? s : s.Substring(0, end);
        }

        internal static IPEndPoint Resolve(string uri)
        {
            string host = HostOf(uri);
            int colon = host.LastIndexOf(':');
            int port = 5060;
            if (colon >= 0 && int.TryParse(host.Substring(colon + 1), out port)) host = host.Substring(0, colon);
            try
            {
                if (!IPAddress.TryParse(host, out var ip))
                    ip = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                return new IPEndPoint(ip, port);
            }
            catch (Exception)
            {
                throw Error($"Resolving {uri}", "PJ_ENOTFOUND");
            }
        }

        /// <summary>The address of this machine that reaches the given one, for Contact headers.</summary>
        internal static IPAddress LocalAddress(IPEndPoint to)
        {
            try
            {
                using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    s.Connect(to);
                    return ((IPEndPoint)s.LocalEndPoint).Address;
                }
            }
            catch (Exception)
            {
                return IPAddress.Loopback;
            }
        }

        internal static string NewCallId()
        {
            return Guid.NewGuid().ToString("N");
        }

        internal static Account AccountFor(SipMessage m)
        {
            string user = UserOf(m["To"]);
            return Accounts.FirstOrDefault(a => a.User == user) ?? Accounts.FirstOrDefault();
        }

        // ---- log ----

        internal static void Log(int level, string text)
        {
            var writer = Writer;
            if (writer == null) return;
            var thread = Thread.CurrentThread;
            try
            {
                writer.write(new LogEntry
                {
                    level = level,
                    msg = $"{DateTime.Now:HH:mm:ss.fff} {text}",
                    threadId = thread.ManagedThreadId,
                    threadName = thread.Name ?? "",
                });
            }
            catch (Exception)
            {
                // a failing log writer must not stop the stack
            }
        }
    }
}
