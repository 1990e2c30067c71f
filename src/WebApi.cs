/*
 * Reports agent status changes to a telephony back end over HTTP and keeps shared state in
 * TelephonyApplication in step with what the server returns. The public set...Mode methods post a
 * small status JSON to the agentStatus/create endpoint through SendApiRequest, and some chain a
 * second status after a two-second pause. Other calls fetch queue lists, break reasons and
 * actionable codes, and store the results in TelephonyApplication collections or in the static
 * ibe, cpp and rcpf fields. A WinForms timer polls the agent's own status for the dashboard, and
 * two loops poll tiers/getCount: one on a fixed rhythm with a per-call timeout, one with
 * exponential backoff. On a 401, request paths call GetNewTokenUsingRefreshToken, which serialises
 * refreshes through a semaphore and rewrites Login.token and Login.refreshToken; one-shot requests
 * then retry once, while pollers try again on their next round.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using pjsua2xamarin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using static TaldeLia.Login;

namespace TaldeLia
{
    /// <summary>
    /// Instances carry only a few per-object fields; most state is static, so every instance shares
    /// the timer, the polling flags, the cancellation sources and the fetched codes.
    /// </summary>
    public class WebApi
    {
        private readonly static ILog log = LogManager.GetLogger(typeof(WebApi));
        // The back end is asked over https when the ssl setting is on, as the portal is, so the
        // password and the tokens are not sent in clear text.
        internal static string scheme => ConfigureProperties.ssl == "on" ? "https" : "http";
        /// <summary>
        /// Both URLs are built once, when the type is first initialised, from scheme and domain as
        /// they stand at that moment; a later change to ConfigureProperties.ssl or domain does not
        /// reach them, whereas scheme itself is re-evaluated on every read and other URLs are built
        /// per call.
        /// </summary>
        static string apiUrl =$"{scheme}://{ConfigureProperties.domain}/services/api/v2/agentStatus/create";
        static string refreshTokenUrl = $"{scheme}://{ConfigureProperties.domain}/services/api/v2/user/refreshToken";

        public string statusValue = "";
        public string _lastStatusValue = "";

        
        
        /// <summary>
        /// Written by addQueue just before the task that posts to it starts; the lambda reads this
        /// field when it runs.
        /// </summary>
        string strUrl = "";
        /// <summary>
        /// Overwritten by each item of the break list, so after a fetch it holds the last item's
        /// description.
        /// </summary>
        static string description = "";

        /// <summary>
        /// Overwritten per break item like description, ending with the last item's id.
        /// </summary>
        static string id = "";

        /// <summary>
        /// Set only when a Manual Dial post gets a 400 reply, to the server's messageDetail or to
        /// the text "Bad request"; nothing in this class resets it afterwards.
        /// </summary>
        public static string errorMessage = "";
        static string queue = "";
        static string active = "";

        //actionable code
        public static string ibe="";
        public static string cpp="";
        public static string rcpf ="";

        /// <summary>
        /// Initial and maximum count of one, so only one token refresh is in flight at a time;
        /// concurrent 401 handlers queue here and each then makes its own refresh call with
        /// whatever refresh token the previous one stored.
        /// </summary>
        private static readonly SemaphoreSlim _tokenRefreshLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Created once by GetAgentStatus and never replaced; a Windows Forms timer raises Tick
        /// through the message loop of the thread that created it.
        /// </summary>
        private static System.Windows.Forms.Timer apiTimer;
        /// <summary>
        /// Static guard shared by all instances so that a new status poll is skipped while the
        /// previous one is still waiting for its reply.
        /// </summary>
        static bool isRequestRunning = false;

        /// <summary>
        /// Cancelled when the backoff loop stops itself or when StartApiPolling starts a fresh
        /// loop.
        /// </summary>
        private static CancellationTokenSource _apiCts;
        /// <summary>
        /// Backoff runs from BaseDelay up to MaxDelay by doubling: 1, 2, 4, 8, 16, then 30 seconds
        /// for every later failure.
        /// </summary>
        private static readonly TimeSpan BaseDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan MaxDelay = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Created by StartIncomingCallTypePolling and cancelled on logout; null until polling has
        /// been started, hence the null-conditional cancel.
        /// </summary>
        private CancellationTokenSource _incomingCallPollingCts;
        /// <summary>
        /// Volatile because the UI thread writes it through Start/StopApiPolling while the
        /// background backoff loop reads it each round.
        /// </summary>
        private static volatile bool apicalling = false;

        public void setbreakInMode()
        {
            // Fire and forget: the caller gets no task back, and failures are only logged inside
            // SendApiRequest.
            Task.Run(() => SendApiRequest("{\"status\":\"Break\"}"));
        }

        public void setManualDialMode()
        {

            Task.Run(() => SendApiRequest("{\"status\":\"Manual Dial\"}"));

        }
        public void setOffHookMode()
        {
            Task.Run(() => SendApiRequest("{\"status\":\"Off-Hook\"}"));

        }

        public void setBreakOutMode()
        {


            // The continuation runs whether the BreakOut post succeeded or failed; since its
            // lambda is async, the task returned by ContinueWith is not awaited, so the Start Call
            // post simply follows about two seconds after BreakOut ends.
            Task.Run(() => SendApiRequest("{\"status\":\"BreakOut\"}"))
            .ContinueWith(async _ =>
            {
                await Task.Delay(2000);
                await SendApiRequest("{\"status\":\"Start Call\"}");
            });
        }


        public void setAvailableMode()
        {
            // Same two-step pattern: Start Call first, then Auto Dial about two seconds after the
            // first post completes, regardless of its outcome.
            Task.Run(() => SendApiRequest("{\"status\":\"Start Call\"}"))
            .ContinueWith(async _ =>
            {
                await Task.Delay(2000);
                await SendApiRequest("{\"status\":\"Auto Dial\"}");
            });
            log.Info("startcall is pressed in setavailablemode()");
        }

        public void setLogOutMode()
        {
            // The polling cancellation below happens right away and does not wait for the Logout
            // post to finish.
            Task.Run(() => SendApiRequest("{\"status\":\"Logout\"}"));
            _incomingCallPollingCts?.Cancel();
        }


        public void SetLoginMode()
        {

            // For ROLE_OCADMIN the steps run strictly one after another, Login, queue list, Start
            // Call, Auto Dial, because each Unwrap makes the next continuation wait for the inner
            // request task; no continuation checks the previous result, so a failed step does not
            // stop the chain. Other roles only post Login.
            if (Login.loginUserRole == "ROLE_OCADMIN")
            {
                Task.Run(() => SendApiRequest("{\"status\":\"Login\"}"))
                    .ContinueWith(_ => SendCustomApiRequest(ConfigureProperties.domain, "queuelist")).Unwrap()
                    .ContinueWith(_ => SendApiRequest("{\"status\":\"Start Call\"}")).Unwrap()
                    .ContinueWith(_ => SendApiRequest("{\"status\":\"Auto Dial\"}")).Unwrap();
            }
            else
            {
                Task.Run(() => SendApiRequest("{\"status\":\"Login\"}"));
            }
        }

      



        /// <summary>
        /// The overload it calls contains no await, so it finishes synchronously after starting the
        /// timer; the status logged here is whatever statusValue already held.
        /// </summary>
        public void GetAgentStatus()
        {
            
            GetAgentStatus(ConfigureProperties.domain, ConfigureProperties.username);
            log.Info($"user status:{statusValue}");
        }



        public void breakInModeList()
        {
           
            // Any apiType other than queuelist reaches the userStatusMaster list and the break
            // branch of ProcessCustomApiResponse, which appends to TelephonyApplication.breakList.
            Task.Run(() => SendCustomApiRequest(ConfigureProperties.domain, "break"));
        }

        public void fetchAssignedQueue()
        {

            Task.Run(() => SendCustomApiRequest(ConfigureProperties.domain, "queuelist"));
        }

        /// <summary>
        /// DataToReceive is sent as the JSON body. SendQueueApiRequest picks its response handler
        /// by searching that same string for "ibe", "cpp" or "rcpf", so a queue payload containing
        /// one of those substrings would be handled as an actionable-code reply.
        /// </summary>
        public void addQueue(string DataToReceive)
        {
           
            strUrl = $"{scheme}://{ConfigureProperties.domain}/services/api/v2/operatorTiers/add";
            Task.Run(() => SendQueueApiRequest(strUrl, DataToReceive));
            log.Info("addQueue data=" + DataToReceive);
        }

        //fetch the actionablecodelist
        public void loadActionableCode()
        {
            try
            {
                // The second element of each tuple is used twice, as the request body and as the
                // key that tells ProcessApiResponseForIntrupt which static field to fill.
                var apiCalls = new List<(string Url, string Type)>
            {
                (scheme + "://" + ConfigureProperties.domain + "/services/api/v2/extensions/listExtensionType/ibe", "ibe"),
                (scheme + "://" + ConfigureProperties.domain + "/services/api/v2/extensions/listExtensionType/cpp", "cpp"),
                (scheme + "://" + ConfigureProperties.domain + "/services/api/v2/extensions/listExtensionType/rcpf", "rcpf")
            };

                // SendQueueApiRequest is started without being awaited, so the two-second delay
                // spaces out the starts of the three requests rather than waiting for each reply;
                // the loop takes about six seconds in all.
                Task.Run(async () =>
                {
                    foreach (var api in apiCalls)
                    {
                        log.Info("Starting API for: " + api.Type);
                        SendQueueApiRequest(api.Url, api.Type);
                        await Task.Delay(2000);
                    }
                });
            }
            catch (Exception ex)
            {
                // Only failures while building the list or scheduling the task reach this catch;
                // errors inside the requests are handled in SendQueueApiRequest.
                log.Error(string.Format("Error in loadActionableCode: {0}", ex));

            }
        }

        public void getIncomingCallType()
        {
            Task.Run(() => StartIncomingCallTypePolling());
        }

        /// <summary>
        /// Posts dataToReceive to strUrl. On 200 the reply goes to ProcessApiResponseForIntrupt
        /// when the body names an actionable code, otherwise to ProcessApiResponse; on 401 the
        /// token is refreshed and the request is retried once with the same routing; any other
        /// status ends without further handling.
        /// </summary>
        private static async Task SendQueueApiRequest(string strUrl, string dataToReceive)
        {
            // Sits outside the try, so a failure with no HTTP response at all, which SendRequest
            // rethrows, faults the returned task instead of reaching the catch below.
            HttpWebResponse response = await SendRequest(strUrl, Login.token, dataToReceive);

            try
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Substring match, not equality: a body of "ibe" matches, and so would any
                    // longer body that contains one of the three codes.
                    if(dataToReceive.Contains("ibe") || dataToReceive.Contains("cpp") || dataToReceive.Contains("rcpf"))
                    {
                      await ProcessApiResponseForIntrupt(response, dataToReceive);
                        return;
                    }
                   await ProcessApiResponse(response);
                    log.Info("add queue sucessfully");
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    //token -- to generate new token throught referesh token
                    log.Info("Unauthorized: Attempting to refresh the token (sendapiRequest) for url:"+strUrl);
                    // The 401 response is closed before the refresh so its connection is released
                    // before the retry opens another.
                    response.Close();
                    // On success this call has already stored the new token in Login.token, which
                    // the retry reads.
                    string newToken = await GetNewTokenUsingRefreshToken();
                    if (!string.IsNullOrEmpty(newToken))
                    {
                        //retry the request with updated token
                        response = await SendRequest(strUrl, Login.token, dataToReceive);
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            if (dataToReceive.Contains("ibe") || dataToReceive.Contains("cpp") || dataToReceive.Contains("rcpf"))
                            {
                                await ProcessApiResponseForIntrupt(response, dataToReceive);
                                return;
                            }
                          await  ProcessApiResponse(response);
                            return;
                        }
                        else
                        {
                            response.Close();
                            log.Error("API request failed after refreshing token.(sendapiRequest)");
                            return;
                        }
                    }
                    else
                    {
                        log.Error("Failed to refresh token.(sendapiRequest)");
                        return;
                    }

                }
            }
           
                catch (Exception ex)
            {
                // Logs only a fixed message; the exception detail is not written out.
                log.Error("unable to add call queue ");
            }
        }
        /// <summary>
        /// Posts a status payload to apiUrl using whatever Login.token holds at call time. 200
        /// replies are read through ProcessApiResponse; a 401 triggers one refresh and one retry; a
        /// 400 to a Manual Dial payload fills errorMessage; any other status is closed and logged.
        /// Every exception, including a network failure rethrown by SendRequest, ends in the catch
        /// at the bottom.
        /// </summary>
        private static async Task SendApiRequest(string payload)
        {
            try
            {
                HttpWebResponse response = await SendRequest(apiUrl, Login.token, payload);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await ProcessApiResponse(response);
                    return;
                }
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    //token -- to generate new token throught referesh token
                    log.Info($"Unauthorized: Attempting to refresh the token (sendapiRequest)...api:{apiUrl}");
                    response.Close();
                    // A null or empty result means the refresh failed and the status change is
                    // dropped after logging.
                    string newToken = await GetNewTokenUsingRefreshToken();
                    if (!string.IsNullOrEmpty(newToken))
                    {
                        //retry the request with updated token
                        response = await SendRequest(apiUrl, Login.token, payload);
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                         
                           await ProcessApiResponse(response);
                            return;
                        }
                        else
                        {
                            response.Close();
                            log.Error("API request failed after refreshing token.(sendapiRequest)");
                            return;
                        }
                    }
                    else
                    {
                        log.Error("Failed to refresh token.(sendapiRequest)");
                    }
                    
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest && payload == "{\"status\":\"Manual Dial\"}")
                {
                    // Only the exact Manual Dial payload takes this branch. For a body of
                    // {"messageDetail":"No agents"} errorMessage becomes "No agents"; when the
                    // field is absent the dynamic lookup yields null and the fallback text is
                    // used; unparsable JSON only logs.
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        string jsons = await reader.ReadToEndAsync();
                        try
                        {
                            dynamic result = JsonConvert.DeserializeObject(jsons);
                            errorMessage = result?.messageDetail ?? "Bad request";

                        }
                        catch (Exception e)
                        { log.Error("api doesnot return the messageDetail field"); }

                    }
                }
                else
                {
                    // Reached for every other status, including a 400 to any payload other than
                    // Manual Dial.
                    response.Close();
                    log.Error($"Unexpected HTTP Status (sendapiRequest): {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception caught (sendapiRequest): "+ex.Message);
            }
        }
        /// <summary>
        /// Posts payload as a JSON body with a bearer token. A payload containing the substring
        /// "EI" is not written, and an empty body is sent in its place.
        /// </summary>
        private static async Task<HttpWebResponse> SendRequest(string url, string bearerToken, string payload)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["Authorization"] = "Bearer " + bearerToken;

            using (Stream requestStream = await request.GetRequestStreamAsync())
            using (StreamWriter streamWriter = new StreamWriter(requestStream))
            {
                if (payload.Contains("EI")) await streamWriter.WriteAsync("");
                else await streamWriter.WriteAsync(payload);
                await streamWriter.FlushAsync();
            }

            try
            {
                // GetResponseAsync throws a WebException for non-success statuses; the handler
                // below turns those back into a normal return so callers can branch on StatusCode.
                // The caller owns the returned response and has to close or read it.
                return (HttpWebResponse)await request.GetResponseAsync();
            }
            catch (WebException ex)
            {
                log.Error($"WebException caught (sendRequest) on calling [url:payload]:{url}:{payload} : "+ex.Message);
                // A server reply of any status, 401 included, is returned rather than thrown.
                if (ex.Response is HttpWebResponse response)
                {
                    return response; //401 gets returned here

                }

                // Only failures without an HTTP response, such as DNS errors, refused connections
                // or timeouts, propagate to the caller.
                throw; // no response at all — network down, timeout, etc.
            }
        }


        /// <summary>
        /// Reads the whole body and parses it as Login.LoginApiResponseModel; disposing the reader
        /// closes the response stream and frees the connection.
        /// </summary>
        private static async Task ProcessApiResponse(HttpWebResponse response)
        {
            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                string body = await streamReader.ReadToEndAsync();
                var result = JsonConvert.DeserializeObject<Login.LoginApiResponseModel>(body);
            }
        }


        /// <summary>
        /// Only the first call creates and starts the timer; later calls, even with a different uri
        /// or agentName, leave it polling with the first values captured by the Tick handler.
        /// </summary>
        public async Task GetAgentStatus(string uri, string agentName)
        {
            if (apiTimer == null)
            {
                apiTimer = new System.Windows.Forms.Timer();
                apiTimer.Interval = 1500; // Poll every 1.5 seconds
                // The async lambda runs as an async void event handler, so FetchStatus has to
                // catch its own exceptions; it does so for everything it awaits.
                apiTimer.Tick += async (s, e) =>
                {
                    await FetchStatus(uri, agentName);
                };
                apiTimer.Start();
            }
        }

        /// <summary>
        /// One status poll: calls CallApi, refreshes the token on the UNAUTHORIZED marker, pushes
        /// any non-empty status to the dashboard, and reports timeouts or other failures to the
        /// dashboard with true as the second argument.
        /// </summary>
        private async Task FetchStatus(string uri, string agentName)
        {
            // With a 5-second client timeout and a 1.5-second tick, a hung request can cause up to
            // three following ticks to return here without doing anything.
            if (isRequestRunning) return; // Prevent overlapping calls

            isRequestRunning = true;

            try
            {
                string status = await CallApi(uri, agentName);

                if (status == "UNAUTHORIZED")
                {
                    // If the refresh fails the old token is kept; this tick shows nothing, and the
                    // next tick polls again with whichever token is now stored.
                    Login.token = await GetNewTokenUsingRefreshToken() ?? Login.token;

                    isRequestRunning = false;
                    return;
                }

                // A null status, returned for any non-success reply other than 401, leaves the
                // dashboard unchanged.
                if (!string.IsNullOrEmpty(status))
                    TelephonyApplication.dashBoard.UpdateDashBoadUserStatus(status, false);
                    
            }
            catch (TaskCanceledException tce)
            {
                // HttpClient reports its own timeout as a TaskCanceledException, so this branch
                // covers the 5-second limit set in CallApi.
                log.Error("Timeout while calling agent API");
                TelephonyApplication.dashBoard.UpdateDashBoadUserStatus("Timeout", true);
            }
            catch (Exception ex)
            {
                log.Error($"API Error: {ex.Message}");
                TelephonyApplication.dashBoard.UpdateDashBoadUserStatus("Network Unreachable", true);
            }
            finally
            {
                isRequestRunning = false;
            }
        }




        /// <summary>
        /// Uses a new HttpClient for each call with a 5-second timeout and posts no body to
        /// agent/{agentName}. Returns the marker "UNAUTHORIZED" for 401, null for any other
        /// non-success status, and otherwise data.status from the JSON; for
        /// {"data":{"status":"Break"}} it returns "Break", and a reply without that path yields
        /// null.
        /// </summary>
        private async Task<string> CallApi(string uri, string agentName)
        {
            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(5);
                client.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Login.token);

                HttpResponseMessage response =
                    await client.PostAsync($"{scheme}://{uri}/services/api/v2/agent/{agentName}", null);

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return "UNAUTHORIZED";
                }

                if (!response.IsSuccessStatusCode)
                    return null;

                string jsonString = await response.Content.ReadAsStringAsync();
                dynamic json = JsonConvert.DeserializeObject(jsonString);
                return json?.data?.status;
            }
        }

        /// <summary>
        /// Exchanges Login.refreshToken for a new token pair and stores both in Login. Returns the
        /// new access token, or null when the reply is not OK, lacks data.token, or the request
        /// throws; callers treat null or empty as failure. The semaphore makes concurrent callers
        /// take turns.
        /// </summary>
        private static async Task<string> GetNewTokenUsingRefreshToken()
        {
            await _tokenRefreshLock.WaitAsync();
            
                try
                {

                    string newToken = null;
                    HttpWebRequest refreshRequest = (HttpWebRequest)WebRequest.Create(refreshTokenUrl);
                    refreshRequest.Method = "POST";
                    refreshRequest.ContentType = "application/json";
                    // The refresh token goes in the Authorization header under the
                    // "Refresh-Bearer" scheme; no body is written.
                    refreshRequest.Headers["Authorization"] = "Refresh-Bearer " + Login.refreshToken;

                    // The synchronous GetResponse blocks the calling thread while the semaphore is
                    // held, so other refreshers wait for the full round trip.
                    using (HttpWebResponse refreshResponse = (HttpWebResponse)refreshRequest.GetResponse())
                    {
                        if (refreshResponse.StatusCode == HttpStatusCode.OK)
                        {
                            using (var streamReader = new StreamReader(refreshResponse.GetResponseStream()))
                            {
                                var result = JsonConvert.DeserializeObject<dynamic>(await streamReader.ReadToEndAsync());
                                // Both values are replaced together, so the next refresh uses the
                                // refresh token the server just issued.
                                if (result?.data?.token != null)
                                {
                                    newToken = result.data.token;
                                    string refreshToken = result.data.refreshToken;

                                    Login.token = newToken;
                                    Login.refreshToken = refreshToken;
                                    log.Info("Token Refresh Sucessfully");
                                }
                                else
                                {
                                    log.Error("Token not found in refresh response");
                                }
                            }
                        }
                    }
                    return newToken;
                }
                catch (WebException webEx) when (webEx.Response is HttpWebResponse httpResponse)
                {
                    log.Error($"HTTP Error (GetNewTokenUsingRefreshToken): {httpResponse.StatusCode}");

                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        string errorResponse = await streamReader.ReadToEndAsync();
                        log.Error(errorResponse ?? "No error response content.");
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    log.Error("GetNewTokenUsingRefreshToken Exception: " + ex.ToString());
                    return null;
                }
            finally
            {
                _tokenRefreshLock.Release(); // Always release
            }
        }

        /// <summary>
        /// Fetches a list with no body: "queuelist" goes to operatorTiers/listAll, any other
        /// non-empty apiType to userStatusMaster/listAll. It uses the blocking SendRequest, so
        /// everything before the refresh await runs synchronously on the caller's thread, which is
        /// why callers start it with Task.Run. A 401 leads to one refresh and one retry.
        /// </summary>
        public static async Task SendCustomApiRequest(string uri, string apiType)
        {
            string strUrl = "";

            if (string.IsNullOrEmpty(apiType))
            {
                log.Error("Could not allow to excute custome api Request of empy apitype");
                return;
            }
            HttpWebResponse response = null;
            if (string.Equals(apiType, "queuelist"))
            {
                strUrl = $"{scheme}://{uri}/services/api/v2/operatorTiers/listAll";
            }
            else
            {
                strUrl = $"{scheme}://{uri}/services/api/v2/userStatusMaster/listAll";
            }

             // A network failure with no response is rethrown by SendRequest and faults this task,
             // since no try surrounds the call.
             response = SendRequest(strUrl, Login.token);

            if (response != null && response.StatusCode == HttpStatusCode.OK)
            {
                ProcessCustomApiResponse(response, apiType);
            }
            else if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
            {
               log.Info("On SendCustomApiRequest Unauthorized: Attempting to refresh the token...Api:"+strUrl);
               response.Close();
               string refreshResult= await GetNewTokenUsingRefreshToken();
                if (!string.IsNullOrEmpty(refreshResult))
                {
                    response = SendRequest(strUrl, Login.token);
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        ProcessCustomApiResponse(response, apiType);
                    }
                    else
                    {
                        response?.Close();
                        log.Error("Failed after token refresh.");
                    }
                }
                else
                {
                    log.Error("on SendCustomApiRequest Token refresh failed.");
                }
            }
            else
            {
                response?.Close();
                log.Error($"Unexpected HTTP Status: {response?.StatusCode}");
            }
        }

        /// <summary>
        /// Blocking counterpart of the async SendRequest: posts with a JSON content type but writes
        /// no body, and like that version it returns error replies instead of throwing so callers
        /// can inspect the status.
        /// </summary>
        private static HttpWebResponse SendRequest(string url, string bearerToken)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["Authorization"] = "Bearer " + bearerToken;

            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response is HttpWebResponse response)
                {
                    log.Error($"On SendRequest HTTP Error on request:{url}: {response.StatusCode}");
                 
                    return response; // Return the 401 response so the caller can detect and  refresh token
                }
                log.Error($"On SendRequestWebException:{ex}");
                throw;
            }
        }

        /// <summary>
        /// Reads the body synchronously and dispatches on apiType: queue list into queueStatusMap,
        /// incomingCallType into the TelephonyApplication fields and UrgentCallList, and anything
        /// else treated as the break list.
        /// </summary>
        private static void ProcessCustomApiResponse(HttpWebResponse response, string apiType)
        {
            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var result = streamReader.ReadToEnd();

                if (string.Equals(apiType, "queuelist"))
                {
                    var apiResponse = JsonConvert.DeserializeObject<ApiResponse<QueueStatus>>(result);
                    if (apiResponse?.status == "OK" && apiResponse.data != null)
                    {
                        foreach (var item in apiResponse.data)
                        {
                            // Entries are set per queue, so a duplicate queue keeps the last
                            // value; the map is not cleared first, so a queue missing from a later
                            // reply keeps its earlier entry.
                            TelephonyApplication.queueStatusMap[item.queue] = item.active;
                            log.Info(string.Format("Queue: {0} Status:{1} Added",item.queue,item.active));

                        }
                        
                        log.Info("Queue statuses updated successfully.");
                        // The dashboard refresh is skipped while the map is still empty.
                        if(TelephonyApplication.queueStatusMap.Count > 0)
                        {
                            TelephonyApplication.dashBoard.fetchOperatorQueueStatus();
                        }
                    }
                    else
                    {
                        log.Error(string.Format("Error in ProcessCustomApiResponse of apitype:{0} status:{1} data:{2}",apiType,apiResponse.status,apiResponse.data));
                    }
                }
                else if (string.Equals(apiType, "incomingCallType"))
                {
                        var apiResponse = JsonConvert.DeserializeObject<ApiSingleObjectResponse<IncomingCallTypeData>>(result);

                        if (apiResponse?.status == "OK" && apiResponse.data != null)
                        {
                            var callTypeData = apiResponse.data;

                            // Each of the four values from the reply is copied only when it
                            // differs from the current one.
                            if (TelephonyApplication.AS != callTypeData.AS)
                                TelephonyApplication.AS = callTypeData.AS;
                            if (TelephonyApplication.AT != callTypeData.AT)
                                TelephonyApplication.AT = callTypeData.AT;
                            if (TelephonyApplication.AV != callTypeData.AV)
                                TelephonyApplication.AV = callTypeData.AV;
                            if (TelephonyApplication.AB != callTypeData.AB)
                                TelephonyApplication.AB = callTypeData.AB;

                            try
                            {

                            // The list is cleared before the sort, so a reply with no AV_list
                            // leaves it empty. Ranks are trimmed and must parse as integers; for
                            // ranks "3", " 10" and "x", "x" is dropped and the order becomes " 10"
                            // then "3".
                            TelephonyApplication.UrgentCallList.Clear();
                            if (callTypeData.AV_list != null && callTypeData.AV_list.Count > 0)
                            {
                                var sortedList = callTypeData.AV_list
                                    .Where(x => int.TryParse(x.rank?.Trim(), out _))
                                    .OrderByDescending(x => Convert.ToInt32(x.rank.Trim()))
                                    .ToList();

                                TelephonyApplication.UrgentCallList.AddRange(sortedList);
                            }

                            }
                            catch (Exception ex)
                            {
                              log.Error(string.Format("Error in finding queue UrgentCallList Error:{0}",ex));
                            }
                              
                            
                            
                        }
                        else
                        {
                        log.Error(string.Format("Error in ProcessCustomApiResponse of apitype:{0} status:{1} data:{2}", apiType, apiResponse.status, apiResponse.data));
                        }
                    
                }
                else //break
                {
                    // Parsed dynamically, so a missing field yields null through JObject and not
                    // an exception at this point.
                    dynamic apiResponse = JsonConvert.DeserializeObject<dynamic>(result);

                    if (apiResponse.status == "OK" && apiResponse.data != null)
                    {
                        foreach (var item in apiResponse.data)
                        {
                            // Each description is appended, and breakList is not cleared here, so
                            // fetching the break list twice adds the same descriptions twice.
                            id = item.id;
                            description = item.description;
                            TelephonyApplication.breakList.Add(description);
                        }
                        log.Info("Data fetched successfully.");
                    }
                    else
                    {
                        log.Error(string.Format("Error in ProcessCustomApiResponse of apitype:{0} status:{1} data:{2}", apiType, apiResponse.status, apiResponse.data));
                    }
                }
            }
        }



        /// <summary>
        /// Starts a background loop that polls tiers/getCount until _incomingCallPollingCts is
        /// cancelled. Each round gets its own 4-second timeout linked to the outer token; a reply
        /// in time is followed by a 2-second pause, while a timeout starts the next round at once.
        /// </summary>
        private void StartIncomingCallTypePolling()
        {
           
            _incomingCallPollingCts = new CancellationTokenSource();
            var token = _incomingCallPollingCts.Token;

            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    using (var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(4)))
                    using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, token))
                    {
                        try
                        {
                            // Start the API call
                            var apiCallTask = WebApi.SendCustomApiRequestWithCancellation(
                                ConfigureProperties.domain,
                                "incomingCallType",
                                linkedCts.Token);

                            // Wait for API or timeout
                            var completedTask = await Task.WhenAny(apiCallTask, Task.Delay(Timeout.Infinite, timeoutCts.Token));

                            // WhenAny completes with the API task if it finishes first; the
                            // infinite delay only completes, as cancelled, when the 4-second
                            // timeout fires, and it never throws out of WhenAny.
                            if (completedTask == apiCallTask)
                            {
                                // Awaiting the finished task rethrows any exception it holds,
                                // sending it to the catches below.
                                await apiCallTask;

                                // Delay only if API finished in time
                                await Task.Delay(TimeSpan.FromSeconds(2), token);
                            }
                            else
                            {
                                // Timeout cancel API and just continue
                                timeoutCts.Cancel();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Reached when the 2-second pause is cancelled by the outer token,
                            // which is how logout ends the loop.
                            log.Warn("Polling loop was cancelled.");
                            break; // Exit loop on full cancellation
                        }
                        catch (Exception ex)
                        {
                            log.Error("Unexpected exception in polling loop: " + ex);
                            // This pause is outside the try, so a cancellation during it
                            // propagates out of the loop's task instead of being caught.
                            await Task.Delay(TimeSpan.FromSeconds(2), token); // Wait before retrying
                        }
                    }
                }
            }, token);
        }


        /// <summary>
        /// Polling variant of SendCustomApiRequest, accepted only for incomingCallType. The token
        /// given to Task.Run can only stop the blocking SendRequest from starting; once it is
        /// running, the request continues until the server replies or the web request times out. A
        /// cancellation before the start is caught and logged.
        /// </summary>
        private static async Task SendCustomApiRequestWithCancellation(string uri, string apiType, CancellationToken token)
        {
            if (apiType != "incomingCallType")
            {
                log.Warn("SendCustomApiRequestWithCancellation should only be used for 'incomingCallType'");
                return;
            }

            try
            {
                string strUrl = $"{scheme}://{uri}/services/api/v2/tiers/getCount";

                // The using blocks close both the first response and the retry response once they
                // are processed.
                using (var response = await Task.Run(() => SendRequest(strUrl, Login.token), token))
                {
                    if (response?.StatusCode == HttpStatusCode.OK)
                    {
                        ProcessCustomApiResponse(response, apiType);
                    }
                    else if (response?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        log.Info($"On SendCustomApiRequestWithCancellation Unauthorized: Attempting to refresh the token.api:{strUrl}");

                        // Unlike the other 401 paths, the 401 response is still open during the
                        // refresh and is closed only when this using block ends.
                        string refreshResult = await GetNewTokenUsingRefreshToken();
                        if (!string.IsNullOrEmpty(refreshResult))
                        {
                            using (var retryResponse = await Task.Run(() => SendRequest(strUrl, Login.token), token))
                            {
                                if (retryResponse != null && retryResponse.StatusCode == HttpStatusCode.OK)
                                {
                                    ProcessCustomApiResponse(retryResponse, apiType);
                                }
                                else
                                {
                                    log.Error("on SendCustomApiRequestWithCancellation Retry after token refresh failed.");
                                }
                            }
                        }
                        else
                        {
                            log.Error("On SendCustomApiRequestWithCancellation Token refresh failed.");
                        }
                    }
                    else
                    {
                        log.Error($"On SendCustomApiRequestWithCancellation Unexpected HTTP Status: {response?.StatusCode}");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                log.Warn("API call to 'incomingCallType' was cancelled due to timeout.");
                // Just exit this iteration, don't throw
            }
            catch (Exception ex)
            {
                log.Error($"Exception in SendCustomApiRequestWithCancellation: {ex}");
            }
        }

        /// <summary>
        /// Parses the reply as EIApiResponseModel and stores the extension of its first data item
        /// in the static field named by actionableCode. With actionableCode "cpp" and a first item
        /// whose extension is "7001", cpp becomes "7001"; any other code is logged and nothing is
        /// stored.
        /// </summary>
        private static async Task ProcessApiResponseForIntrupt(HttpWebResponse response,string actionableCode)
        {
            try
            {
                EIApiResponseModel apiResponse = null;

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    string body = await streamReader.ReadToEndAsync();
                    apiResponse = JsonConvert.DeserializeObject<EIApiResponseModel>(body);
                }

                // An empty data array counts as an error, so the field keeps its earlier value.
                if (apiResponse?.status == "OK" && apiResponse.data != null && apiResponse.data.Any())
                {
                    string codeValue = apiResponse.data.FirstOrDefault()?.extension;
                    log.Info("Loading " + actionableCode + " code value:" + codeValue);

                    switch (actionableCode)
                    {
                        case "ibe":
                            ibe = codeValue;
                            break;
                        case "cpp":
                            cpp = codeValue;
                            break;
                        case "rcpf":
                            rcpf = codeValue;
                            break;
                        default:
                            break;
                    }

                }
                else
                {
                    log.Error("Error in Loading response for ProcessApiResponseForIntrupt for: " +actionableCode+" apiresponse:"+apiResponse?.message+" status:"+apiResponse?.status);
                }
            }
            catch (Exception ex)
            {
               log.Error(string.Format("Exception in ProcessApiResponseForIntrupt: {0}", ex));
            }
        }

        /// <summary>
        /// The apicalling flag stops a second loop while one is running. Any earlier token source
        /// is cancelled before a new one is made, and the loop is started without being awaited.
        /// </summary>
        public void StartApiPolling()
        {
            if (apicalling)
            {
                return;
            }
          
            apicalling = true;
            _apiCts?.Cancel();
            _apiCts = new CancellationTokenSource();
            // new long polling backoff
            RunApiPollingWithBackoffAsync(ConfigureProperties.domain, _apiCts.Token);
        }

        /// <summary>
        /// Only clears the flag; the loop notices it at the top of its next round, after its
        /// current delay of up to 30 seconds, and then cancels _apiCts itself.
        /// </summary>
        public void StopApiPolling()
        {
          
            log.Warn("Execute StopApiPolling");
            apicalling = false;
        }
        /// <summary>
        /// Doubles the delay and caps it at MaxDelay: 8 s becomes 16 s, and 16 s becomes 30 s
        /// rather than 32 s.
        /// </summary>
        private static TimeSpan IncreaseDelay(TimeSpan current)

        {
            return TimeSpan.FromSeconds(
                Math.Min(current.TotalSeconds * 2, MaxDelay.TotalSeconds));
        }

        /// <summary>
        /// Backoff poll of tiers/getCount with one shared HttpClient. A 200 resets the delay to one
        /// second and applies the reply; a failed refresh, any other status, a timeout or a
        /// transport error doubles the delay. A 401 whose refresh succeeds keeps the delay, so the
        /// next round retries with the new token.
        /// </summary>
        private static async Task RunApiPollingWithBackoffAsync(string uri, CancellationToken token)
        {
            TimeSpan delay = BaseDelay;
            var url = $"{scheme}://{uri}/services/api/v2/tiers/getCount";

            try
            {
                using (var client = new HttpClient())
                {
                    // A timeout surfaces as TaskCanceledException, a kind of
                    // OperationCanceledException, so it takes the backoff branch below and does
                    // not end the loop.
                    client.Timeout = TimeSpan.FromSeconds(3);

                    while (!token.IsCancellationRequested)
                    {
                        // loging user out
                        if (!apicalling)
                        {
                            // Cancelling the source here marks this loop's token as cancelled
                            // before leaving, so nothing else waits on it.
                            _apiCts?.Cancel();
                            break;
                        }

                        try
                        {
                            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                            {
                                request.Headers.Authorization =
                                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Login.token);

                                // Add content, with statuscode 415 being thrown due to no body added to the request
                                request.Content = new StringContent(string.Empty, Encoding.UTF8, "application/json");

                                // Passing the token lets StartApiPolling's cancellation abort a
                                // request that is still in flight.
                                var response = await client.SendAsync(request, token);

                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                var json= await response.Content.ReadAsStringAsync();
                                    delay = BaseDelay; // RESET backoff
                                    ProcessCustomApiJson(json, "incomingCallType");
                                }
                                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                log.Info("On RunApiPollingWithBackoffAsyncn Unauthorized: Attempting to refresh the token.api:"+url);
                                var refreshResult =   await GetNewTokenUsingRefreshToken();
                                if(string.IsNullOrEmpty(refreshResult))
                                    {
                                    log.Error($"On RunApiPollingWithBackoffAsyncn Token refresh failed backing off ({delay.TotalSeconds}s)");
                                    delay = IncreaseDelay(delay);

                                }
                                    
                                }
                                else
                                {
                                log.Warn($"On RunApiPollingWithBackoffAsync Unexpected HTTP status: {response.StatusCode} backing off ({delay.TotalSeconds}s)");
                                delay = IncreaseDelay(delay);

                            }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Also catches cancellation of the loop's own token; in that case the
                            // Task.Delay below throws at once and the loop ends through the outer
                            // catch.
                            log.Warn($"On RunApiPollingWithBackoffAsync API timeout/cancelled, backing off ({delay.TotalSeconds}s)");
                            delay = IncreaseDelay(delay);

                        }
                        catch (HttpRequestException ex)
                        {
                            log.Warn($"on RunApiPollingWithBackoffAsync API unreachable, backing off ({delay.TotalSeconds}s)", ex);
                            delay = IncreaseDelay(delay);

                        }
                        catch (Exception ex)
                        {
                            log.Error($"on RunApiPollingWithBackoffAsync Unexpected API polling error backing off ({delay.TotalSeconds}s)", ex);
                            delay = IncreaseDelay(delay);

                        }

                        // The wait after each round is the current backoff: one second after a
                        // success, growing after each failure.
                        await Task.Delay(delay, token);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancelling the token ends up here as well, since the delay above throws
                // OperationCanceledException.
                log.Error($"Error RunApiPollingWithBackoffAsync Error:{ex}");
            }
        }

        /// <summary>
        /// String-based version of the incomingCallType branch of ProcessCustomApiResponse, used by
        /// the backoff loop. It assigns the four values unconditionally and rebuilds UrgentCallList
        /// in descending rank order, dropping ranks that do not parse as integers.
        /// </summary>
        private static void ProcessCustomApiJson(string jsonResponse, string apiType)
        {
            try
            {
                if (string.Equals(apiType, "incomingCallType"))
                {
                    var apiResponse = JsonConvert.DeserializeObject<ApiSingleObjectResponse<IncomingCallTypeData>>(jsonResponse);

                    if (apiResponse?.status == "OK" && apiResponse.data != null)
                    {
                        var callTypeData = apiResponse.data;
                        TelephonyApplication.AS = callTypeData.AS;
                        TelephonyApplication.AT = callTypeData.AT;
                        TelephonyApplication.AV = callTypeData.AV;
                        TelephonyApplication.AB = callTypeData.AB;

                    try
                    {
                          // The list is cleared before the AV_list check, so a reply without
                          // AV_list leaves it empty.
                          TelephonyApplication.UrgentCallList.Clear();
                        if (callTypeData.AV_list?.Count > 0)
                            {
                                var sortedList = callTypeData.AV_list
                                    .Where(x => int.TryParse(x.rank, out _)) // filter non-numeric
                                    .OrderByDescending(x => int.Parse(x.rank))
                                    .ToList();

                                TelephonyApplication.UrgentCallList.AddRange(sortedList);
                            
                            }
                    }
                      catch (Exception e)
                    { log.Error("UrgentCallList error",e); }
                    
                      

                    }
                    else
                    {
                        log.Error("Error api:"+apiType+" status:"+apiResponse?.status);
                    }
                    
                }
                else
                {
                    // Any other apiType is only logged along with the raw reply; nothing is
                    // updated.
                    log.Info("Not Working ProcessCustomApiJson with apitype:"+apiType+" with Responsd:"+jsonResponse);
                }
            }
            catch(Exception ex)
            {
                log.Error(string.Format("Exception in ProcessCustomApiJson with apitype:{0} Error:{1}",apiType,ex));
            }
        }



    }
}
