/*
 * Keeps one shared flag for whether any network is available and tells subscribers when it flips.
 * The system change events and a two-second timer all lead to checkStatus. Under the shared lock,
 * checkStatus compares a fresh reading with the flag and raises only when they differ. Stop clears
 * the started flag first, so callbacks that arrive later do nothing.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using log4net;

namespace pjsua2xamarin
{
    /// <summary>
    /// Watches network availability. Start raises the current status once, then every change
    /// from up to down or back, on a background thread. The system's change events are backed
    /// by a poll, since not every platform raises them. Start while started does nothing.
    /// </summary>
    public class NetworkMonitor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(NetworkMonitor));
        private const int pollMilliseconds = 2000;

        public static readonly NetworkMonitor Instance = new NetworkMonitor();

        public event Action<bool> OnNetworkStatusChanged;

        private readonly object _lock = new object();
        /// <summary>
        /// Volatile so that IsNetworkUp can read it without taking the lock, while every write
        /// happens under _lock; it starts as true, so a reader before Start sees the network as up.
        /// </summary>
        private volatile bool isNetworkUp = true;
        private bool started = false;
        private Timer pollTimer;

        private NetworkMonitor()
        {
        }

        public bool IsNetworkUp
        {
            get { return isNetworkUp; }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (started)
                {
                    log.Info("Network monitor already started");
                    return;
                }
                started = true;
                // If the reading or the subscription throws, the monitor carries on with the timer
                // alone, and the flag keeps whatever value it had.
                try
                {
                    isNetworkUp = NetworkInterface.GetIsNetworkAvailable();
                    log.Info("Network monitor started, network up:" + isNetworkUp);
                    NetworkChange.NetworkAvailabilityChanged += onAvailabilityChanged;
                    NetworkChange.NetworkAddressChanged += onAddressChanged;
                }
                catch (Exception e)
                {
                    log.Error("Error in subscribing network change events, polling only Error:" + e);
                }
                // The first poll comes one period after Start and the rest follow every period on
                // a thread-pool thread, which is why checkStatus takes the lock.
                pollTimer = new Timer(_ => checkStatus(), null, pollMilliseconds, pollMilliseconds);
                // Handlers run while _lock is held, here and in checkStatus, so no status change
                // can slip in between; the lock is re-entrant, so a handler on this thread may
                // call Stop.
                raise(isNetworkUp);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (!started)
                {
                    return;
                }
                // Cleared before unsubscribing, so a timer or event callback already waiting for
                // the lock returns without raising.
                started = false;
                try
                {
                    NetworkChange.NetworkAvailabilityChanged -= onAvailabilityChanged;
                    NetworkChange.NetworkAddressChanged -= onAddressChanged;
                    pollTimer?.Dispose();
                    pollTimer = null;
                    log.Info("Network monitor stopped");
                }
                catch (Exception e)
                {
                    log.Error("Error in stopping network monitor Error:" + e);
                }
            }
        }

        private void onAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            checkStatus();
        }

        private void onAddressChanged(object sender, EventArgs e)
        {
            checkStatus();
        }

        private void checkStatus()
        {
            lock (_lock)
            {
                try
                {
                    if (!started)
                    {
                        return;
                    }
                    bool isUp = NetworkInterface.GetIsNetworkAvailable();
                    // Example: the flag is true and the reading gives false, so the flag becomes
                    // false and false is raised once; later polls that also read false raise
                    // nothing.
                    if (isUp != isNetworkUp)
                    {
                        isNetworkUp = isUp;
                        log.Info("Network status changed, network up:" + isUp);
                        raise(isUp);
                    }
                }
                catch (Exception e)
                {
                    log.Error("Error in checking network status Error:" + e);
                }
            }
        }

        private void raise(bool isUp)
        {
            // Copied to a local so that an unsubscribe racing the null check cannot leave a null,
            // and each handler is called on its own so one that throws does not skip the rest.
            Action<bool> handlers = OnNetworkStatusChanged;
            if (handlers == null)
            {
                return;
            }
            foreach (Action<bool> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(isUp);
                }
                catch (Exception e)
                {
                    log.Error("Error in network status handler Error:" + e);
                }
            }
        }
    }
}
