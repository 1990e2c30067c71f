using System.Collections.Concurrent;
using log4net;
using TaldeLia;

namespace pjsua2xamarin
{
    /// <summary>
    /// The live calls by their SIP Call-ID, shared by the SIP thread and the UI.
    /// </summary>
    public class ActiveCallManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ActiveCallManager));

        public static readonly ActiveCallManager Instance = new ActiveCallManager();

        private readonly ConcurrentDictionary<string, ActiveCall> calls = new ConcurrentDictionary<string, ActiveCall>();

        private ActiveCallManager()
        {
        }

        public void AddCall(string callId, ActiveCall call)
        {
            if (string.IsNullOrEmpty(callId) || call == null)
            {
                log.Error("AddCall skipped for callid:" + callId);
                return;
            }
            calls[callId] = call;
        }

        public void RemoveCall(string callId)
        {
            ActiveCall removed;
            if (!string.IsNullOrEmpty(callId))
            {
                calls.TryRemove(callId, out removed);
            }
        }

        /// <summary>The call with that Call-ID, or null when it is not (or no longer) known.</summary>
        public ActiveCall GetCall(string callId)
        {
            ActiveCall call;
            if (!string.IsNullOrEmpty(callId) && calls.TryGetValue(callId, out call))
            {
                return call;
            }
            return null;
        }
    }
}
