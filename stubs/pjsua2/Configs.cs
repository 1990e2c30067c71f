// Stands in for the configuration and parameter classes of the pjsua2 C# binding: plain classes whose nested
// objects are never null and whose strings start as "", with the PJSIP defaults the program relies on.
using System;
using System.Collections.Generic;

namespace pjsua2xamarin.pjsua2
{
    public class StringVector : List<string>, IDisposable
    {
        public virtual void Dispose() { }
    }

    public class EpConfig : IDisposable
    {
        public UaConfig uaConfig { get; set; } = new UaConfig();
        public LogConfig logConfig { get; set; } = new LogConfig();
        public MediaConfig medConfig { get; set; } = new MediaConfig();
        /// <summary>
        /// Dispose frees nothing here, unlike the SWIG-generated pjsua2 classes, whose Dispose
        /// deletes the native object; the same holds for every Dispose in these stubs.
        /// </summary>
        public virtual void Dispose() { }
    }

    public class UaConfig : IDisposable
    {
        public uint threadCnt { get; set; } = 1;
        public bool enableUpnp { get; set; }
        public StringVector stunServer { get; set; } = new StringVector();
        public uint maxCalls { get; set; } = 4;
        public virtual void Dispose() { }
    }

    public class LogConfig : IDisposable
    {
        public LogWriter writer { get; set; }
        public virtual void Dispose() { }
    }

    public class MediaConfig : IDisposable
    {
        public uint ecOptions { get; set; }
        public uint ecTailLen { get; set; } = 200;
        public bool noVad { get; set; }
        public virtual void Dispose() { }
    }

    public class TransportConfig : IDisposable
    {
        public uint port { get; set; }
        public virtual void Dispose() { }
    }

    public class CodecInfo : IDisposable
    {
        public string codecId { get; set; } = "";
        public virtual void Dispose() { }
    }

    public class CodecInfoVector2 : List<CodecInfo>, IDisposable
    {
        public virtual void Dispose() { }
    }

    public class VidCodecParam : IDisposable
    {
        public MediaFormatVideo encFmt { get; set; } = new MediaFormatVideo();
        public virtual void Dispose() { }
    }

    public class MediaFormatVideo : IDisposable
    {
        public uint width { get; set; } = 352;
        public uint height { get; set; } = 288;
        public virtual void Dispose() { }
    }

    public class AccountConfig : IDisposable
    {
        public string idUri { get; set; } = "";
        public AccountRegConfig regConfig { get; set; } = new AccountRegConfig();
        public AccountSipConfig sipConfig { get; set; } = new AccountSipConfig();
        public AccountNatConfig natConfig { get; set; } = new AccountNatConfig();
        public AccountMediaConfig mediaConfig { get; set; } = new AccountMediaConfig();
        public AccountVideoConfig videoConfig { get; set; } = new AccountVideoConfig();
        public virtual void Dispose() { }
    }

    public class AccountRegConfig : IDisposable
    {
        public string registrarUri { get; set; } = "";
        public bool dropCallsOnFail { get; set; }
        public uint firstRetryIntervalSec { get; set; }
        public uint delayBeforeRefreshSec { get; set; } = 5;
        public uint randomRetryIntervalSec { get; set; } = 10;
        public uint timeoutSec { get; set; } = 300;
        public uint retryIntervalSec { get; set; } = 300;
        public virtual void Dispose() { }
    }

    public class AccountSipConfig : IDisposable
    {
        public AuthCredInfoVector authCreds { get; set; } = new AuthCredInfoVector();
        public StringVector proxies { get; set; } = new StringVector();
        public virtual void Dispose() { }
    }

    public class AuthCredInfo : IDisposable
    {
        // Scheme, realm and data type do not matter to the stand-in PBX, which takes the user and password as given.
        internal readonly string UserName, Data;

        /// <summary>
        /// pjsua2's AuthCredInfo keeps scheme, realm, username, dataType and data as public
        /// properties, but this stub keeps only the user name and the data, in internal fields.
        /// </summary>
        public AuthCredInfo(string scheme, string realm, string userName, int dataType, string data)
        {
            UserName = userName ?? "";
            Data = data ?? "";
        }

        public virtual void Dispose() { }
    }

    public class AuthCredInfoVector : List<AuthCredInfo>, IDisposable
    {
        public virtual void Dispose() { }
    }

    public class AccountNatConfig : IDisposable
    {
        public bool iceEnabled { get; set; }
        public virtual void Dispose() { }
    }

    public class AccountMediaConfig : IDisposable
    {
        public pjmedia_srtp_use srtpUse { get; set; }
        public int srtpSecureSignaling { get; set; } = 1;
        public virtual void Dispose() { }
    }

    public class AccountVideoConfig : IDisposable
    {
        public bool autoShowIncoming { get; set; }
        public bool autoTransmitOutgoing { get; set; }
        public virtual void Dispose() { }
    }

    public class CallOpParam : IDisposable
    {
        public pjsip_status_code statusCode { get; set; }
        public CallSetting opt { get; set; } = new CallSetting();
        public SipTxOption txOption { get; set; } = new SipTxOption();

        public CallOpParam() { }

        /// <summary>With true the call setting holds the library defaults (one audio and one video stream).</summary>
        public CallOpParam(bool useDefaultCallSetting)
        {
            if (useDefaultCallSetting)
            {
                opt.audioCount = 1;
                opt.videoCount = 1;
                opt.reqKeyframeMethod = 1;
            }
        }

        public virtual void Dispose() { }
    }

    /// <summary>All zero means "no override": the call keeps one audio stream and the video it already has.</summary>
    public class CallSetting : IDisposable
    {
        public uint audioCount { get; set; }
        public uint videoCount { get; set; }
        public uint reqKeyframeMethod { get; set; }
        public uint flag { get; set; }
        public virtual void Dispose() { }

        internal bool IsEmpty => audioCount == 0 && videoCount == 0 && reqKeyframeMethod == 0 && flag == 0;
    }

    public class SipTxOption : IDisposable
    {
        public SipHeaderVector headers { get; set; } = new SipHeaderVector();
        public virtual void Dispose() { }
    }

    public class SipHeader : IDisposable
    {
        public string hName { get; set; } = "";
        public string hValue { get; set; } = "";
        public virtual void Dispose() { }
    }

    public class SipHeaderVector : List<SipHeader>, IDisposable
    {
        public virtual void Dispose() { }
    }

    public class BuddyConfig : IDisposable
    {
        public string uri { get; set; } = "";
        public bool subscribe { get; set; }
        public virtual void Dispose() { }
    }
}
