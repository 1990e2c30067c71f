using System;
using log4net;
using pjsua2xamarin.pjsua2;

namespace pjsua2xamarin
{
    /// <summary>
    /// Receives the SIP stack's log lines (set as its log writer) and writes them to log4net.
    /// </summary>
    public class SIPLog : LogWriter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SIPLog));

        public override void write(LogEntry entry)
        {
            try
            {
                string msg = (entry.msg ?? "").TrimEnd('\r', '\n');
                // Stack levels: 0 fatal, 1 error, 2 warning, 3 info, 4 and above detail.
                if (entry.level <= 1)
                {
                    log.Error(msg);
                }
                else if (entry.level == 2)
                {
                    log.Warn(msg);
                }
                else if (entry.level == 3)
                {
                    log.Info(msg);
                }
                else
                {
                    log.Debug(msg);
                }
            }
            catch (Exception e)
            {
                log.Error("Error in writing SIP log Error:" + e);
            }
        }
    }
}
