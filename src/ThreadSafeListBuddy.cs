/*
 * Keeps the ActiveBuddy list behind one lock, along with a comma-separated string of the buddies'
 * numbers that is rebuilt whenever a buddy is added or removed. Readers receive copies of the list
 * or of the string. Removal also unsubscribes presence and disposes the buddy. updateStatus
 * applies incoming BLF data to the first buddy with the matching number, subject to a rule that
 * protects a call in the confirmed state from being overwritten.
 */
using pjsua2xamarin.pjsua2;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace TaldeLia
{
    public class ThreadSafeListBuddy<T>
    {
        /// <summary>
        /// All access goes through _lockbuddy; outside code receives only copies from GetItems.
        /// </summary>
        private List<ActiveBuddy> _listbuddy = new List<ActiveBuddy>();
        private readonly object _lockbuddy = new object();

        /// <summary>
        /// Always rebuilt inside the lock. For buddies 100 and 200 it reads 100,200, and it is
        /// empty when there are none.
        /// </summary>
        private string buddies = "";

        /// <summary>
        /// Duplicates are not checked, so the same number can appear twice in both the list and the
        /// string.
        /// </summary>
        public void Add(ActiveBuddy item)
        {
            lock (_lockbuddy)
            {
                _listbuddy.Add(item);
                buddies = "";
                _listbuddy.ForEach(buddy =>
                {
                    if (!string.IsNullOrEmpty(buddies))
                    {
                        buddies += ",";
                    }
                    buddies += buddy.buddyNumber;
                });
            }
        }

        /// <summary>
        /// Only the first buddy with this number is removed. Unknown numbers change nothing, and
        /// the string is rebuilt only when a buddy was removed.
        /// </summary>
        public void RemoveBuddy(string buddyNumber)
        {
            lock (_lockbuddy)
            {
                ActiveBuddy buddyToRemove = _listbuddy.FirstOrDefault(buddy => buddy.buddyNumber == buddyNumber);
                if (buddyToRemove != null)
                {
                    _listbuddy.Remove(buddyToRemove);
                    Remove(buddyToRemove);
                    buddies = string.Join(",",_listbuddy.Select(buddy => buddy.buddyNumber));
                }
            }
        }
        /// <summary>
        /// The lock is already held when this is called from RemoveBuddy. Monitor locks are
        /// reentrant on the same thread, so taking it again does not block.
        /// </summary>
        private void Remove(ActiveBuddy removeBuddy)
        {
            lock (_lockbuddy)
            {
                try
                {
                    removeBuddy.subscribePresence(false);
                    removeBuddy.Dispose();
                    removeBuddy = null;
                }
                catch (Exception e)
                {
                    log.Error(string.Format("Error in Removebuddyex Error:{0}", e));
                }
                finally
                {
                    // Still set when the unsubscribe threw: the buddy is released all the same.
                    removeBuddy?.Dispose();
                }
            }
        }

        /// <summary>
        /// This is a shallow copy. Callers can iterate it freely, but the ActiveBuddy objects are
        /// the same instances that the list holds.
        /// </summary>
        public List<ActiveBuddy> GetItems()
        {
            lock (_lockbuddy)
            {
                return new List<ActiveBuddy>(_listbuddy);
            }
        }

        public string getBuddies()
        {
            lock (_lockbuddy)
            {
                return new string(buddies.ToCharArray());
            }
        }

        private static readonly ILog log = LogManager.GetLogger("ThreadSafeListBuddy");
        /// <summary>
        /// Only the first matching buddy whose update passes the rule below is changed, because the
        /// loop breaks there. A rejected update lets the loop try any further buddy with the same
        /// number. A null RegistrationStatus throws and is logged.
        /// </summary>
        public void updateStatus(BLFDataModel dss)
        {
            try
            {
                lock (_lockbuddy)
                {
                    foreach (var buddy in _listbuddy)
                    {
                        if (dss.Number != null && dss.Number.Equals(buddy.buddyNumber))
                        {
                            // A registered buddy (any case) shows its call status, and any other
                            // buddy shows its registration status. The remote party is kept only
                            // when that state is non-empty.
                            var State = (dss.RegistrationStatus.ToLower().Equals("registered") ? dss.CallStatus : dss.RegistrationStatus);
                            var CallMate = string.IsNullOrEmpty(State) ? "" : dss.RemoteParty;
                            var direction = (dss.Direction);
                            var currentState = buddy.buddyDSS.DSSStatus;
                            var currentMate = buddy.buddyDSS.DSSTalkingTo;
                            var currentDirection = buddy.buddyDSS.DSSDirection;

                            log.Info("For Buddy:" + dss.Number + " PreviousState:" + currentMate + ":" + currentState + ":" + currentDirection + " CurrentState:" + State + ":" + CallMate + ":" + direction);
                            // Updates need all four values non-null. A buddy not in the confirmed
                            // state accepts any update. A confirmed buddy accepts only Idle or
                            // unregistered from the same remote party or with no party. For
                            // example, if it is confirmed with 300, Idle from 400 is ignored but
                            // Idle from 300 is applied. All comparisons are case-sensitive.
                            if (currentState != null && State != null && currentMate != null && CallMate != null)
                            {
                                // if below arrived when callmate is not in confirmed state
                                if (!(currentState.Equals("confirmed")) || (currentState.Equals("confirmed") && (State.Equals("Idle") || State.Equals("unregistered")) && (currentMate.Equals(CallMate) || CallMate.Equals(""))))
                                {
                                    buddy.buddyDSS.DSSStatus = State;
                                    buddy.buddyDSS.DSSDirection = direction;
                                    // Idle clears the talking-to field, so the party is shown only
                                    // while a state other than Idle holds.
                                    if(State.Equals("Idle"))
                                    {
                                        buddy.buddyDSS.DSSTalkingTo = "";
                                    }
                                    else
                                    {
                                        buddy.buddyDSS.DSSTalkingTo = CallMate;
                                    }

                                    // Called after all three fields are set, so the refresh it
                                    // triggers sees the complete new state.
                                    buddy.buddyDSS.Invalidate();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error in updateBLFStatus Error:{0}", e));
            }
        }
    }
}
