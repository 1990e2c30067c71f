// Stands in for the call-centre back end's HTTP API at http://{domain}: login and tokens, agent status, operator
// queues, break reasons, waiting-call counts, feature codes, the global directory, the web portal pages, and the
// /pbx control calls that drive the PBX stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class ApiError : Exception
    {
        public readonly int Code;

        public ApiError(int code, string detail) : base(detail)
        {
            Code = code;
        }
    }

    public class Api
    {
        private class Session { public string Username; public DateTime Until; }

        private const string ServicesPrefix = "/services/api/v2/";

        private readonly Pbx pbx;
        private readonly int tokenSeconds;
        private readonly Dictionary<string, Session> tokens = new Dictionary<string, Session>();
        private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> statuses = new Dictionary<string, string>();
        private readonly Dictionary<string, HashSet<string>> activeQueues = new Dictionary<string, HashSet<string>>();

        public Api(Pbx pbx, int tokenSeconds)
        {
            this.pbx = pbx;
            this.tokenSeconds = tokenSeconds;
        }

        public void Start(int port)
        {
            new HttpServer(Handle).Start(port);
        }

        private HttpReply Handle(HttpRequest req)
        {
            string user = "";
            HttpReply reply;
            try
            {
                reply = Route(req, ref user);
            }
            catch (ApiError e)
            {
                reply = Envelope(e.Code, e.Code == 400 ? "BAD_REQUEST" : "FAILED", e.Code == 401 ? "Unauthorized" : "Failed", e.Message, null);
            }
            catch (Exception e)
            {
                reply = Envelope(500, "FAILED", "Server error", e.Message, null);
            }
            Program.Log($"HTTP {req.Method} {req.Path} {user} -> {reply.Code}");
            return reply;
        }

        private static HttpReply Envelope(int code, string status, string message, string detail, object data)
        {
            return new HttpReply { Code = code, Text = JsonConvert.SerializeObject(new { status, message, messageDetail = detail, data }) };
        }

        private static HttpReply Ok(string message, object data)
        {
            return Envelope(200, "OK", message, "", data);
        }

        private static JObject ParseObject(string body)
        {
            try { return JObject.Parse(body); }
            catch (Exception) { return null; }
        }

        private HttpReply Route(HttpRequest req, ref string user)
        {
            string method = req.Method, path = req.Path, body = req.Body;
            var data = Program.Data;

            if (path.StartsWith(ServicesPrefix))
            {
                if (method != "POST") throw new ApiError(405, "use POST");
                string call = path.Substring(ServicesPrefix.Length).TrimEnd('/');
                if (call == "user/login") return Login(body, ref user);
                if (call == "user/refreshToken") return Refresh(req.Header("Authorization"), ref user);

                var u = Authorize(req.Header("Authorization"));
                user = u.Username;
                if (call.StartsWith("extensions/listExtensionType/"))
                {
                    string type = call.Substring("extensions/listExtensionType/".Length);
                    return Ok("Extensions", data.FeatureCodes.Where(f => f.ExtensionType == type)
                        .Select(f => new { id = f.Id, extension = f.Extension, name = f.Name, extensionType = f.ExtensionType }).ToList());
                }
                if (call == "agentStatus/create")
                {
                    string status = (string)ParseObject(body)?["status"];
                    if (string.IsNullOrEmpty(status)) throw new ApiError(400, "status is required");
                    lock (this) statuses[u.Username] = status;
                    return Ok("Status updated", null);
                }
                if (call.StartsWith("agent/"))
                {
                    string name = Uri.UnescapeDataString(call.Substring("agent/".Length));
                    if (data.UserByName(name) == null) throw new ApiError(404, $"no agent {name}");
                    lock (this) return Ok("Agent status", new { status = statuses.TryGetValue(name, out var s) ? s : "" });
                }
                if (call == "operatorTiers/listAll")
                {
                    var active = ActiveQueues(u);
                    lock (this)
                        return Ok("Queues", u.Queues.Select(q => new
                        {
                            queue = q,
                            name = data.Queues.FirstOrDefault(x => x.Queue == q)?.Name ?? q,
                            active = active.Contains(q),
                        }).ToList());
                }
                if (call == "operatorTiers/add")
                {
                    var ids = ParseObject(body)?["stringId"] as JArray;
                    if (ids == null) throw new ApiError(400, "stringId is required");
                    var wanted = ids.Select(t => (string)t).ToList();
                    var foreign = wanted.FirstOrDefault(q => !u.Queues.Contains(q));
                    if (foreign != null) throw new ApiError(400, $"{foreign} is not a queue of {u.Username}");
                    var active = ActiveQueues(u);
                    lock (this)
                    {
                        active.Clear();
                        active.UnionWith(wanted);
                    }
                    return Ok("added", null);
                }
                if (call == "userStatusMaster/listAll")
                    return Ok("Break reasons", data.BreakReasons.Select(b => new { id = b.Id, description = b.Description }).ToList());
                if (call == "tiers/getCount") return Ok("Counts", pbx.QueueCounts());
                if (call == "directory/listAll")
                    return Ok("Directory", data.Directory.Select(c => new { c.Name, c.Contact, c.Department }).ToList());
                throw new ApiError(404, "no such call " + path);
            }

            if (method == "GET" && path == "/api/v2/realtime/configure/")
            {
                Program.Data = data = Data.Load(Program.DataPath);
                return Ok("Configuration reloaded", new { users = data.Users.Count, directory = data.Directory.Count });
            }
            if (method == "GET" && path == "/embedded/") return Page("Agent portal");
            if (method == "GET" && path == "/loginwithkey/uc.conference.calendar") return Page("Conference calendar");

            if (method == "POST" && path == "/pbx/call")
            {
                var o = ParseObject(body) ?? throw new ApiError(400, "a JSON object is required");
                string id = pbx.IncomingCall((string)o["from"], (string)o["name"], (string)o["to"], (string)o["queue"], (string)o["rank"]);
                return Ok("Calling", new { callId = id });
            }
            if (method == "POST" && path == "/pbx/hangup")
            {
                pbx.HangUp((string)ParseObject(body)?["callId"]);
                return Ok("Hung up", null);
            }
            if (method == "GET" && path == "/pbx/calls") return Ok("Calls", pbx.Calls());

            throw new ApiError(404, "no such page " + path);
        }

        private HttpReply Login(string body, ref string user)
        {
            var o = ParseObject(body);
            var u = Program.Data.UserByName((string)o?["username"]);
            if (u == null || u.Password != (string)o?["password"]) throw new ApiError(401, "Invalid username or password");
            user = u.Username;
            return Ok("Login successful", NewTokens(u, true));
        }

        private HttpReply Refresh(string authorization, ref string user)
        {
            const string prefix = "Refresh-Bearer ";
            string rt = authorization != null && authorization.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? authorization.Substring(prefix.Length).Trim() : "";
            string username;
            lock (this)
            {
                if (!refreshTokens.TryGetValue(rt, out username)) throw new ApiError(401, "Invalid refresh token");
                refreshTokens.Remove(rt);
            }
            var u = Program.Data.UserByName(username) ?? throw new ApiError(401, "Unknown user");
            user = u.Username;
            return Ok("Token refreshed", NewTokens(u, false));
        }

        private object NewTokens(User u, bool withUser)
        {
            string token = Guid.NewGuid().ToString("N"), refreshToken = Guid.NewGuid().ToString("N");
            lock (this)
            {
                tokens[token] = new Session { Username = u.Username, Until = DateTime.UtcNow.AddSeconds(tokenSeconds) };
                refreshTokens[refreshToken] = u.Username;
            }
            if (!withUser) return new { token, refreshToken };
            return new { token, refreshToken, role = u.Role, extension = u.Extension, fullName = u.FullName, username = u.Username };
        }

        private User Authorize(string authorization)
        {
            const string prefix = "Bearer ";
            string token = authorization != null && authorization.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? authorization.Substring(prefix.Length).Trim() : "";
            lock (this)
            {
                if (!tokens.TryGetValue(token, out var s)) throw new ApiError(401, "Invalid token");
                if (s.Until <= DateTime.UtcNow)
                {
                    tokens.Remove(token);
                    throw new ApiError(401, "Token expired");
                }
                return Program.Data.UserByName(s.Username) ?? throw new ApiError(401, "Unknown user");
            }
        }

        /// <summary>The user's active queues: all of them until operatorTiers/add sets them.</summary>
        private HashSet<string> ActiveQueues(User u)
        {
            lock (this)
            {
                if (!activeQueues.TryGetValue(u.Username, out var set)) activeQueues[u.Username] = set = new HashSet<string>(u.Queues);
                return set;
            }
        }

        private static HttpReply Page(string title)
        {
            string html = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body>\n"
                + "<h1>" + title + "</h1>\n"
                + "<p>Session: <span id=\"who\">waiting for the program's login data</span></p>\n"
                + "<form id=\"send\"><input id=\"ev\" placeholder=\"EventType\"> <input id=\"data\" placeholder=\"Data (text or JSON)\"> <button>Send</button></form>\n"
                + "<pre id=\"log\"></pre>\n"
                + "<script>\n"
                + "window.addEventListener('message', function (e) {\n"
                + "  var d = e.data;\n"
                + "  if (d && d.fullName) document.getElementById('who').textContent = d.fullName + ' (' + d.extension + ', ' + d.role + ')';\n"
                + "  document.getElementById('log').textContent += JSON.stringify(d) + '\\n';\n"
                + "});\n"
                + "document.getElementById('send').onsubmit = function (e) {\n"
                + "  e.preventDefault();\n"
                + "  var text = document.getElementById('data').value, value;\n"
                + "  try { value = JSON.parse(text); } catch (x) { value = text; }\n"
                + "  window.chrome.webview.postMessage(JSON.stringify({ EventType: document.getElementById('ev').value, Data: value }));\n"
                + "};\n"
                + "</script>\n</body></html>\n";
            return new HttpReply { Type = "text/html; charset=utf-8", Text = html };
        }
    }
}
