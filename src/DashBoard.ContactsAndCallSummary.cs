/*
 * Keeps the dashboard's contact grid, speed-dial (DSS) buttons and call-status panel in step with
 * the database and with call events. Contact and DSS changes go through DatabaseHelper, then
 * reload the shared lists contactlist and cachedBuddy before the grid or buttons are redrawn. Work
 * coming from other threads is placed on guiTaskQueue and signalled through guiUpdateAvailable. A
 * loop in StartGUIInterface, run on its own thread, drains that queue in FIFO order onto the UI
 * thread, so nothing queued runs until that loop is running and the form handle exists.
 * updateSummary turns call counters into one display state, and a one-second timer shows the talk
 * time.
 */
using log4net;
using MaterialSkin.Controls;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using pjsua2xamarin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;


namespace TaldeLia
{
    public partial class DashBoard : Form
    {

        #region Privates


        /// <summary>
        /// Rebuilds the DSS image column and marks each contact green when its stored DSS flag is
        /// exactly "1", otherwise red. Grid rows with no matching entry in contactlist keep an
        /// empty cell. Any exception is logged and swallowed, so a partly filled column can be left
        /// behind. That includes a missing "Contact" column or a null contactlist.
        /// </summary>
        public void fillContactDssColumn()
        {

            try
            {
                // Removing and re-adding the column means repeated calls never create a duplicate
                // "DSS" column, and the column always ends up last.
                if (dataGridViewContacts.Columns.Contains("DSS"))
                {
                    dataGridViewContacts.Columns.Remove("DSS");
                }


                DataGridViewImageColumn imgCol = new DataGridViewImageColumn()
                {
                    Name = "DSS",
                    HeaderText = "DSS",
                    ImageLayout = DataGridViewImageCellLayout.Zoom
                };

                imgCol.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                dataGridViewContacts.Columns.Add(imgCol);

                // Both images are loaded once before the loop and the same instances are shared by
                // every row.
                Image greenDot = Properties.Resources.icons8_dot_10;
                Image redDot = Properties.Resources.icons8_dot_10__1_;
                foreach (DataGridViewRow row in dataGridViewContacts.Rows)
                {
                    if (!row.IsNewRow)
                    {

                        // A null cell value gives a null id, which matches only a contact whose
                        // Contact field is also null.
                        string contactId = row.Cells["Contact"]?.Value?.ToString();

                        // Find the corresponding ContactInfo by Id
                        var contact = contactlist.FirstOrDefault(c => c.Contact == contactId);

                        if (contact != null)
                        {

                            // Any value other than "1", including null or "0", counts as not a DSS
                            // contact.
                            if (contact.DSS == "1")
                            {
                                row.Cells["DSS"].Value = greenDot;
                            }
                            else
                            {
                                row.Cells["DSS"].Value = redDot;
                            }

                        }


                    }
                }


            }
            catch (Exception ex)
            {
                log.Error($"Exception in fillContactDssColumn Error: {ex}");
            }

        }





        /// <summary>
        /// Inserts a contact and then reloads the whole list for the logged-in user, so contactlist
        /// mirrors the database rather than being patched in place. The work is queued, so it
        /// starts on the UI thread through the dispatch loop. The async lambda becomes an Action,
        /// so Invoke returns at its first await, and the rest resumes later on the UI thread.
        /// </summary>
        public void addPdcContactsData(string name, string contact, string department, string directoryType)
        {

            EnqueueGUIUpdate(async () =>
            {
                try
                {
                    log.Info("on addPdcContactsData name:" + name + ",contact:" + contact + ",department:" + department + ",directoryType:" + directoryType);

                    await DatabaseHelper.Instance.InsertPDCContact(name, contact, department, directoryType);

                    // Replacing contactlist before btnRefreshClick means the refresh, and
                    // fillContactDssColumn when it runs, sees the new row.
                    this.contactlist = await DatabaseHelper.Instance.FetchContacts(Login.loginUserName);

                    btnRefreshClick();


                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in addPdcContactsData Error:{0}", ex));
                }
            });

        }



        /// <summary>
        /// Follows the same queued pattern as addPdcContactsData: delete, reload contactlist for
        /// the logged-in user, then refresh. Failures are logged, and the list is not reloaded when
        /// the delete throws.
        /// </summary>
        public void removePdcContactsData(string contact)
        {

            EnqueueGUIUpdate(async () =>
            {
                try
                {
                    log.Info("on removePdcContactsData contact:" + contact);

                    await DatabaseHelper.Instance.RemoveContact(contact);

                    this.contactlist = await DatabaseHelper.Instance.FetchContacts(Login.loginUserName);
                    btnRefreshClick();


                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in removePdcContactsData Error:{0}", ex));
                }
            });

        }




        /// <summary>
        /// Updates name and department for a contact number, then reloads the full contact list
        /// before the grid refresh.
        /// </summary>
        public void updatePdcContactsData(string contact, string name, string department)
        {

            EnqueueGUIUpdate(async () =>
            {
                try
                {
                    log.Info("on updatePdcContactsData contact:" + contact);

                    await DatabaseHelper.Instance.UpdateContact(contact, name, department);

                    this.contactlist = await DatabaseHelper.Instance.FetchContacts(Login.loginUserName);

                    btnRefreshClick();

                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in updatePdcContactsData Error:{0}", ex));
                }
            });

        }


        /// <summary>
        /// Updates the stored DSS entry and reloads cachedBuddy only. It does not call
        /// GenerateButtons or btnRefreshClick, so the buttons change only when something else
        /// regenerates them.
        /// </summary>
        public void updatePdcContactsDssData(string contact, string name, string department)
        {

            EnqueueGUIUpdate(async () =>
            {
                try
                {
                    log.Info("on updatePdcContactsDssData contact:" + contact);

                    await DatabaseHelper.Instance.UpdateDss(contact, name, department);


                    this.cachedBuddy = await DatabaseHelper.Instance.FetchActiveDSS();




                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in updatePdcContactsDssData Error:{0}", ex));
                }
            });

        }



        /// <summary>
        /// Adds the first selected grid row as a DSS entry of the given extType and marks the
        /// contact as DSS. It then queues a cache reload and button rebuild. A selected row whose
        /// Contact, Name or Department cell holds null throws at ToString, and the catch logs it.
        /// </summary>
        private async void AddToDssData(string extType)
        {
            try
            {
                if (this.dataGridViewContacts.SelectedRows == null ||  this.dataGridViewContacts.SelectedRows.Count == 0)
                {
                    return;
                }
                    string contact = "";
                    string name = "";
                    string department = "";


                    if (this.dataGridViewContacts.SelectedRows != null)
                    {
                        contact = this.dataGridViewContacts.Rows[this.dataGridViewContacts.SelectedRows[0].Index].Cells["Contact"].Value.ToString();
                        name = this.dataGridViewContacts.Rows[this.dataGridViewContacts.SelectedRows[0].Index].Cells["Name"].Value.ToString();

                        department = this.dataGridViewContacts.Rows[this.dataGridViewContacts.SelectedRows[0].Index].Cells["Department"].Value.ToString();

                    }


                    // Department may be empty, but contact and name must both be non-empty before
                    // anything is written.
                    if (!string.IsNullOrEmpty(contact) && !string.IsNullOrEmpty(name))
                    {
                        await DatabaseHelper.Instance.addDss(name, contact, department, extType);

                        await DatabaseHelper.Instance.UpdateIsDss(contact);

                        // Queued, so the read comes after a queued UpdateDss of the stored name.
                        EnqueueGUIUpdate(async () =>
                        {
                            this.cachedBuddy = await DatabaseHelper.Instance.FetchActiveDSS();
                            GenerateButtons();
                        });

                        // Runs at once on this thread, before the queued cache reload and
                        // GenerateButtons, so the grid refresh does not wait for the buttons.
                        btnRefreshClick();
                    }

            }
            catch (Exception ex)
            {
                log.Error($"Error in AddToDssData Error:{ex}");
            }
        }


       
      

        /// <summary>
        /// Hides a DSS button without touching the database: only the first cached entry whose
        /// Contact equals removeContact gets hideDss set. Buttons are regenerated only when a match
        /// was found. A null cachedBuddy throws in the foreach and is logged.
        /// </summary>
        private void unsubcribeDSS(string removeContact)
        {
            try
            {
                bool matchFound = false;
                foreach (var item in cachedBuddy)
                {
                    if (item.Contact==removeContact)
                    {
                        item.hideDss = true;
                        matchFound = true;
                        break;
                    }
                }

                if (matchFound)
                {
                    GenerateButtons();
                }

            }
            catch(Exception ex)
            {
                log.Error($"Error in unsubcribeDSS Error:{ex}");
            }
           

        }




        /// <summary>
        /// Removes the DSS entry and recalculates the contact's DSS flag through UpdateIsDss. It
        /// then reloads cachedBuddy and refreshes the grid. GenerateButtons is not called here.
        /// </summary>
        private async void RemoveDssData(string contact)
        {
            try
            {

                await DatabaseHelper.Instance.removeDss(contact);

                await DatabaseHelper.Instance.UpdateIsDss(contact);

                this.cachedBuddy = await DatabaseHelper.Instance.FetchActiveDSS();

                btnRefreshClick();

                
            }
            catch (Exception ex)
            {
                log.Error($"Error in RemoveDssData: {contact} Error:{ex}");
            }
        }
        /// <summary>
        /// async void, so callers cannot await it; use loadinitialDSSTocacheBuddy when later code
        /// needs the cache filled.
        /// </summary>
        private async void loadDssDataTocacheBuddy()
        {
            try
            {
                // Clear empties the old list object itself, so any other reference to it also sees
                // zero items, even if the fetch below then fails.
                if (cachedBuddy != null)
                {
                    cachedBuddy.Clear();
                }
                this.cachedBuddy = await DatabaseHelper.Instance.FetchActiveDSS();
                // totalDssCount is taken from the freshly fetched list, so it counts hidden
                // entries as well, because hideDss is only set in memory later.
                this.totalDssCount = cachedBuddy.Count();

                log.Info($"Found ActiveDSS Count:{this.totalDssCount}");
            }
            catch(Exception ex)
            {

                log.Error($"Error in loadDssDataTocacheBuddy Error:{ex}");
            }
            

        }
        /// <summary>
        /// Same as loadDssDataTocacheBuddy but returns a Task, so startup code can await the cache
        /// and totalDssCount being set. A failed fetch is only logged, and cachedBuddy is then left
        /// as the cleared old list, or null if there was none.
        /// </summary>
        private async Task loadinitialDSSTocacheBuddy()
        {
            try
            {


                if (cachedBuddy != null)
                {
                    cachedBuddy.Clear();
                }
                this.cachedBuddy = await DatabaseHelper.Instance.FetchActiveDSS();
                this.totalDssCount = cachedBuddy.Count();

                log.Info($"on loadinitialDSSTocacheBuddy Found ActiveDSS Count:{this.totalDssCount}");
            }
            catch (Exception ex)
            {

                log.Error($"Error in loadDssDataTocacheBuddy Error:{ex}");
            }


        }

       

        #endregion

        #region Timer

        /// <summary>
        /// Only creates and wires the timer and does not start it. A Windows Forms timer ticks on
        /// the UI thread, so the tick handler can set the label directly.
        /// </summary>
        private void InitializeDurationTimer()
        {
            durationTimer = new System.Windows.Forms.Timer();
            durationTimer.Interval = 1000; // Update every second
            durationTimer.Tick += durationTimer_Tick;
        }

        /// <summary>
        /// Shows the time since connectionStartTime as hours:minutes:seconds. TotalHours is cast to
        /// int so durations past a day keep counting: 25 h 3 min 7 s shows "25:03:07". The D2
        /// format pads single digits, so 5 seconds shows "00:00:05".
        /// </summary>
        private void durationTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Calculate the elapsed time since the connection started
                TimeSpan duration = DateTime.Now - connectionStartTime;

                // Update the label to display the elapsed time
                this.duration.Text = $"{(int)duration.TotalHours:D2}:{duration.Minutes:D2}:{duration.Seconds:D2}";
            }
            catch(Exception ex)
            {
                log.Error("Exception in durationTimer_Tick Error:" + ex);
            }
            
        }

        #endregion

        #region Events

        /// <summary>
        /// Blocks on its caller's thread until running is false, so it has to run on a thread other
        /// than the UI thread. It polls every 100 ms until the handle exists, because
        /// Control.Invoke needs one. After each signal it drains the whole queue, and each Invoke
        /// waits for that action to return on the UI thread. An exception in one action is logged
        /// and the next one still runs.
        /// </summary>
        public void StartGUIInterface()
        {
            while (running)
            {
                if (!this.IsHandleCreated)
                {
                    Thread.Sleep(100);
                    continue;
                }
                // running is checked again only after a wake, so stopping the loop needs a signal
                // or a queued action after running is cleared.
                guiUpdateAvailable.WaitOne();
                while (guiTaskQueue.TryDequeue(out Action action))
                {
                    try
                    {
                        this.Invoke(action);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error while executing GUI Update event : ", ex);
                    }
                }
            }
            log.Info("Exiting SIP Interface Thread");
        }

        /// <summary>
        /// Enqueue comes before Set so that a woken loop always finds the action in the queue.
        /// </summary>
        private void EnqueueGUIUpdate(Action updateAction)
        {
            guiTaskQueue.Enqueue(updateAction);
            guiUpdateAvailable.Set();
        }



        /// <summary>
        /// The grid dispatch loop exists only for the ROLE_OCADMIN role; for any other role it
        /// returns at once, and actions queued with EnqueueGRIDGUIUpdate are never run. Draining
        /// works as in StartGUIInterface, except the handle check retries with no pause.
        /// </summary>
        public void StartGRIDInterface()
        {
            if (Login.loginUserRole == "ROLE_OCADMIN")
            {
                while (running)
                {
                    if (!this.IsHandleCreated)
                    {
                        continue;
                    }
                    gridUpdateAvailable.WaitOne();
                    while (gridTaskQueue.TryDequeue(out Action action))
                    {
                        try
                        {
                            this.Invoke(action);
                        }
                        catch (Exception ex)
                        {
                            log.Error("Error while executing StartGRIDInterface Update event : ", ex);
                        }
                    }
                }
                log.Info("Exiting StartGRIDInterface Interface Thread");
            }
        }

        /// <summary>
        /// Uses a separate queue and signal from EnqueueGUIUpdate, so grid updates run in their own
        /// order and never wait behind call-state updates.
        /// </summary>
        private void EnqueueGRIDGUIUpdate(Action updateAction)
        {
            gridTaskQueue.Enqueue(updateAction);
            gridUpdateAvailable.Set();
        }

        #endregion

        /// <summary>
        /// Logs on the caller's thread, then queues both UI updates as one action so the activity
        /// line and the grid row change together. stateEpoch is passed on as text.
        /// </summary>
        public void updateCallState(int channelId, string uuid, string number, string stateText, int state, string name,long stateEpoch, int status)
        {
            log.Info($"Update Call State Channel Id : {channelId}, UUID : {uuid}, Number : {number}, State : {state}");

            EnqueueGUIUpdate(() =>
            {
                addUserActivity(channelId, uuid, number, stateText, state);
                updateDataGridRows(channelId, uuid, number, stateText, name,stateEpoch.ToString(), status);
            });

            
        }


        /// <summary>
        /// Removes the oldest line once more than 100 are held, before adding, so the list holds at
        /// most 101. At 100 lines nothing is removed and the count reaches 101, and the next call
        /// trims it back to 100 before adding. Selecting the last line keeps the newest entry
        /// selected.
        /// </summary>
        private void addUserActivity(int channelId, string uuid, string number, string stateText, int state)
        {
            if (listBox1.Items.Count > 100)
            {
                listBox1.Items.RemoveAt(0);
            }

            listBox1.Items.Add($"{DateTime.Now} : {stateText} : {number}");
            listBox1.SelectedIndex = listBox1.Items.Count - 1;
        }
        /// <summary>
        /// Chooses icon and colour from the device's current mute flag, dark red when muted and
        /// green when live, so the button always reflects the device rather than a local flag.
        /// </summary>
        private void UpdateButtonStatus()
        {
            if (microphonedevice.AudioEndpointVolume.Mute)
            {
                btn3Mike.Image = Properties.Resources.icons8_mute_unmute_30__1_;
                this.btn3Mike.BackColor = Color.DarkRed;
            }
            else
            {


                btn3Mike.Image = Properties.Resources.icons8_mike_30__1_;
                this.btn3Mike.BackColor = Color.Green;
            }

        }
        /// <summary>
        /// Flips the microphone device's mute flag, then redraws from the value read back.
        /// </summary>
        private void btn3Mike_Click(object sender, EventArgs e)
        {
            microphonedevice.AudioEndpointVolume.Mute = !microphonedevice.AudioEndpointVolume.Mute;
            UpdateButtonStatus();
        }


        /// <summary>
        /// Cancels every close request that reaches this handler, so the form stays open.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;

        }

        /// <summary>
        /// Turns a snapshot of call counters and the current and held calls into one display state
        /// on the UI thread. The branches are tested in order and only the first match runs.
        /// showdail(calling) runs after every branch, including when none matches, such as a
        /// non-null call with answered at 0. The outer catch covers only queuing; errors inside the
        /// action are logged by the dispatch loop.
        /// </summary>
        internal void updateSummary(int activeCalls, int inProgress, int ringing, int answered, int holdCall, int calling, ActiveCall call, ActiveCall onHoldCall)
        {
            log.Debug("intiate updateSummary status activeCalls:" + activeCalls.ToString() + ",inProgress:" + inProgress.ToString() + ",ringing :" + ringing.ToString() + ",answered:" + answered.ToString() + ",holdCall:" + holdCall.ToString() + ",onHoldCall:" + onHoldCall?.ToString() + ",calling:" + calling.ToString() + ",incall:" + call?.ToString());
            try
            {
                EnqueueGUIUpdate(() =>
            {
                log.Info("Execute updateSummary status activeCalls:" + activeCalls.ToString() + ",inProgress:" + inProgress.ToString() + ",ringing :" + ringing.ToString() + ",answered:" + answered.ToString() + ",holdCall:" + holdCall.ToString() + ",onHoldCall:" + onHoldCall?.ToString() + ",calling:" + calling.ToString() + ",incall:" + call?.ToString());


                //not in call but in calling
                if (call == null && calling > 0)
                {
                    log.Debug("Consider Calling State");
                    if (ringing > 0)
                    {
                        labelContact.Text = "Ringing";
                        PlayRingBack();
                        if (Login.loginUserRole == "ROLE_AGENT" && isManualDialPressed) //Manual Dial mode
                        {
                            //openPopup with Data
                            var openAgentAlertPopupData = new EventData<string, PairData<bool, string>>("dialCallData", new PairData<bool, string>(true, TelephonyApplication.currentCall.Number));
                            dispositionFormOpen(openAgentAlertPopupData);
                        }
                    }
                    else if (inProgress > 0)
                    {
                        stopRingback();
                        labelContact.Text = "Dialing";

                        // In the dialing state the agent popup also opens for a started call when
                        // more than one call is active, not only for manual dial.
                        if (Login.loginUserRole == "ROLE_AGENT" && (isManualDialPressed || (isStartCallPressed && activeCalls > 1))) //Manual Dial mode
                        {
                            //openPopup with Data 
                            var openAgentAlertPopupData = new EventData<string, PairData<bool, string>>("dialCallData", new PairData<bool, string>(true, TelephonyApplication.currentCall.Number));
                            dispositionFormOpen(openAgentAlertPopupData);
                        }
                    }
                }
                else if (call == null && activeCalls == 0)
                {
                    //Not in call --> start disconnect cleanup

                    log.Debug("Consider disconnect State");
                    stopDuration();
                    stopRingback();
                    this.buttonAnswer.Hide();
                    this.btnEndcall.Location = new Point(176, 0);
                    this.btnEndcall.Hide();

                    this.btnHold.Location = new Point(158, 0);
                    this.btnHold.Hide();
                    this.btnvideocall.Location = new Point(136, 0);
                    this.btnvideocall.Hide();

                    this.btnUnHold.Location = new Point(158, 0);
                    this.btnUnHold.Hide();

                    this.btnCall.Location = new Point(186, 0);
                    this.btnCall.Hide();

                    // hide mute button
                    this.btnMute.Location = new Point(108, 0);
                    this.btnMute.Hide();


                    // hide transfer button
                    this.btnattendTxfr.Hide();


                    this.btnblindTxfr.Hide();

                    isbtn3partyconfPressed = false;

                    


                    panel16.Hide();
                    labelContact.Text = "";
                    duration.Text = "";
                    lableContactName.Text = "";

                    // The popup differs by role: agents get disconnectCallData with false, and
                    // managers get DisConnectBargingCall carrying sessionUuid.
                    if (Login.loginUserRole == "ROLE_AGENT")
                    {
                        //openPopup with Data
                        var openAgentAlertPopupData = new EventData<string, FlagValue<bool>>("disconnectCallData", new FlagValue<bool>(false));
                        dispositionFormOpen(openAgentAlertPopupData);
                    }
                    else if (Login.loginUserRole == "ROLE_MANAGER")
                    {
                        //openPopup with Data
                        var openAgentAlertPopupData = new EventData<string, TextValue<string>>("DisConnectBargingCall", new TextValue<string>(sessionUuid));
                        dispositionFormOpen(openAgentAlertPopupData);
                    }
                    

                    
                }
                else if (call == null && activeCalls > 0 && ringing > 0 && inProgress == 0 && answered == 0)
                {
                    //Trigger incoming call screen
                    //agent preview screen

                    log.Debug("Consider Incoming State");
                    PlayRingBack();
                    duration.Text = "";
                    var temprowsdata = TelephonyApplication.activeCallData.getRinginCallsData();


                    // Uses the first ringing row when call data exists, and otherwise falls back
                    // to the remoteNumber and remoteName fields.
                    if (temprowsdata != null && temprowsdata.Length > 0)
                    {
                        labelContact.Text = "Incoming Call: " + temprowsdata[0]["RemotePartyNumber"].ToString();
                        lableContactName.Text = temprowsdata[0]["RemotePartyNumber"].ToString() + "(" + temprowsdata[0]["RemotePartyName"].ToString() + ")";


                    }
                    else
                    {
                        labelContact.Text = "Incoming Call: " + remoteNumber;
                        lableContactName.Text = remoteNumber + "(" + remoteName + ")";
                    }


                    // Agents get two popups in order: openPopup first, then the incomingCallData
                    // preview, both with remoteNumber.
                    if (Login.loginUserRole == "ROLE_AGENT")
                    {
                        //show popup
                        var openAgentAlertPopupData = new EventData<string, PairData<bool, string>>("openPopup", new PairData<bool, string>(true, remoteNumber));
                        dispositionFormOpen(openAgentAlertPopupData);

                        System.Threading.Tasks.Task.Delay(500);
                        //preview screen
                        var agentpreviewData = new EventData<string, PairData<bool, string>>("incomingCallData", new PairData<bool, string>(true, remoteNumber));
                        dispositionFormOpen(agentpreviewData);

                    }


                }
                else if (call != null && answered > 0)
                {

                    log.Debug("Consider Answer State");
                    stopRingback();

                    string remotePartyData = "";
                    DataRow[] temprowsdata = null;
                    try
                    {
                        // Concatenating Number and Name always yields at least "()", so
                        // remotePartyData is empty only when currentActiveCall is null. A null
                        // call therefore skips the whole "Talking" display below.
                        if (TelephonyApplication.currentActiveCall != null)
                        {
                            remotePartyData = TelephonyApplication.currentActiveCall.Number + "(" + TelephonyApplication.currentActiveCall.Name + ")";

                            if (Login.loginUserRole == "ROLE_AGENT" || Login.loginUserRole == "ROLE_MANAGER" || Login.loginUserRole == "ROLE_USERS")
                            {
                                // Only the agent, manager and users roles start the duration
                                // timer, and only the manager role also dials DTMF from
                                // ConnectionType.
                                startDuration();

                                if (Login.loginUserRole == "ROLE_MANAGER")
                                {
                                    TelephonyApplication.currentActiveCall.dialDtmf(ConnectionType);
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Error finding currentActiveCall stats Error:{ex}");
                    }



                    if (!string.IsNullOrEmpty(remotePartyData))
                    {


                        labelContact.Text = "Talking";

                        temprowsdata = TelephonyApplication.activeCallData.getTalkingCallsData();

                        if (temprowsdata != null && temprowsdata.Length > 0)
                        {
                            lableContactName.Text = temprowsdata[0]["RemotePartyNumber"].ToString() + "(" + temprowsdata[0]["RemotePartyName"].ToString() + ")";
                        }

                        //Agent
                        if (Login.loginUserRole == "ROLE_AGENT")
                        {
                            // answered equal to 2 is treated as a three-party conference for
                            // agents: every talking number is joined with " && ". Talking rows
                            // "101" and "102" show "101 && 102" and the label "Conferencing".
                            if (answered == 2)
                            {
                                //3 party conference

                                try
                                {
                                    temprowsdata = TelephonyApplication.activeCallData.getTalkingCallsData();

                                    if (temprowsdata != null && temprowsdata.Length > 0)
                                    {
                                        StringBuilder remotePartyNumbersBuilder = new StringBuilder();

                                        for (int i = 0; i < temprowsdata.Length; i++)
                                        {
                                            string remotePartyNumber = temprowsdata[i]["RemotePartyNumber"].ToString();

                                            remotePartyNumbersBuilder.Append(remotePartyNumber);

                                            if (i < temprowsdata.Length - 1)
                                            {
                                                remotePartyNumbersBuilder.Append(" && ");
                                            }
                                        }

                                        lableContactName.Text = remotePartyNumbersBuilder.ToString();

                                        labelContact.Text = "Conferencing";


                                    }

                                }
                                catch (Exception ex)
                                {
                                    log.Error($"Error in getting 3party conference call data error:{ex}");
                                }

                            }
                        }
                    }


                }
                else if (call == null && activeCalls > 0 && holdCall > 0)
                {
                    try
                    {
                        DataRow[] temprowsdata = null;

                        labelContact.Text = "Hold";

                        temprowsdata = TelephonyApplication.activeCallData.getHoldCallsData();

                        if (temprowsdata != null && temprowsdata.Length > 0)
                        {
                            string RemotePartyNumber = temprowsdata[0]["RemotePartyNumber"].ToString();
                            string RemotePartyName = temprowsdata[0]["RemotePartyName"].ToString();

                            // The name is added only when present: number "101" with name "Desk"
                            // gives "101(Desk)", and a blank name gives "101". A blank number
                            // gives an empty string, and the existing name label is then kept.
                            string remotePartyData = !string.IsNullOrEmpty(RemotePartyNumber) ? RemotePartyNumber + (!string.IsNullOrEmpty(RemotePartyName) ? "(" + RemotePartyName + ")" : "") : "";

                            if (!string.IsNullOrEmpty(remotePartyData))
                            {
                                lableContactName.Text = remotePartyData;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Error in getting Hold patry data:{ex}");
                    }

                }

                // Runs after every branch, so the dial area always follows the latest calling
                // count.
                showdail(calling);
            });
			
            }
            catch (Exception ex)
            {
                log.Error($"Error in updateSummary Error:{ex}");
            }
            
        }
    }
}
