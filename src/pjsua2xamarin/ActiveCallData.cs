using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;

namespace pjsua2xamarin
{
    /// <summary>
    /// The call table behind the operator grids: one row per channel (ChannelID 0..maxCalls-1),
    /// written from the SIP thread and read from the grid and UI threads. Every method takes the
    /// same lock, and the queries answer copies of the rows, so a reader never sees a row change
    /// under it. A row holds a call while its CallID is set and its CallState is not "disconnect".
    /// </summary>
    public class ActiveCallData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ActiveCallData));

        private static readonly string[] stringColumns = { "CallID", "CallDirection", "RemotePartyNumber", "RemotePartyName", "CallState", "CallType", "CallEpoch", "Caller", "CallerName", "RingEpoch", "HoldEpoch", "CallStatus", "AnswerEpoch", "hostname" };
        private static readonly string[] boolColumns = { "VideoCall", "Active", "HoldCall", "IsMute" };

        private readonly object _lock = new object();
        private readonly DataTable table = new DataTable("ActiveCalls");
        // Order in which each channel's call started and was last put on hold; epochs are whole
        // seconds, so these break ties between calls that fall in the same second.
        private readonly long[] startOrder;
        private readonly long[] holdOrder;
        private long sequence = 0;

        public ActiveCallData()
        {
            table.Columns.Add("ChannelID", typeof(int));
            foreach (string name in stringColumns)
            {
                table.Columns.Add(name, typeof(string)).DefaultValue = "";
            }
            foreach (string name in boolColumns)
            {
                table.Columns.Add(name, typeof(bool)).DefaultValue = false;
            }

            int rows = TelephonyApplication.maxCalls;
            startOrder = new long[rows];
            holdOrder = new long[rows];
            for (int i = 0; i < rows; i++)
            {
                DataRow row = table.NewRow();
                row["ChannelID"] = i;
                table.Rows.Add(row);
            }
            log.Info("ActiveCallData loaded with channels:" + rows);
        }

        public void UpdateRowById(int channelIndex, Dictionary<string, object> values)
        {
            lock (_lock)
            {
                try
                {
                    if (channelIndex < 0 || channelIndex >= table.Rows.Count)
                    {
                        log.Error("UpdateRowById skipped for channel out of range:" + channelIndex);
                        return;
                    }
                    updateRow(channelIndex, values);
                }
                catch (Exception e)
                {
                    log.Error(string.Format("Error in UpdateRowById for channel:{0} Error:{1}", channelIndex, e));
                }
            }
        }

        public void UpdateRowByCallID(string callId, Dictionary<string, object> values)
        {
            lock (_lock)
            {
                try
                {
                    if (string.IsNullOrEmpty(callId))
                    {
                        return;
                    }
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        if (string.Equals((string)table.Rows[i]["CallID"], callId))
                        {
                            updateRow(i, values);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error(string.Format("Error in UpdateRowByCallID for callid:{0} Error:{1}", callId, e));
                }
            }
        }

        public string GetCallIDFromChannelID(int channelIndex)
        {
            lock (_lock)
            {
                if (channelIndex < 0 || channelIndex >= table.Rows.Count)
                {
                    return "";
                }
                return (string)table.Rows[channelIndex]["CallID"];
            }
        }

        public string GetCallStateOfCallID(string callId)
        {
            lock (_lock)
            {
                DataRow row = table.Rows.Cast<DataRow>().FirstOrDefault(r => !string.IsNullOrEmpty(callId) && string.Equals((string)r["CallID"], callId));
                return row == null ? "" : (string)row["CallState"];
            }
        }

        public int GetCallCount()
        {
            lock (_lock)
            {
                return table.Rows.Cast<DataRow>().Count(isLive);
            }
        }

        /// <summary>The row of that call in any state, for its CDR.</summary>
        public DataRow[] getOperatorsCallsData(string callId)
        {
            return query(r => !string.IsNullOrEmpty(callId) && string.Equals((string)r["CallID"], callId), byChannel);
        }

        /// <summary>The calls, in any state, that came through the given server.</summary>
        public DataRow[] gethostNameCalls(string host)
        {
            return query(r => !string.IsNullOrEmpty((string)r["CallID"]) && string.Equals((string)r["hostname"], host), byChannel);
        }

        /// <summary>Incoming calls not yet answered (Receiving, Ringing), longest waiting first.</summary>
        public DataRow[] getRinginCallsData()
        {
            return query(isIncomingRinging, byStart);
        }

        /// <summary>Every other call (outgoing, connecting, talking, held, conference), in the order they started.</summary>
        public DataRow[] getActiveCallsData()
        {
            return query(r => isLive(r) && !isIncomingRinging(r), byStart);
        }

        /// <summary>Live calls not on hold, talking or outgoing, most recent first.</summary>
        public DataRow[] getTalkingCallsData()
        {
            return query(isTalkingOrOutgoing, byStartDescending);
        }

        /// <summary>Answered calls that are talking and not on hold, most recently answered first.</summary>
        public DataRow[] getActualTalkingCall()
        {
            return query(r => isLive(r) && Equals(r["CallState"], "Talking") && !Equals(r["CallStatus"], "Hold"), byAnswerDescending);
        }

        /// <summary>Calls on hold, the most recently held first.</summary>
        public DataRow[] getHoldCallsData()
        {
            return query(r => isLive(r) && Equals(r["CallStatus"], "Hold"), byHoldDescending);
        }

        /// <summary>The last call not on hold (talking or outgoing), to be joined with the held one.</summary>
        public DataRow[] getAttendantTransferCall()
        {
            return query(isTalkingOrOutgoing, byStartDescending);
        }

        /// <summary>Calls bridged in the local conference, in the order they started.</summary>
        public DataRow[] getConferenceCallsData()
        {
            return query(isConference, byStart);
        }

        /// <summary>The other legs of the conference the given call is in.</summary>
        public DataRow[] getSelectedConferenceCallsData(string callId)
        {
            return query(r => isConference(r) && !string.Equals((string)r["CallID"], callId), byStart);
        }

        /// <summary>Every call but the incoming ones still ringing.</summary>
        public DataRow[] getAllCallExceptRinging()
        {
            return query(r => isLive(r) && !isIncomingRinging(r), byStart);
        }

        /// <summary>Ringing incoming calls of one queue type, longest waiting first.</summary>
        public DataRow[] getAcdCalls(string type)
        {
            return query(r => isIncomingRinging(r) && string.Equals((string)r["CallType"], type), byStart);
        }

        /// <summary>
        /// Ringing incoming calls in the order to answer them: the urgent AV queue first, then the
        /// rest, each longest waiting first.
        /// </summary>
        public DataRow[] getFilteredSortedRowsQueueCallsData()
        {
            return query(isIncomingRinging, (a, b) =>
            {
                int urgent = (Equals(b["CallType"], "AV") ? 1 : 0) - (Equals(a["CallType"], "AV") ? 1 : 0);
                return urgent != 0 ? urgent : byStart(a, b);
            });
        }

        #region Private helpers

        private void updateRow(int index, Dictionary<string, object> values)
        {
            DataRow row = table.Rows[index];
            string oldCallId = (string)row["CallID"];
            foreach (KeyValuePair<string, object> pair in values)
            {
                if (!table.Columns.Contains(pair.Key) || pair.Key == "ChannelID")
                {
                    log.Error("ActiveCallData has no column:" + pair.Key);
                    continue;
                }
                if (table.Columns[pair.Key].DataType == typeof(string))
                {
                    row[pair.Key] = pair.Value == null ? "" : Convert.ToString(pair.Value);
                }
                else
                {
                    row[pair.Key] = pair.Value != null && Convert.ToBoolean(pair.Value);
                }
            }

            string callId = (string)row["CallID"];
            if (!string.IsNullOrEmpty(callId) && !string.Equals(callId, oldCallId))
            {
                startOrder[index] = ++sequence;
                holdOrder[index] = 0;
            }
            if (values.ContainsKey("HoldEpoch") && epoch(row, "HoldEpoch") > 0)
            {
                holdOrder[index] = ++sequence;
            }
        }

        private DataRow[] query(Func<DataRow, bool> filter, Comparison<DataRow> order)
        {
            lock (_lock)
            {
                try
                {
                    List<DataRow> rows = table.Rows.Cast<DataRow>().Where(filter).ToList();
                    // List.Sort is not stable, so the channel decides between rows that compare equal.
                    rows.Sort((a, b) =>
                    {
                        int result = order(a, b);
                        return result != 0 ? result : byChannel(a, b);
                    });

                    DataTable copy = table.Clone();
                    foreach (DataRow row in rows)
                    {
                        copy.ImportRow(row);
                    }
                    foreach (DataRow row in copy.Rows)
                    {
                        // A call rings from the moment it starts until a 180/183 stamps RingEpoch,
                        // and the grids parse RingEpoch as a number.
                        if (string.IsNullOrEmpty((string)row["RingEpoch"]))
                        {
                            row["RingEpoch"] = string.IsNullOrEmpty((string)row["CallEpoch"]) ? "0" : row["CallEpoch"];
                        }
                    }
                    return copy.Rows.Cast<DataRow>().ToArray();
                }
                catch (Exception e)
                {
                    log.Error("Error in querying ActiveCallData Error:" + e);
                    return new DataRow[0];
                }
            }
        }

        private static bool isLive(DataRow r)
        {
            return !string.IsNullOrEmpty((string)r["CallID"]) && !Equals(r["CallState"], "disconnect");
        }

        private static bool isIncomingRinging(DataRow r)
        {
            return isLive(r) && Equals(r["CallDirection"], "IN") && (Equals(r["CallState"], "Receiving") || Equals(r["CallState"], "Ringing"));
        }

        private static bool isTalkingOrOutgoing(DataRow r)
        {
            return isLive(r) && !isIncomingRinging(r) && !Equals(r["CallStatus"], "Hold");
        }

        private static bool isConference(DataRow r)
        {
            return isLive(r) && Equals(r["CallState"], "Conference");
        }

        private static long epoch(DataRow r, string column)
        {
            long value;
            return long.TryParse((string)r[column], out value) ? value : 0;
        }

        private static int byChannel(DataRow a, DataRow b)
        {
            return ((int)a["ChannelID"]).CompareTo((int)b["ChannelID"]);
        }

        private int byStart(DataRow a, DataRow b)
        {
            return startOrder[(int)a["ChannelID"]].CompareTo(startOrder[(int)b["ChannelID"]]);
        }

        private int byStartDescending(DataRow a, DataRow b)
        {
            return byStart(b, a);
        }

        private int byAnswerDescending(DataRow a, DataRow b)
        {
            int result = epoch(b, "AnswerEpoch").CompareTo(epoch(a, "AnswerEpoch"));
            return result != 0 ? result : byStart(b, a);
        }

        private int byHoldDescending(DataRow a, DataRow b)
        {
            return holdOrder[(int)b["ChannelID"]].CompareTo(holdOrder[(int)a["ChannelID"]]);
        }

        #endregion
    }
}
