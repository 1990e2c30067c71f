// Stands in for pjsua2's Endpoint (library life cycle, UDP transport, event pump, codecs, audio device manager)
// and its LogWriter/LogEntry, which receive the stack's log lines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace pjsua2xamarin.pjsua2
{
    public class LogEntry : IDisposable
    {
        public int level { get; set; }
        public string msg { get; set; } = "";
        public long threadId { get; set; }
        public string threadName { get; set; } = "";
        public virtual void Dispose() { }
    }

    public class LogWriter : IDisposable
    {
        public virtual void write(LogEntry entry) { }
        public virtual void Dispose() { }
    }

    public class Endpoint : IDisposable
    {
        // The codecs of the media library, with their priorities (0 disables one); the PBX has no SDP to offer them in.
        private readonly List<string> audioCodecs = new List<string> { "PCMU/8000/1", "PCMA/8000/1", "G722/16000/1", "GSM/8000/1", "speex/8000/1", "iLBC/8000/1", "opus/48000/2" };
        private readonly List<string> videoCodecs = new List<string> { "H264/97", "VP8/100" };
        private readonly Dictionary<string, byte> priorities = new Dictionary<string, byte>();
        private readonly Dictionary<string, MediaFormatVideo> videoFormats = new Dictionary<string, MediaFormatVideo>();
        private readonly AudDevManager devManager = new AudDevManager();

        public Endpoint()
        {
            foreach (var id in audioCodecs.Concat(videoCodecs)) priorities[id] = 128;
            foreach (var id in videoCodecs) videoFormats[id] = new MediaFormatVideo();
        }

        public void libCreate()
        {
            lock (Sip.Sync)
            {
                if (Sip.Stage != 0) throw Sip.Error("pjsua_create()", "PJ_EINVALIDOP");
                Sip.Stage = 1;
            }
        }

        public void libInit(EpConfig prmEpConfig)
        {
            lock (Sip.Sync)
            {
                if (Sip.Stage != 1) throw Sip.Error("pjsua_init()", "PJ_EINVALIDOP");
                Sip.Writer = prmEpConfig.logConfig.writer;
                Sip.Slots = new CallSession[Math.Max(1, (int)prmEpConfig.uaConfig.maxCalls)];
                Sip.Stage = 2;
                Sip.Log(3, $"pjsua initialised: {Sip.Slots.Length} calls at most");
            }
        }

        public int transportCreate(pjsip_transport_type_e type, TransportConfig cfg)
        {
            return Sip.Bind(type, cfg.port);
        }

        public void libStart()
        {
            Sip.Start();
        }

        /// <summary>Delivers the callbacks that arrived, in arrival order, on this thread; waits up to msec for one.</summary>
        public int libHandleEvents(uint msec)
        {
            return Sip.HandleEvents(msec);
        }

        /// <summary>Any thread may call in, so every thread counts as registered.</summary>
        public bool libIsThreadRegistered()
        {
            // pjsua2 returns false for a thread not yet registered with PJLIB, but this stub
            // always returns true.
            return true;
        }

        /// <summary>
        /// pjsua2 registers the calling thread with PJLIB here, but this stub does nothing.
        /// </summary>
        public void libRegisterThread(string name) { }

        public CodecInfoVector2 codecEnum2()
        {
            return Enumerate(audioCodecs);
        }

        public CodecInfoVector2 videoCodecEnum2()
        {
            return Enumerate(videoCodecs);
        }

        public void codecSetPriority(string codec_id, byte priority)
        {
            SetPriority(audioCodecs, codec_id, priority, "pjsua_codec_set_priority()");
        }

        public void videoCodecSetPriority(string codec_id, byte priority)
        {
            SetPriority(videoCodecs, codec_id, priority, "pjsua_vid_codec_set_priority()");
        }

        public VidCodecParam getVideoCodecParam(string codec_id)
        {
            lock (Sip.Sync)
            {
                var id = Find(videoCodecs, codec_id, "pjsua_vid_codec_get_param()").First();
                var param = new VidCodecParam();
                param.encFmt.width = videoFormats[id].width;
                param.encFmt.height = videoFormats[id].height;
                return param;
            }
        }

        public void setVideoCodecParam(string codec_id, VidCodecParam param)
        {
            lock (Sip.Sync)
            {
                foreach (var id in Find(videoCodecs, codec_id, "pjsua_vid_codec_set_param()"))
                {
                    videoFormats[id].width = param.encFmt.width;
                    videoFormats[id].height = param.encFmt.height;
                }
            }
        }

        public AudDevManager audDevManager()
        {
            return devManager;
        }

        /// <summary>Ends every call; each then reports DISCONNECTED.</summary>
        public void hangupAllCalls()
        {
            lock (Sip.Sync)
            {
                foreach (var call in Sip.Slots.Where(c => c != null)) call.Hangup(0, null);
            }
        }

        public void libDestroy()
        {
            Sip.Destroy();
        }

        public virtual void Dispose()
        {
            if (Sip.Stage != 0) libDestroy();
        }

        private CodecInfoVector2 Enumerate(List<string> ids)
        {
            var list = new CodecInfoVector2();
            // Each CodecInfo carries only the id, while pjsua2 also fills in its description and
            // current priority, so a priority set earlier cannot be read back through this
            // enumeration.
            lock (Sip.Sync) list.AddRange(ids.Select(id => new CodecInfo { codecId = id }));
            return list;
        }

        private void SetPriority(List<string> ids, string codecId, byte priority, string title)
        {
            lock (Sip.Sync)
            {
                foreach (var id in Find(ids, codecId, title)) priorities[id] = priority;
            }
        }

        /// <summary>As in PJSIP, a codec id matches every codec it is the start of ("PCMU" matches "PCMU/8000/1").</summary>
        private static List<string> Find(List<string> ids, string codecId, string title)
        {
            var found = ids.Where(id => id.StartsWith(codecId ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
            if (string.IsNullOrEmpty(codecId) || found.Count == 0) throw Sip.Error(title, "PJ_ENOTFOUND");
            return found;
        }
    }
}
