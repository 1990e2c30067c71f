/*
 * Turns SIP presence notifications for one subscribed buddy into either park-slot database updates
 * or a BLF status model for the application. The pjsua2 library calls onBuddyState when the
 * buddy's presence changes. It splits the status text into a keyword and a remote-party string,
 * then takes one of three paths: park events go to DatabaseHelper, offline or unknown buddies are
 * reported as unregistered, and every other status is mapped to a call state. Call, Ring and Talk
 * events also record who is talking to whom in a static map that all instances share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pjsua2xamarin;
using pjsua2xamarin.pjsua2;
using System.Text.RegularExpressions;
using System.Timers;
using log4net.Repository.Hierarchy;
using log4net;
using Newtonsoft.Json;

namespace TaldeLia
{
    public class ActiveBuddy : Buddy
    {
        public String buddyNumber;
        public String buddyType;
        public String buddyName;
        public DSS buddyDSS;
        /// <summary>
        /// The status text is split on its first space, so "Ring 1002" gives currentstatus "Ring"
        /// and remoteparty "1002".
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ActiveBuddy));

        /// <summary>
        /// Holds both directions of each pair, so either number can look up the other. Reads and
        /// writes go through lockObj because every buddy instance shares this map.
        /// </summary>
        private static Dictionary<string, string> lastTalkingMap = new Dictionary<string, string>();
        private static readonly object lockObj = new object();

        public override void onBuddyState()
        {
            try
            {
                BuddyInfo buddyInfo = getInfo();
                string subStateName = buddyInfo.subStateName;
                String subscriberNumber = findbuddyURI(buddyInfo.uri);
                string subscriptionStatus = buddyInfo.presStatus.status.ToString();
                SplitString(buddyInfo.presStatus.statusText.ToString(), out string currentstatus, out string remoteparty);

                // An empty status text returns here, before the offline check below, so no model
                // is sent to updateStatus in that case.
                if (String.IsNullOrEmpty(currentstatus))
                {
                    log.Info("Could not process status of empty restuen string of status for : " + buddyInfo.presStatus.statusText.ToString() + " subscribeUser:" + subscriberNumber);
                    return;
                }

                log.Info("SuscriberUser:" + subscriberNumber + ",State:" + subStateName + ",status:" + subscriptionStatus + ",currentstatus:" + currentstatus
                    + ",remoteparty:" + remoteparty);
                // Park events never reach updateStatus. For "Park-In 701|ParkA|c1", the pipe parts
                // are ["701","ParkA","c1"]: part 1 is passed as the park name, part 0 as the park
                // number and part 2 as the call id.
                if (String.Equals(currentstatus, "Park-In") || String.Equals(currentstatus, "Park-Out"))
                {
                    switch (currentstatus)
                    {
                        case "Park-In":
                            {
                                log.Info("Park-In Adding remoteparty:" + remoteparty);
                                string[] spltparts = SplitSubscribeStatus(remoteparty);
                                if (spltparts.Length > 2)
                                {
                                    addInPark(spltparts[1], spltparts[0], spltparts[2]);
                                }
                                else
                                {
                                    log.Error("Park-In Adding remoteparty:" + remoteparty + " not working");
                                }
                            }
                            break;
                        case "Park-Out":
                            {
                                log.Info("Park-Out Adding remoteparty:" + remoteparty);
                                string[] spltparts = SplitSubscribeStatus(remoteparty);
                                if (spltparts.Length > 2)
                                {
                                    outFromPark(spltparts[0], spltparts[2]);
                                }
                                else
                                {
                                    log.Error("Park-Out Adding remoteparty:" + remoteparty + " not working");
                                }
                            }
                            break;
                    }
                    return;
                }

                BLFDataModel blfDataModel = new BLFDataModel();

                // The presence status is matched by its enum member name as text, so these strings
                // must match the pjsua2 enum names exactly.
                if (String.Equals(subscriptionStatus, "PJSUA_BUDDY_STATUS_OFFLINE") ||
                    String.Equals(subscriptionStatus, "PJSUA_BUDDY_STATUS_UNKNOWN"))
                {
                    blfDataModel.Direction = "";
                    blfDataModel.RegistrationStatus = "unregistered";
                    blfDataModel.CallStatus = "";
                    blfDataModel.RemoteParty = "";
                    blfDataModel.Number = subscriberNumber == null ? "" : subscriberNumber;
                    blfDataModel.ExtensionType = "VOIP";
                    TelephonyApplication.activeBuddy.updateStatus(blfDataModel);
                    return;
                }

                blfDataModel.Number = subscriberNumber;
                // The lower-case comparison makes any "call" keyword the initiator; Ring, Talk,
                // Hold and the rest are all reported as the recipient.
                if (currentstatus.ToLower().Equals("call"))
                {
                    blfDataModel.Direction = "initiator";
                }
                else
                {
                    blfDataModel.Direction = "recipient";
                }
                blfDataModel.ExtensionType = "VOIP";
                blfDataModel.RegistrationStatus = "registered";
                blfDataModel.RemoteParty = remoteparty;

                // This switch is case-sensitive. "On The Phone" still matches in any case because
                // SplitString replaces the matched prefix with this exact spelling. Unknown
                // keywords fall to "Idle".
                switch (currentstatus)
                {
                    case "Call":
                        StoreTalkingPair(subscriberNumber, remoteparty);
                        blfDataModel.CallStatus = "ringing";
                        break;
                    case "Ring":
                        StoreTalkingPair(subscriberNumber, remoteparty);
                        blfDataModel.CallStatus = "ringing";
                        break;
                    case "Talk":
                    case "On The Phone":
                        // Only "Talk" records a talking pair. "On The Phone" sets the same
                        // confirmed state without touching the map.
                        if (String.Equals(currentstatus, "On The Phone"))
                        {
                            blfDataModel.CallStatus = "confirmed";
                        }
                        else
                        {
                            StoreTalkingPair(subscriberNumber, remoteparty);
                            blfDataModel.CallStatus = "confirmed";
                        }
                        break;
                    case "Available":
                        blfDataModel.CallStatus = "Idle";
                        break;
                    case "Hold":
                        blfDataModel.CallStatus = "hold";
                        break;
                    default:
                        blfDataModel.CallStatus = "Idle";
                        break;
                }
                TelephonyApplication.activeBuddy.updateStatus(blfDataModel);

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Exception in onBuddyState Error:{0}", ex));
            }
        }
        /// <summary>
        /// As async void, this returns to onBuddyState at the first await, so the status update
        /// finishes before the database write does. Errors are only logged here; the caller never
        /// sees them.
        /// </summary>
        private async void addInPark(string parkname, string parknum, string callid)
        {
            try
            {
                await DatabaseHelper.Instance.ParkCall(parkname, parknum, callid);
            }
            catch (Exception err)
            {
                log.Error(string.Format("Error in addInPark error:{0} ", err));
            }
        }
        /// <summary>
        /// Works the same way as addInPark: the caller does not wait, and a failure is only logged.
        /// </summary>
        private async void outFromPark(string parknum, string callid)
        {
            try
            {
                await DatabaseHelper.Instance.UnParkCall(parknum, callid);
            }
            catch (Exception err)
            {
                log.Error(string.Format("Error in outFromPark error:{0} ", err));
            }
        }
        /// <summary>
        /// Entries are trimmed after empty ones are dropped, so a whitespace-only segment stays as
        /// "". For example, "701| |c1" becomes ["701","","c1"], which still passes the length check
        /// in onBuddyState.
        /// </summary>
        public static string[] SplitSubscribeStatus(string input)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(input))
                {
                    return Array.Empty<string>();
                }

                return input
                    .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .ToArray();
            }
            catch (Exception ex)
            {
                log.Error("Error splitting string: " + ex.Message);
                return Array.Empty<string>();
            }
        }
        /// <summary>
        /// Splits off a trailing integer. "Park 12 34" becomes ("Park 12","34"), while "Available"
        /// becomes ("Available",""). A final number outside the int range fails TryParse, so the
        /// whole trimmed text is returned.
        /// </summary>
        private static (string, string) SplitStatus(string input)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(input))
                {
                    return ("", "");
                }
                input = input.Trim();
                var parts = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string last = parts[parts.Length - 1];
                if (int.TryParse(last, out int _))
                {
                    return (string.Join(" ", parts.Take(parts.Length - 1)), last);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in SplitStatus :{0} Error:{1}", input, ex));
            }
            return (input, "");
        }

        /// <summary>
        /// Both outputs start as "", so callers get empty strings rather than null on blank input
        /// or on an exception.
        /// </summary>
        public static void SplitString(string input, out string firstPart, out string secondPart)
        {
            firstPart = "";
            secondPart = "";
            try
            {
                if (string.IsNullOrWhiteSpace(input))
                {
                    return;
                }

                string matchPhrase = "On The Phone";
                // The three-word phrase is checked first because the first-space rule below would
                // otherwise cut it to "On".
                if (input.StartsWith(matchPhrase, StringComparison.OrdinalIgnoreCase))
                {
                    firstPart = matchPhrase;
                    secondPart = input.Substring(matchPhrase.Length).Trim();
                }
                else
                {
                    int spaceIndex = input.IndexOf(' ');
                    // The input is not trimmed first. If the text starts with a space, spaceIndex
                    // is 0 and the whole text, including the remote party, becomes firstPart.
                    if (spaceIndex > 0)
                    {
                        firstPart = input.Substring(0, spaceIndex);
                        secondPart = input.Substring(spaceIndex + 1).Trim();
                    }
                    else
                    {
                        firstPart = input;
                        secondPart = "";
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in SplitString :{0} Error:{1}", input, ex));
            }
        }

        /// <summary>
        /// Pulls the digits after "sip:" and an optional "+", so "sip:+1002@host" gives "1002". A
        /// URI without digits there, or a null address (Regex.Match throws, and the error is
        /// logged), gives "".
        /// </summary>
        private string findbuddyURI(String sipAddress)
        {
            string subscriber = "";
            try
            {
                // Pattern: sip:\+? → "sip:" with optional "+"
                // (\d+) → capture group for one or more digits
                string pattern = @"sip:\+?(\d+)";
                Match match = Regex.Match(sipAddress, pattern);

                if (match.Success)
                {
                    subscriber = match.Groups[1].Value; // The captured number
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in findbuddyURI :{0} Error:{1}", sipAddress, ex));
            }
            return subscriber;
        }
        /// <summary>
        /// Later pairs overwrite earlier entries for either number. When caller and receiver are
        /// the same, only one entry is left. A null number makes the Dictionary indexer throw, and
        /// that exception is logged inside the lock.
        /// </summary>
        private static void StoreTalkingPair(string caller, string receiver)
        {
            lock (lockObj)
            {
                try
                {
                    lastTalkingMap[caller] = receiver;  // caller → receiver
                    lastTalkingMap[receiver] = caller;  // receiver → caller
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in finding StoreTalkingPair :{0} vs {1} Error:{2}", caller, receiver, ex));
                }
            }
        }


        /// <summary>
        /// Returns "No recent call" when the number has no entry, and "" when the lookup throws,
        /// for example on a null number.
        /// </summary>
        private static string GetLastTalkingTo(string number)
        {
            lock (lockObj)
            {
                try
                {
                    return lastTalkingMap.TryGetValue(number, out string lastTalkingTo) ? lastTalkingTo : "No recent call";
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in finding GetLastTalkingTo :{0} Error:{1}", number, ex));

                }
                return "";
            }
        }
    }
}
