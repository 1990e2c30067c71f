// Stands in for pjsua2's Account and what it reports: registration with the PBX of shared/pbx-protocol.md
// (REGISTER, refresh before expiry, unregister on shutdown) and the INVITEs the PBX sends to the account.
using System;
using System.Linq;
using System.Net;

namespace pjsua2xamarin.pjsua2
{
    /// <summary>
    /// Only regIsActive exists here, while pjsua2's AccountInfo also carries the account id, URI,
    /// registration status code and text, expiry and online status.
    /// </summary>
    public class AccountInfo : IDisposable
    {
        public bool regIsActive { get; set; }
        public virtual void Dispose() { }
    }

    /// <summary>
    /// Only the status code is filled in, while pjsua2's parameter also carries the reason text,
    /// the received message and the granted expiry.
    /// </summary>
    public class OnRegStateParam : IDisposable
    {
        public pjsip_status_code code { get; set; }
        public virtual void Dispose() { }
    }

    public class OnIncomingCallParam : IDisposable
    {
        public int callId { get; set; } = -1;
        public SipRxData rdata { get; set; } = new SipRxData();
        public virtual void Dispose() { }
    }

    /// <summary>A received message: wholeMsg is its whole text, headers included.</summary>
    public class SipRxData : IDisposable
    {
        public string wholeMsg { get; set; } = "";
        public virtual void Dispose() { }
    }

    public class Account : IDisposable
    {
        internal string IdUri = "", User = "", Proxy = "", Contact = "";
        internal bool Created;
        private string registrar = "", authUser = "", password = "", configKey = "";
        private uint expires, refreshDelay;
        private IPEndPoint server;
        private readonly string regCallId = Sip.NewCallId();
        private int regCSeq;
        private string regTsx;
        private bool regActive;
        private DateTime refreshAt = DateTime.MaxValue;

        public virtual void onRegState(OnRegStateParam prm) { }

        public virtual void onIncomingCall(OnIncomingCallParam prm) { }

        public void create(AccountConfig cfg)
        {
            lock (Sip.Sync)
            {
                if (Created) throw Sip.Error("pjsua_acc_add()", "PJ_EEXISTS");
                if (!Sip.HasTransport) throw Sip.Error("pjsua_acc_add()", "PJ_EINVALIDOP");
                Apply(cfg);
                Created = true;
                Sip.Accounts.Add(this);
                Register(expires);
            }
        }

        /// <summary>As in PJSIP, a config that changed nothing starts no new registration.</summary>
        public void modify(AccountConfig cfg)
        {
            lock (Sip.Sync)
            {
                if (!Created) throw Sip.Error("pjsua_acc_modify()", "PJ_EINVALIDOP");
                if (Key(cfg) == configKey) return;
                Apply(cfg);
                Register(expires);
            }
        }

        public void setRegistration(bool renew)
        {
            lock (Sip.Sync)
            {
                if (!Created) throw Sip.Error("pjsua_acc_set_registration()", "PJ_EINVALIDOP");
                Register(renew ? expires : 0);
            }
        }

        public AccountInfo getInfo()
        {
            var info = Sip.InfoInCallback<AccountInfo>(this);
            if (info != null) return info;
            lock (Sip.Sync) return new AccountInfo { regIsActive = regActive };
        }

        /// <summary>Unregisters; the account reports nothing afterwards.</summary>
        public void shutdown()
        {
            lock (Sip.Sync)
            {
                if (!Created) return;
                Created = false;
                Sip.Accounts.Remove(this);
                if (regActive || regTsx != null) Register(0);
                regActive = false;
            }
        }

        public virtual void Dispose()
        {
            shutdown();
        }

        private static string Key(AccountConfig cfg)
        {
            return string.Join("|", cfg.idUri, cfg.regConfig.registrarUri, cfg.regConfig.timeoutSec, cfg.regConfig.delayBeforeRefreshSec,
                string.Join(",", cfg.sipConfig.proxies), string.Join(",", cfg.sipConfig.authCreds.Select(c => c.UserName + " " + c.Data)));
        }

        private void Apply(AccountConfig cfg)
        {
            IdUri = cfg.idUri ?? "";
            User = Sip.UserOf(IdUri);
            registrar = cfg.regConfig.registrarUri ?? "";
            Proxy = cfg.sipConfig.proxies.FirstOrDefault() ?? "";
            var cred = cfg.sipConfig.authCreds.FirstOrDefault();
            authUser = cred?.UserName ?? "";
            password = cred?.Data ?? "";
            expires = cfg.regConfig.timeoutSec;
            refreshDelay = cfg.regConfig.delayBeforeRefreshSec;
            server = Sip.Resolve(Proxy.Length > 0 ? Proxy : registrar.Length > 0 ? registrar : IdUri);
            Contact = $"<sip:{User}@{Sip.LocalAddress(server)}:{Sip.Port}>";
            configKey = Key(cfg);
        }

        /// <summary>REGISTER (Expires 0 unregisters); an account without registrar does not register, as in PJSIP.</summary>
        private void Register(uint seconds)
        {
            if (registrar.Length == 0) return;
            Sip.Cancel(regTsx);
            refreshAt = DateTime.MaxValue;
            // The user name and password go out in clear with every REGISTER, while PJSIP sends no
            // credentials until the server challenges with 401 or 407 and then answers with a
            // digest.
            var m = SipMessage.Request("REGISTER", Sip.UriOf(registrar))
                .Add("Call-ID", regCallId)
                .Add("CSeq", $"{++regCSeq} REGISTER")
                .Add("From", $"<{IdUri}>")
                .Add("To", $"<{IdUri}>")
                .Add("Contact", Contact)
                .Add("Authorization", $"{authUser} {password}")
                .Add("Expires", seconds);
            regTsx = Sip.SendRequest(m, server, r => Registered(r.Code, seconds, r["Expires"]), () => Registered(408, seconds, ""));
        }

        private void Registered(int code, uint seconds, string grantedExpires)
        {
            if (code < 200) return;
            regTsx = null;
            if (!Created) return;
            regActive = code / 100 == 2 && seconds > 0;
            if (regActive)
            {
                uint granted = uint.TryParse(grantedExpires, out var g) && g > 0 ? g : seconds;
                refreshAt = DateTime.UtcNow.AddSeconds(granted > refreshDelay ? granted - refreshDelay : Math.Max(1, granted / 2));
            }
            Sip.Log(3, $"Registration of {IdUri}: {code} {SipMessage.ReasonOf(code)}, " + (regActive ? "registered" : "not registered"));
            var prm = new OnRegStateParam { code = (pjsip_status_code)code };
            Sip.Post(this, new AccountInfo { regIsActive = regActive }, () =>
            {
                if (Created) onRegState(prm);
            });
        }

        /// <summary>Registers again shortly before the registration expires (called by the library's timer).</summary>
        internal void Refresh(DateTime now)
        {
            if (Created && regActive && regTsx == null && now >= refreshAt) Register(expires);
        }
    }
}
