/*
 * Holds the DashBoard form's shared static state: a logger, a scroll panel, playback, mute and
 * button-pressed flags, column and font sizes, a transfer number and hold-call count. Two queues
 * of actions, each paired with an auto-reset event, let work for the GUI and for the grid be
 * posted and signalled separately. A reload click handler reloads contacts and refreshes the views
 * that show them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using log4net;


namespace TaldeLia
{


    public partial class DashBoard : System.Windows.Forms.Form
    {
        /// <summary>
        /// DashBoard logger
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(DashBoard));

        public static System.Windows.Forms.Panel scrollPanel = new System.Windows.Forms.Panel();
        private static bool IsPlaying = false;
        private static bool IsMute = false;

        /// <summary>
        /// Volatile, so threads read the latest written value without a lock.
        /// </summary>
        private static volatile bool activeCallExist = true;
        /// <summary>
        /// Starts unsignaled; each Set releases one waiting thread, then the event resets itself.
        /// </summary>
        private static AutoResetEvent guiUpdateAvailable = new AutoResetEvent(false);
        private static AutoResetEvent gridUpdateAvailable = new AutoResetEvent(false);
        private static ConcurrentQueue<Action> guiTaskQueue = new ConcurrentQueue<Action>();
        private static ConcurrentQueue<Action> gridTaskQueue = new ConcurrentQueue<Action>();
        private static volatile bool running = true;

        private static int activeCallColumnHeight = 25;
        private static int activeCallFontHeight = 15;

        public static string transferNumber = null;
        public static volatile int HoldCallCount = 0;

        public static bool isStartCallPressed = false;
        public static bool isBreakPausePressed = false;
        public static bool isManualDialPressed = false;
        public static bool isbtn3partyconfPressed = false;
        public static bool isToggleFieldHandle = false;

        /// <summary>
        /// MinValue is the starting value, before any device change time is stored.
        /// </summary>
        private static DateTime _lastDeviceChange = DateTime.MinValue;

        private async void btnReload_Click(object sender, EventArgs e)
        {
            log.Info("Reloding Global Directory using DP");
            try
            {
                // Contacts load first, so the two display calls after it use the reloaded data.
                _contacts.LoadingConatct();
                showContactsData();
                fillContactDssColumn();
            }
            catch (Exception ex)
            {
                // Catching here keeps an exception from leaving this async void handler.
                log.Error($"Error in reloadin GDC directory Error:{ex}");
            }
        }
    }

}
