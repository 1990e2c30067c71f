/*
 * Part of the DashBoard form that switches the main panel between the operator layout and a
 * conference layout hosting a WebView2 page, and turns JSON messages posted by that page into
 * telephony actions such as dialing, transfers and barging. SendDataToWebApp carries data the
 * other way by running postMessage inside the page. Logout runs through one teardown routine,
 * whether it starts from the logout panel's submit button or from a "logout" web message. The
 * Break/Manual/Available menu handler sets isManualDialPressed and isBreakPausePressed, which gate
 * later actions. isManualDialPressed decides whether an agent may dial from the page, and
 * isStartCallPressed (cleared in Manual mode) decides whether the "disposition form save" event is
 * acted on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using log4net;
using System.Media;
using System.IO;
using Newtonsoft.Json;
using pjsua2xamarin;
using NAudio.Wave;
using System.Data;
using MaterialSkin.Controls;
using NAudio.CoreAudioApi;
using pjsua2xamarin.pjsua2;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using Label = System.Windows.Forms.Label;
using System.Net.Http;
using System.Reflection;
using System.Collections.Concurrent;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using System.Net.Http.Headers;

namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// Maps a device label's text to the device name stored in ConfigureProperties. Matching is
        /// exact and case-sensitive, so any other text returns null.
        /// </summary>
        private string GetSavedDevice(string labelText)
        {

            if (labelText == "Ring Device")
            {

                return ConfigureProperties.ringdevice;

            }
            else if (labelText == "       Speaker")
            {

                // The speaker label is matched with its leading spaces included, so "Speaker"
                // without that padding falls through to null.
                return ConfigureProperties.speakerdevice;

            }
            else if (labelText == "Microphone")
            {

                return ConfigureProperties.microphonedevice;

            }
            return null; // Return null if no device is saved
        }
        /// <summary>
        /// Refuses to run while NetworkMonitor reports the network down. Otherwise it hands
        /// btnRefreshClick to EnqueueGUIUpdate instead of calling it inline.
        /// </summary>
        private void reloadGDCUnderDP_click(object sender, EventArgs e)
        {
            if (!NetworkMonitor.Instance.IsNetworkUp)
            {
                MessageBox.Show("Not Supported!!\n\nCurrently System not support due to network down.", "Network issue..", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            EnqueueGUIUpdate(() => btnRefreshClick());
        }

        /// <summary>
        /// Toggles between two layouts, using isConferencePage to pick the branch. Each branch
        /// rebuilds panel2 from scratch and flips the flag only after its layout is in place.
        /// </summary>
        private void showConferncePage_click(object sender, EventArgs e)
        {
            if (!NetworkMonitor.Instance.IsNetworkUp)
            {
                MessageBox.Show("Not Supported!!\n\nCurrently System not support due to network down.", "Network issue..", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                // Clearing detaches every child control, so each branch must add back every panel
                // it wants on screen, including logoutPanel and checkboxPanel. Anything not
                // re-added stays off screen even if its Visible is true.
                panel2.Controls.Clear();

                if (isConferencePage == false)
                {
                    callgridPanel.Visible = false;
                    shortcutPanel.Visible = false;
                    tabsPanel.Visible = false;
                    tabCdrsgridPanel.Visible = false;
                    Dailer.Visible = true;

                    panel2.Controls.Add(Dailer);
                    // Show WebView2

                    this.webView21.Visible = true;
                    // The WebView fills the client area beside the dialer, less 10 pixels of
                    // height. For example, a 1280x800 client area with a 300-wide Dailer gives a
                    // 980x790 WebView.
                    this.webView21.Size = new System.Drawing.Size(ClientSize.Width - Dailer.Width, ClientSize.Height - 10);
                    panel2.Controls.Add(webView21);
                    // webView21_webview runs only after webView21 is already visible, sized and
                    // parented to panel2.
                    webView21_webview();

                    checkboxPanel.Visible = true;
                    panel2.Controls.Add(checkboxPanel);

                    // Checkbox state is reapplied only when queueStatusMap has entries; with an
                    // empty map HandleCheckboxChanged is skipped.
                    if (TelephonyApplication.queueStatusMap.Count != 0)
                    {
                        HandleCheckboxChanged();
                    }
                    panel2.Controls.Add(logoutPanel);

                    // Set only after the layout is built, so the next click takes the operator
                    // branch. If an exception is thrown earlier, the flag keeps its old value.
                    isConferencePage = true;
                    log.Info("conference page portal is started");

                    addContactPnl.Visible = false;
                    if(panel2.Controls.Contains(addContactPnl))
                    {
                        addContactPnl.SendToBack();
                    }
                }

                else
                {
                    // The operator branch refreshes first, then re-adds the grid, dialer, shortcut
                    // and tab panels in this order.
                    btnRefreshClick();
                    isConferencePage = false;
                    panel2.Controls.Add(callgridPanel);
                    callgridPanel.Visible = true;

                    Dailer.Visible = true;
                    panel2.Controls.Add(Dailer);
                    shortcutPanel.Visible = true;
                    panel2.Controls.Add(shortcutPanel);

                    panel2.Controls.Add(tabsPanel);
                    tabsPanel.Visible = true;

                    panel2.Controls.Add(tabContactgridPanel);
                    tabContactgridPanel.Visible = true;

                    panel2.Controls.Add(tabCdrsgridPanel);
                    tabCdrsgridPanel.Visible = true;

                    panel2.Controls.Add(tabDSSPanel);
                    tabDSSPanel.Visible = true;
                    panel2.Controls.Add(logoutPanel);

                    // The add and update contact panels are added only if absent, then hidden.
                    // They stay parented to panel2 but off screen until something shows them.
                    if (!panel2.Controls.Contains(addContactPnl))
                    {
                        panel2.Controls.Add(addContactPnl);
                    }
                    addContactPnl.Visible = false;
                    addContactPnl.SendToBack();

                    if (!panel2.Controls.Contains(updateContactPnl))
                    {
                        panel2.Controls.Add(updateContactPnl);
                    }
                    updateContactPnl.Visible = false;

                    // Contacts is the default tab, so the DSS and CDR panels are hidden right
                    // after being added. The button colors below mark Contacts as selected (green)
                    // and the other two as unselected.
                    tabDSSPanel.Hide();
                    tabCdrsgridPanel.Hide();
                    addContactPnl.Hide();

                    checkboxPanel.Visible = true;

                    // Set button colors
                    buttonShowContacts.BackColor = System.Drawing.Color.Green;
                    buttonShowContacts.ForeColor = System.Drawing.Color.White;

                    buttonShowCdrs.BackColor = System.Drawing.Color.LightSkyBlue;
                    buttonShowCdrs.ForeColor = System.Drawing.Color.Black;

                    buttonShowDss.BackColor = System.Drawing.Color.LightSkyBlue;
                    buttonShowDss.ForeColor = System.Drawing.Color.Black;

                    panel2.Controls.Add(checkboxPanel);
                    panel2.Controls.Add(tabParkedCallsgridPanel);
                    panel2.Controls.Add(tabScratchPadPanel);

                    // Same rule as the conference branch: queue checkbox handling runs only when
                    // queueStatusMap is non-empty.
                    if (TelephonyApplication.queueStatusMap.Count != 0)
                    {
                        HandleCheckboxChanged();
                    }
                    log.Info("back to operator page");
                }
            }
            catch (Exception ex)
            {
                // Any failure in either branch is logged with its full stack and reported with a
                // generic dialog. Controls added before the failure stay in panel2.
                log.Error("Error in showConferncePage_click: " + ex.ToString());

                MessageBox.Show("Failed to open conference page");
            }
        }

        /// <summary>
        /// Forwards straight to webApi.breakInModeList with no network check.
        /// </summary>
        public void btnbreakpause_Click1()
        {

            pjsua2xamarin.TelephonyApplication.webApi.breakInModeList();

        }


        private void loginext_Click(object sender, EventArgs e)
        {

        }
        private void contactName_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Serializes data to JSON and embeds it as the literal argument of
        /// window.parent.postMessage, which runs inside the page with target origin '*'. For
        /// example, new { EventType = "x" } becomes window.parent.postMessage({"EventType":"x"},
        /// '*'). Being async void, callers cannot await it, so script errors are handled only by
        /// the catch here.
        /// </summary>
        public async void SendDataToWebApp(object data)
        {
            try
            {
                // CoreWebView2 stays null until the WebView2 control finishes initializing. Until
                // then the data is dropped and a dialog is shown instead.
                if (webView21.CoreWebView2 != null)
                {
                    string jsonstring = JsonConvert.SerializeObject(data);
                    string script = $"window.parent.postMessage({jsonstring}, '*');";

                    await webView21.CoreWebView2.ExecuteScriptAsync(script);
                }
                else
                {
                    MessageBox.Show("WebView2 is not initialized.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to send data to the web app: " + ex.Message);
            }
        }
        /// <summary>
        /// Logs the text, then defers the dialog through EnqueueGUIUpdate rather than showing it on
        /// the calling path.
        /// </summary>
        public void audiomikeerror(string message)
        {
            log.Info("Make Call error message : " + message);
            EnqueueGUIUpdate(() => audiomikeerrormessage(message));
        }

        private void audiomikeerrormessage(string message)
        {
            // A null or empty message clears the contact label and shows a generic audio-device
            // text. Otherwise the message is embedded between fixed lines.
            if (string.IsNullOrEmpty(message))
            {
                lableContactName.Text = "";
                MessageBox.Show("Audio device disconnected !!! \r\nPlease disconnect Call and Connect Audio Device Again !!!\r\nPositively Required to Restart the Application !!!", "Error");
            }
            else
            {
                MessageBox.Show("Media device disconnected !!! \r\n" + message + " !!!\r\nPositively Required to Restart the Application !!!", "Audio Device Error..", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Handles every message the WebView2 page posts. The text is deserialized into MessageData
        /// and dispatched by exact, case-sensitive comparison of EventType. Object payloads are
        /// converted with JObject.ToObject&lt;Data&gt;, while single values are read with ToString.
        /// Any exception, including a JSON parse failure or a non-string web message that
        /// TryGetWebMessageAsString rejects, is caught at the bottom, logged and shown in a dialog.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                string message = e.TryGetWebMessageAsString();
                log.Info("Message received from web: " + message);


                // A JSON literal null deserializes to null and reaches the "Failed to deserialize"
                // branch.
                MessageData messageData = JsonConvert.DeserializeObject<MessageData>(message);
                if (messageData != null)
                {
                    // Both EventType and Data must be non-null before any branch runs, even for
                    // "logout" and "DisConnectBarging", which never read Data.
                    if (messageData.EventType != null && messageData.Data != null)
                    {
                        if (messageData.EventType == "GroupCall")
                        {
                            // Data is only a JObject when the page sent a JSON object; a string or
                            // number payload gives null here.
                            JObject jObject = messageData.Data as JObject;
                            if (jObject != null)
                            {
                                Data groupCallData = jObject.ToObject<Data>();
                                if (groupCallData != null)
                                {
                                    // Number is required and Name optional. For example, Number
                                    // "501" with Name "Team A" gives "GroupCall: 501 (Team A)",
                                    // and with no name gives "GroupCall: 501".
                                    if (!string.IsNullOrEmpty(groupCallData.Number))

                                    {
                                        string callerName = "";
                                        if (string.IsNullOrEmpty(groupCallData.Name))
                                        {
                                            callerName = "GroupCall: " + groupCallData.Number;
                                        }
                                        else
                                        {
                                            callerName = "GroupCall: " + groupCallData.Number + " (" + groupCallData.Name + ")";
                                        }
                                        // After each call placed here, the microphone endpoint is
                                        // unmuted and the mute button icon reset, so the new call
                                        // starts unmuted.
                                        TelephonyApplication.MakeCall(groupCallData.Number, false, groupCallData.Number, messageData.EventType, groupCallData.Name,  callerName);

                                        microphonedevice.AudioEndpointVolume.Mute = false;
                                        btnMute.Icon = global::TaldeLia.Properties.Resources.icons8_mike_301;
                                    }

                                }
                                else
                                {
                                    log.Error("Missing: Data for " + messageData.EventType + " is empty dialnumber");

                                }
                            }
                        }

                        else if (messageData.EventType == "PublicEmergency")
                        {
                            // Only a string payload passes this cast; any other type takes the
                            // error branch.
                            string EmergencyData = messageData.Data as string;
                            if (EmergencyData != null)
                            {
                                string callerName = "";

                                callerName = "Emergency: " + EmergencyData;

                                // The call type passed is "Public-Emergency", not the incoming
                                // EventType text.
                                TelephonyApplication.MakeCall(EmergencyData, false, EmergencyData, "Public-Emergency", "", callerName);
                                microphonedevice.AudioEndpointVolume.Mute = false;
                                btnMute.Icon = global::TaldeLia.Properties.Resources.icons8_mike_301;
                            }
                            else
                            {
                                log.Error("Error: Data for PublicEmergency is not in expected format.");
                            }
                        }
                        else if (messageData.EventType == "RecordingAnnouncement")
                        {
                            // The flag is set before the payload is checked, so it stays true even
                            // when the data turns out to be malformed.
                            RecordingAnnouncement = true;

                            JObject jObject = messageData.Data as JObject;

                            if (jObject != null)
                            {
                                Data messageJsonData = jObject.ToObject<Data>();
                                if (messageJsonData != null)
                                {
                                    log.Info("Type:" + messageJsonData.Type + ", Name:" + messageJsonData.Name + ", Number: " + messageJsonData.Number + " ");
                                    string callerName = "";
                                    callerName = messageJsonData.Name;
                                    // The payload's Name goes into the third argument, where other
                                    // branches pass a number or access code, and its Type becomes
                                    // the call type.
                                    TelephonyApplication.MakeCall(messageJsonData.Number, false, messageJsonData.Name, messageJsonData.Type, "", callerName);
                                    microphonedevice.AudioEndpointVolume.Mute = false;
                                    btnMute.Icon = global::TaldeLia.Properties.Resources.icons8_mike_301;
                                }
                                else
                                {
                                    log.Error("Error: Failed to deserialize data for RecordingAnnouncement.");
                                }
                            }
                            else
                            {
                                log.Error("Error: Data for RecordingAnnouncement is not in expected object format.");
                            }
                        }
                        else if (messageData.EventType == "Drag and Drop Call")
                        {
                            // ToString accepts both string and numeric payloads. Trim means a
                            // payload of only spaces counts as empty.
                            string dragDropNumber = messageData.Data.ToString().Trim();
                            if (!string.IsNullOrEmpty(dragDropNumber))
                            {
                                log.Info("transfer Number: " + dragDropNumber);
                                if (TelephonyApplication.currentCall != null)
                                {
                                    // Blind-transfers whatever call is current; with no current
                                    // call nothing is dialed, and only a log line is written.
                                    TelephonyApplication.BlindTransferBtn(TelephonyApplication.currentCall, dragDropNumber);
                                    lableContactName.Text = "contact: " + dragDropNumber;
                                }
                                else
                                {
                                    log.Info("no current call in for transfer in drag and drop");
                                }

                            }
                            else
                            {
                                log.Error("Error: Data for Drag and Drop Call is not in expected format.");
                            }
                        }
                        else if (messageData.EventType == "DSS Call")
                        {
                            string dssPhoneNumber = messageData.Data.ToString().Trim();
                            if (!string.IsNullOrEmpty(dssPhoneNumber))
                            {
                                log.Info("dss Number: " + dssPhoneNumber);
                                string callerName = "";
                                callerName = "contact: " + dssPhoneNumber;
                                // DSS dialing passes null for the third and fourth arguments,
                                // unlike the typed branches above.
                                TelephonyApplication.MakeCall(dssPhoneNumber, false, null, null,"",callerName);
                                microphonedevice.AudioEndpointVolume.Mute = false;
                                btnMute.Icon = global::TaldeLia.Properties.Resources.icons8_mike_301;
                            }
                            else
                            {
                                log.Error("Error: Data for dss call is not in expected format.");
                            }
                        }
                        else if (messageData.EventType == "Call")
                        {

                            // Agents may dial only after choosing Manual mode in the status menu,
                            // which sets isManualDialPressed; every other role is always allowed.
                            // For example, a ROLE_AGENT in Available mode gets this event logged
                            // and rejected.
                            if ((Login.loginUserRole == "ROLE_AGENT" && isManualDialPressed) || (Login.loginUserRole != "ROLE_AGENT"))
                            {

                                string dailNumber = messageData.Data.ToString().Trim();
                                if (!string.IsNullOrEmpty(dailNumber))
                                {
                                    log.Info(" Number: " + dailNumber);
                                    string callerName = "";
                                    callerName = "contact: " + dailNumber;
                                    TelephonyApplication.MakeCall(dailNumber, false, null, null, "", callerName);
                                    microphonedevice.AudioEndpointVolume.Mute = false;
                                    btnMute.Icon = global::TaldeLia.Properties.Resources.icons8_mike_301;
                                }
                                else
                                {
                                    log.Error("Error: Data for  call is not in expected format.");
                                }
                            }
                            else
                            {
                                log.Error("Can not Execute Call due to missing manualdialmode with userole:" + Login.loginUserRole);
                            }

                        }


                        else if (messageData.EventType == "Broadcast Call")
                        {
                            JObject jObject = messageData.Data as JObject;
                            if (jObject != null)
                            {
                                Data broadcastdata = jObject.ToObject<Data>();
                                if (broadcastdata != null)
                                {
                                    string callerName = "";
                                    callerName = "Broadcast Call: " + broadcastdata.BroadcastNumber;

                                    string users = broadcastdata.UserList;

                                    log.Info("Broadcast Number: " + broadcastdata.BroadcastNumber);
                                    // The broadcast number is dialed with the UserList string
                                    // carried along under call type "Pa-List".
                                    TelephonyApplication.MakeCall(broadcastdata.BroadcastNumber, false, users, "Pa-List", "", callerName);
                                    microphonedevice.AudioEndpointVolume.Mute = false;
                                    btnMute.Icon = global::TaldeLia.Properties.Resources.icons8_mike_301;
                                }
                                else
                                {
                                    log.Error("Error: Failed to deserialize data for Broadcast Call.");
                                }
                            }
                            else
                            {
                                log.Error("Error: Data for Broadcast Call is not in expected object format.");
                            }

                        }
                        else if (messageData.EventType == "logout")
                        {
                            try
                            {
                                // Runs the same teardown as the submit button. For ROLE_OCADMIN,
                                // the password check reads txtLogoutPassword, so a web logout for
                                // that role succeeds only if the field already holds the right
                                // password.
                                logoutsubmitbuttonClick();
                            }
                            catch (Exception ex)
                            {
                                log.Info("error while logout from web:" + ex);

                            }

                        }
                        else if (messageData.EventType == "disposition form save" && "ROLE_AGENT" == Login.loginUserRole && isStartCallPressed == true)
                        {

                            log.Info("starcall is pressed in submit");

                            pjsua2xamarin.TelephonyApplication.webApi.setAvailableMode();
                            pjsua2xamarin.TelephonyApplication.webApi.GetAgentStatus();
                        }
                        else if (messageData.EventType == "Conference Call")
                        {

                            JObject jObject = messageData.Data as JObject;
                            if (jObject != null)
                            {
                                Data messageConferenceData = jObject.ToObject<Data>();
                                if (messageConferenceData != null)
                                {
                                    log.Info("isvideo:" + messageConferenceData.isVideoCall + ", accessCode:" + messageConferenceData.accessCode + ", Number: " + messageConferenceData.Number + " ");
                                    string callerName = "";
                                    callerName = messageConferenceData.Name;
                                    // bool.Parse accepts only "true" or "false" in any letter
                                    // case. A null or other value throws, and the outer catch
                                    // reports it in a dialog, so no call is made.
                                    TelephonyApplication.MakeCall(messageConferenceData.Number, bool.Parse(messageConferenceData.isVideoCall), messageConferenceData.accessCode, "X-Conferencecall", "", callerName);
                                    microphonedevice.AudioEndpointVolume.Mute = false;
                                    btnMute.Icon = global::TaldeLia.Properties.Resources.icons8_mike_301;
                                }
                                else
                                {
                                    log.Error("Error: Failed to deserialize data for uc conference.");
                                }
                            }
                            else
                            {
                                log.Error("Error: Data for uc conference is not in expected object format.");
                            }
                        }
                        else if (messageData.EventType == "ConnectBarging")
                        {
                            JObject jObject = messageData.Data as JObject;
                            if (jObject != null)
                            {
                                Data messageConnectBargindata = jObject.ToObject<Data>();
                                if (messageConnectBargindata != null)
                                {
                                    log.Info("number:" + messageConnectBargindata.ContactNumber + ",session uuid:" + messageConnectBargindata.SessionUuid + " ");

                                    // The session id and type are stored on the form before any
                                    // call action, so they hold the latest barging request even
                                    // when no new call is dialed.
                                    sessionUuid = messageConnectBargindata.SessionUuid;
                                    ConnectionType = messageConnectBargindata.Type;

                                    // There are three outcomes. An active call to a different
                                    // number is terminated; an active call to the same number
                                    // receives ConnectionType as DTMF digits; and a new call is
                                    // dialed only if currentActiveCall reads null when checked
                                    // below.
                                    if (TelephonyApplication.currentActiveCall != null && !TelephonyApplication.currentActiveCall.Number.Equals(messageConnectBargindata.ContactNumber))
                                    {
                                        log.Info("Relese Current call");
                                        TelephonyApplication.TerminateActiveCall(TelephonyApplication.currentActiveCall);
                                    }

                                    else if (TelephonyApplication.currentActiveCall != null && TelephonyApplication.currentActiveCall.Number.Equals(messageConnectBargindata.ContactNumber))
                                    {
                                        TelephonyApplication.currentActiveCall.dialDtmf(ConnectionType);
                                    }
                                    if (TelephonyApplication.currentActiveCall == null)
                                    {
                                        TelephonyApplication.MakeCall(messageConnectBargindata.ContactNumber, false, messageConnectBargindata.ContactNumber, messageData.EventType, "", "");

                                    }
                                    microphonedevice.AudioEndpointVolume.Mute = false;
                                }
                                else
                                {
                                    log.Info("data for connect bargin is null");
                                }

                            }
                            else
                            {
                                log.Error("Error: Data for Connect Barging is not in expected format.");
                            }
                        }

                        else if (messageData.EventType == "DisConnectBarging")
                        {
                            // Terminates whichever call is active, without comparing number or
                            // session id.
                            if (TelephonyApplication.currentActiveCall != null)
                            {
                                log.Info("Relese Current call");
                                TelephonyApplication.TerminateActiveCall(TelephonyApplication.currentActiveCall);
                            }
                            else
                            {
                                log.Error("Error: no Data for disconnecting the bargein call.. ");
                            }
                        }
                        else
                        {
                            log.Info("Unhandle Event Type Received:" + messageData.EventType);
                        }
                    }
                    else
                    {
                        log.Info("Not handle null Event type and data");
                    }
                }
                else
                {
                    log.Error("Error: Failed to deserialize message.");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in WebMessageReceived handler: " + ex.Message);
                MessageBox.Show("Error receiving message: " + ex.Message);
            }
        }


        /// <summary>
        /// Lays out the logout dialog inside logoutPanel and parents it to panel2. The 400x210
        /// panel is centered using primary screen bounds, so a 1920x1080 screen gives (760, 435).
        /// That point is applied in panel2's coordinates, not screen coordinates.
        /// </summary>
        public void ShowLogoutPanel()
        {
            logoutPanel.Size = new System.Drawing.Size(400, 210);
            int panelX = (Screen.PrimaryScreen.Bounds.Width - logoutPanel.Width) / 2;
            int panelY = (Screen.PrimaryScreen.Bounds.Height - logoutPanel.Height) / 2;
            logoutPanel.Location = new System.Drawing.Point(panelX, panelY);
            logoutPanel.BackColor = System.Drawing.Color.DarkGray;
            logoutPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;

            Label headerLabel = new Label
            {
                Text = "Logout Application",
                ForeColor = System.Drawing.Color.FromArgb(26, 32, 53),
                Font = new System.Drawing.Font("Nirmala UI", 16, System.Drawing.FontStyle.Bold),
                Location = new System.Drawing.Point(60, 8),
                Width = 260,
                Height = 40,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };

            // Read-only field showing the logged-in user name; only the password below is entered.
            TextBox txtusername = new TextBox
            {
                Location = new System.Drawing.Point(64, 54),
                BackColor = System.Drawing.Color.White,
                ForeColor = System.Drawing.Color.Black,
                Width = 260,
                Height = 35,
                Text = Login.loginUserName,
                Multiline = true,
                ReadOnly = true,
                Font = new System.Drawing.Font("Nirmala UI", 12, System.Drawing.FontStyle.Regular)
            };

            // txtLogoutPassword and btnLogoutSubmit are form fields, unlike the header and cancel
            // button created here. logoutsubmitbuttonClick reads this password field directly.
            txtLogoutPassword.Location = new System.Drawing.Point(64, 110);
            txtLogoutPassword.BackColor = System.Drawing.Color.White;
            txtLogoutPassword.ForeColor = System.Drawing.Color.Black;
            txtLogoutPassword.Width = 260;
            txtLogoutPassword.Height = 35;
            txtLogoutPassword.PasswordChar = '*';
            txtLogoutPassword.Multiline = true;
            txtLogoutPassword.Font = new System.Drawing.Font("Nirmala UI", 12, System.Drawing.FontStyle.Regular);
            txtLogoutPassword.TabIndex = 1;


            this.btnLogoutSubmit.Text = "submit";
            this.btnLogoutSubmit.Location = new System.Drawing.Point(64, 160);
            this.btnLogoutSubmit.BackColor = System.Drawing.Color.Green;
            this.btnLogoutSubmit.ForeColor = System.Drawing.Color.Black;
            this.btnLogoutSubmit.Font = new System.Drawing.Font("Nirmala UI", 10, System.Drawing.FontStyle.Regular);
            this.btnLogoutSubmit.Width = 120;
            this.btnLogoutSubmit.Height = 35;
            this.btnLogoutSubmit.TabIndex = 2;
            // Submit routes to logoutsubmitbuttonClick, the same path used by the web "logout"
            // event.
            this.btnLogoutSubmit.Click += (s, ev) => logoutsubmitbuttonClick();


            Button cancelButton = new Button
            {
                Text = "Cancel",
                Location = new System.Drawing.Point(204, 160),
                BackColor = System.Drawing.Color.IndianRed,
                ForeColor = System.Drawing.Color.Black,
                Font = new System.Drawing.Font("Nirmala UI", 10, System.Drawing.FontStyle.Regular),
                Width = 120,
                Height = 35,
                TabIndex = 3,

            };
            // Cancel only hides the panel, so any typed password remains in the field.
            cancelButton.Click += (s, ev) => logoutPanel.Visible = false;


            logoutPanel.Controls.Add(headerLabel);
            logoutPanel.Controls.Add(txtusername);
            logoutPanel.Controls.Add(txtLogoutPassword);
            logoutPanel.Controls.Add(btnLogoutSubmit);
            logoutPanel.Controls.Add(cancelButton);


            panel2.Controls.Add(logoutPanel);
        }

        /// <summary>
        /// Hangs up every call except ringing ones, looking each row's CallID up in
        /// ActiveCallManager. A row with no matching call is skipped. A failed hangup is logged as
        /// a warning, and the call is still disposed.
        /// </summary>
        private void disconnectCallOnLogout()
        {
            try
            {
                string callID = "";
                DataRow[] callrows = TelephonyApplication.activeCallData.getAllCallExceptRinging();
                if (callrows != null && callrows.Length > 0)
                {
                    foreach (DataRow row in callrows)
                    {
                        callID = row["CallID"].ToString();
                        ActiveCall call = ActiveCallManager.Instance.GetCall(callID);
                        if (call != null)
                        {
                            try
                            {
                                call.hangup(new CallOpParam(true));
                            }
                            catch (Exception ex)
                            {
                                log.Warn($"Call hangup failed for callid:{callID} Error:{ex.Message}");
                            }
                            call.Dispose();
                            // Clears only the local variable; the manager's own reference is not
                            // touched here.
                            call = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in disconnectCallOnLogout Error:{0}", ex));
            }
        }

        /// <summary>
        /// Saves the scratch pad to "&lt;user&gt;_notepad.txt" under the app data root; user "op1"
        /// gives op1_notepad.txt. WriteAllText replaces the whole file, but blank or
        /// whitespace-only text skips the write, so an existing file keeps its earlier contents.
        /// </summary>
        private void saveScrachPadData()
        {
            try
            {
                string notepadfilepath = Path.Combine(AppPaths.GetAppDataRoot(), Login.loginUserName + "_notepad.txt");
                if (!string.IsNullOrWhiteSpace(scratchPad.Text))
                {
                    File.WriteAllText(notepadfilepath, scratchPad.Text);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error saving ScratchPad file: {0}", ex));
            }
        }
        /// <summary>
        /// Logs out and ends the process. ROLE_OCADMIN must enter a non-empty password that matches
        /// the login password; every other role passes regardless of the field. The teardown order
        /// is: remove buddy, save scratch pad, hide the panel and delete parked calls, set logout
        /// mode on the server, stop polling, hang up calls, stop the network monitor, confirm, stop
        /// telephony, then Environment.Exit.
        /// </summary>
        private void logoutsubmitbuttonClick()
        {
            try
            {
                log.Info($"Logout Executed by User:{Login.loginUserName}({Login.loginExtension})");
                string loginUserName = Login.loginUserName;
                string password = txtLogoutPassword.Text;

                // string.Equals compares ordinally, so the password match is case-sensitive.
                if ((!string.IsNullOrEmpty(password) && string.Equals(Login.loginPassword, password)) || Login.loginUserRole != "ROLE_OCADMIN")
                {
                    removeBuddy();
                    saveScrachPadData();

                    // Marks the user as paused before teardown begins; the process ends at Exit,
                    // so nothing else reads it afterward.
                    isBreakPausePressed = true;

                    logoutPanel.Visible = false;
                    TelephonyApplication.deletingAllParkedCalls();
                    pjsua2xamarin.TelephonyApplication.webApi.setLogOutMode();
                    pjsua2xamarin.TelephonyApplication.webApi.StopApiPolling();
                    pjsua2xamarin.TelephonyApplication.HangupAllCalls();
                    NetworkMonitor.Instance.Stop();
                    // The dialog is modal, so TelephonyApplication.stop and Environment.Exit wait
                    // until the user presses OK.
                    MessageBox.Show("Logout Successful!!\n\nWait..\nApplication will be close after Release the Resource..", "Logout Application..", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    TelephonyApplication.stop();
                    Environment.Exit(0);
                }
                else
                {
                    MessageBox.Show("Invalid Credentials!", "Logout Message...", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // An exception at any step skips the remaining steps, leaving the process running
                // with whatever was already torn down.
                log.Error(string.Format("Exception in closing Application:{0}", ex));
            }
        }

        /// <summary>
        /// Emulates a placeholder with gray text. Entering clears it only when the text still
        /// equals the placeholder, and leaving with an empty box restores it. Each call attaches a
        /// new pair of handlers to the box.
        /// </summary>
        private void SetPlaceholder(TextBox textBox, string placeholderText)
        {
            textBox.Text = placeholderText;
            textBox.ForeColor = System.Drawing.Color.Gray;

            textBox.Enter += (s, e) =>
            {
                if (textBox.Text == placeholderText)
                {
                    textBox.Text = "";
                    textBox.ForeColor = System.Drawing.Color.Black;
                }
            };

            textBox.Leave += (s, e) =>
            {
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.Text = placeholderText;
                    textBox.ForeColor = System.Drawing.Color.Gray;
                }
            };
        }


        /// <summary>
        /// Sets the agent's status from the clicked menu item's text. "Break" and "Manual" are
        /// matched exactly, and any other text means Available. A sender that is not a
        /// ToolStripMenuItem gives null, and the resulting exception is caught and logged.
        /// </summary>
        private void ContextSubMenuItem_Click2(object sender, EventArgs e)
        {
            try
            {
                if (!NetworkMonitor.Instance.IsNetworkUp)
                {
                    MessageBox.Show("Not Supported!!\n\nCurrently System not support due to network down.", "Network issue..", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                ToolStripMenuItem selectedMenuItem = sender as ToolStripMenuItem;

                if (selectedMenuItem.Text == "Break")
                {
                    // Break sets only isBreakPausePressed and leaves the manual flag unchanged.
                    // The queue checkboxes are enabled only in this mode, and only when
                    // queueStatusMap has entries.
                    pjsua2xamarin.TelephonyApplication.webApi.setbreakInMode();
                    MessageBox.Show(Login.loginUserName + " is on Break", "Break...", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    userStatus.Text = "Break";
                    isBreakPausePressed = true;
                    if (TelephonyApplication.queueStatusMap.Count != 0)
                    {
                        atChkBox.Enabled = true;
                        asChkBox.Enabled = true;
                        avChkBox.Enabled = true;
                    }
                }
                else if (selectedMenuItem.Text == "Manual")
                {
                    log.Info("Operator=" + Login.loginUserName + " Execute Manual Mode");
                    // Manual clears isStartCallPressed, which blocks "disposition form save" web
                    // events. It sets isManualDialPressed, which lets a ROLE_AGENT dial through
                    // the "Call" web event.
                    isStartCallPressed = false;
                    isManualDialPressed = true;
                    isBreakPausePressed = false;

                    pjsua2xamarin.TelephonyApplication.webApi.setManualDialMode();
                    MessageBox.Show(Login.loginUserName + " is on Manual Mode", "Manual Mode...", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    userStatus.Text = "Manual";
                    if (TelephonyApplication.queueStatusMap.Count != 0)
                    {
                        atChkBox.Enabled = false;
                        asChkBox.Enabled = false;
                        avChkBox.Enabled = false;
                    }
                }
                else
                {
                    // Available clears the break and manual flags but leaves isStartCallPressed as
                    // it was, and disables the queue checkboxes.
                    isBreakPausePressed = false;

                    isManualDialPressed = false;

                    pjsua2xamarin.TelephonyApplication.webApi.setAvailableMode();
                    userStatus.Text = "Available";
                    MessageBox.Show(Login.loginUserName + " is on Available", "Available...", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    log.Info("startcall in available btn");

                    if (TelephonyApplication.queueStatusMap.Count != 0)
                    {
                        atChkBox.Enabled = false;
                        asChkBox.Enabled = false;
                        avChkBox.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in ContextSubMenuItem_Click2 Error:{0}", ex));
            }

        }


    }
}
