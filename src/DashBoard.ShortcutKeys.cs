/*
 * Handles the dashboard's keyboard shortcuts and its queue checkboxes. ProcessCmdKey sees keys
 * before the focused control and takes Escape (hang up) and Enter (dial, submit or transfer).
 * Form_KeyDown then handles the function keys by finding the shortcut button whose text carries
 * the key's label in parentheses, clicking it and running that key's own call action. Both paths
 * first check enterKeyOverLasp and then break mode (isBreakPausePressed), which blocks keys unless
 * the logout panel is open. Call actions read rows from TelephonyApplication.activeCallData,
 * usually only the first row, and resolve them to live calls through ActiveCallManager. The three
 * AS/AT/AV checkboxes mirror queueStatusMap, and in break mode the selected queue keys are posted
 * to the web API.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Threading.Timer;
using MaterialSkin;
using MaterialSkin.Controls;
using pjsua2xamarin;
using Newtonsoft.Json;
using log4net;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.WinForms;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using log4net.Core;


namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// With entries in queueStatusMap, the change is forwarded to HandleCheckboxChanged. With
        /// an empty map, the feature is refused and all three boxes are cleared. Clearing asChkBox
        /// from inside its own handler raises this handler again. suppressCheckEvent is set around
        /// the three assignments so that the nested run, which still finds the map empty, returns
        /// at the check below instead of showing the message a second time.
        /// </summary>
        private void asChkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (TelephonyApplication.queueStatusMap.Count > 0)
            {
                HandleCheckboxChanged();
            }
            else
            {
                if(suppressCheckEvent) return;
                MessageBox.Show(
                    "Not Supported!!\n\n" +
                    "Currently System not support this feature.",
                    "Changing Queue..",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation
                );

                suppressCheckEvent = true;
                avChkBox.Checked = false;
                atChkBox.Checked = false;
                asChkBox.Checked = false;
                suppressCheckEvent =  false;
            }
        }

        /// <summary>
        /// Copies queueStatusMap onto the three checkboxes through the GUI update queue. Each key
        /// is split on '_' and its third piece picks the box. For example, "sales_101_AS" with
        /// value true gives parts[2] = "AS", so asChkBox becomes checked. Keys with fewer than
        /// three pieces, or whose third piece is not AS, AT or AV in any case, are skipped. When
        /// several keys share a code, the last one enumerated sets the box. Errors are logged
        /// inside the queued action.
        /// </summary>
        public void fetchOperatorQueueStatus()
        {
            EnqueueGUIUpdate(new Action(() =>
            {
                try
                {
                    if (TelephonyApplication.queueStatusMap.Count > 0)
                    {
                        foreach (var kvp in TelephonyApplication.queueStatusMap)
                        {
                            string key = kvp.Key;
                            bool value = kvp.Value;

                            var parts = key.Split('_');
                            // Only parts[2] is read here, so "a_b_AS_x" still counts as AS.
                            // GetQueueKeysBySuffix, by contrast, matches only keys that end in
                            // "_AS".
                            if (parts.Length >= 3)
                            {
                                var modeCode = parts[2];

                                switch (modeCode.ToUpper())
                                {
                                    case "AS":
                                        // Setting Checked raises CheckedChanged only when the
                                        // value actually changes. Disabling the box and drawing it
                                        // flat stops the operator from toggling it by hand
                                        // afterwards.
                                        asChkBox.Checked = value;
                                        asChkBox.Enabled = false;
                                        asChkBox.FlatStyle = FlatStyle.Flat;
                                        break;
                                    case "AT":
                                        atChkBox.Checked = value;
                                        atChkBox.Enabled = false;
                                        atChkBox.FlatStyle = FlatStyle.Flat;
                                        break;
                                    case "AV":
                                        avChkBox.Checked = value;
                                        avChkBox.Enabled = false;
                                        avChkBox.FlatStyle = FlatStyle.Flat;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"Error in fetchOperatorQueueStatus Error:{ex}");
                }
            }));

        }

        /// <summary>
        /// Sends the whole set of keys for every checked box, not just the box that changed. It
        /// does this only in break mode with a non-empty map; otherwise it does nothing. For
        /// example, with AS and AV checked and map keys "q1_AS", "q2_AT" and "q3_AV", the body is
        /// {"stringId": ["q1_AS","q3_AV"]}. With no box checked, it is {"stringId": []}.
        /// </summary>
        private void HandleCheckboxChanged()
        {
            try
            {
                if (isBreakPausePressed && TelephonyApplication.queueStatusMap.Count > 0)
                {
                    // Get all keys that end with AS/AT/AV
                    List<string> selectedKeys = new List<string>();
                    
                    if (asChkBox.Checked)
                    {
                        selectedKeys.AddRange(GetQueueKeysBySuffix("AS"));
                    }
                    
                    if (atChkBox.Checked)
                    {
                        selectedKeys.AddRange(GetQueueKeysBySuffix("AT"));
                    }
                    
                    if (avChkBox.Checked)
                    {
                        selectedKeys.AddRange(GetQueueKeysBySuffix("AV"));
                    }
                    
                    // Make sure keys are unique
                    selectedKeys = selectedKeys.Distinct().ToList();

                    // Build JSON payload
                    string json = "{\"stringId\": [" +
                                  string.Join(",", selectedKeys.Select(id => $"\"{id}\"")) +
                                  "]}";

                    log.Info("queue data to send:" + json);

                    // Send the request
                    TelephonyApplication.webApi.addQueue(json);
                }
            }
            catch (Exception ex)
            {
                log.Error($"Error in HandleCheckboxChanged Error:{ex}");
            }

        }

        /// <summary>
        /// Returns every map key that ends in an underscore followed by the suffix, ignoring case,
        /// so "q1_as" matches "AS". The underscore is part of the test, so "q1AS" does not match.
        /// Order follows the map's enumeration.
        /// </summary>
        private List<string> GetQueueKeysBySuffix(string suffix)
        {
            return TelephonyApplication.queueStatusMap
                .Where(kvp => kvp.Key.EndsWith("_" + suffix, StringComparison.OrdinalIgnoreCase))
                .Select(kvp => kvp.Key)
                .ToList();
        }

        /// <summary>
        /// Turns a key into the label used inside a shortcut button's parentheses. Only Enter,
        /// Escape and F1 to F12 have labels; any other key gives "", which callers treat as no
        /// shortcut. Keys.Return and Keys.Enter share one value, so both give "Enter".
        /// ProcessCmdKey passes keyData, which carries modifier bits, so Shift+F1 gives "".
        /// Form_KeyDown passes e.KeyCode, which has no modifiers, so Shift+F1 gives "F1" there.
        /// </summary>
        private string GetKeyText(Keys key)
        {
            try
            {
                switch (key)
                {
                    case Keys.Return: return "Enter";
                    case Keys.Escape: return "Escape";
                    case Keys.F1: return "F1";
                    case Keys.F2: return "F2";
                    case Keys.F3: return "F3";
                    case Keys.F4: return "F4";
                    case Keys.F5: return "F5";
                    case Keys.F6: return "F6";
                    case Keys.F7: return "F7";
                    case Keys.F8: return "F8";
                    case Keys.F9: return "F9";
                    case Keys.F10: return "F10";
                    case Keys.F11: return "F11";
                    case Keys.F12: return "F12";
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error($"Get Key Error:{e}");
            }
            return "";
        }
        

        /// <summary>
        /// Answers the first row of the ringing-calls table. Its CallID is resolved through
        /// ActiveCallManager, and true is returned once a live call is found and handed to
        /// AnswerCallonBtn. No ringing rows, or a CallID with no live call, returns false. status
        /// is set before AnswerCallonBtn runs, so an exception thrown inside that call is logged
        /// and the method still returns true.
        /// </summary>
        private bool answerCallWithKey()
        {
            bool status = false;
            try
            {
                log.Info($"Initiating answerCallWithKey to Pickup Call for Answer");

                var ringingCalls = TelephonyApplication.activeCallData.getRinginCallsData();
                if (ringingCalls != null && ringingCalls.Length > 0)
                {
                    log.Info("Executing Start Enter Pickup Call for Answer callid:" + ringingCalls[0]["CallID"].ToString());
                    var callToAnswer = ActiveCallManager.Instance.GetCall(ringingCalls[0]["CallID"].ToString());
                    if (callToAnswer != null)
                    {
                        status = true;
                        TelephonyApplication.AnswerCallonBtn(callToAnswer, ringingCalls[0]["CallID"].ToString());
                    }
                    else
                    {
                        log.Info($"No Active Call found with answerCallWithKey to Pickup Call Answer callid:{ringingCalls[0]["CallID"]}");
                    }

                    log.Info($"Executing Completed Enter Pickup Call for Answer callid:{ringingCalls[0]["CallID"]}");
                }

                log.Info($"Completed answerCallWithKey to Pickup Call for Answer");
            }
            catch (Exception ex)
            {
                log.Error($"Error in answerCallWithKey issue Error:{ex}");
            }
            return status;
        }

        /// <summary>
        /// Runs before the focused control gets the key, so it can take Escape and Enter away from
        /// text boxes and grids. Returning true marks the key as handled, and WinForms then raises
        /// no KeyDown for it, so Form_KeyDown never sees keys consumed here. Escape and Enter are
        /// handled only for ROLE_AGENT and ROLE_OCADMIN; every other key and role goes to the base
        /// class.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (!enterKeyOverLasp)
            {

                if (isBreakPausePressed)
                {
                    // In break mode every key is swallowed unless the logout panel is open. While
                    // the panel is open, keys, including Enter, take the normal base path, so
                    // Enter does not reach logoutsubmitbuttonClick through this method in break
                    // mode.
                    if (!logoutPanel.Visible)
                    {
                        log.Info($"Could not continue process due to in breaking mod");
                        return true;
                    }
                }
                else
                {
                    if (Login.loginUserRole == "ROLE_AGENT" || Login.loginUserRole == "ROLE_OCADMIN")
                    {
                        // Escape first flashes and clicks the button labelled "(Escape)", then
                        // hangs up one call: the first talking row if there is one, otherwise the
                        // first held row. Only row 0 is used, so with two talking calls one press
                        // ends one of them. The key is consumed even when nothing is hung up.
                        if (keyData == Keys.Escape)
                        {
                            HandleShortcutButton(keyData);
                            try
                            {
                                var talkingCalls = TelephonyApplication.activeCallData.getTalkingCallsData();
                                if (talkingCalls != null && talkingCalls.Length > 0)
                                {
                                    log.Info($"Executing Start ESC for Talking call Disconnect callid:{talkingCalls[0]["CallID"]} CallState:{talkingCalls[0]["CallState"]}");
                                    ActiveCall callToHangup = ActiveCallManager.Instance.GetCall(talkingCalls[0]["CallID"].ToString());
                                    log.Info($"Execute ESC for Talk call on for termination callid:[{callToHangup?.uuid}]-[{talkingCalls[0]["CallID"]}]" );
                                    if (callToHangup != null)
                                    {
                                        // The static Equals compares the boxed cell value with the
                                        // string, so it is true only when the cell holds the text
                                        // "Conference".
                                        if (Equals(talkingCalls[0]["CallState"], "Conference"))
                                        {
                                            log.Info($"Executing Disconnect Conference callid and total conference count = {talkingCalls.Length}");
                                            TelephonyApplication.TerminateCall(callToHangup, talkingCalls[0]["CallID"].ToString());
                                            // After a conference leg is ended, the first row that
                                            // getSelectedConferenceCallsData returns for that
                                            // CallID is marked Talking and Active again in the
                                            // call table.
                                            var holdConfReTalkCalls = TelephonyApplication.activeCallData.getSelectedConferenceCallsData(talkingCalls[0]["CallID"].ToString());
                                            if (holdConfReTalkCalls != null && holdConfReTalkCalls.Length > 0)
                                            {
                                                var dataToUpdate = new Dictionary<string, object>
                                                {
                                                    { "CallState", "Talking" },
                                                    { "Active", true }
                                                };
                                                TelephonyApplication.activeCallData.UpdateRowByCallID(holdConfReTalkCalls[0]["CallID"].ToString(), dataToUpdate);
                                            }
                                        }
                                        else
                                        {
                                            TelephonyApplication.TerminateCall(callToHangup, talkingCalls[0]["CallID"].ToString());
                                        }
                                    }
                                    log.Info("Executing Completed ESC for Disconnect callid:" + talkingCalls[0]["CallID"].ToString());

                                }
                                else
                                {
                                    var holdingCalls = TelephonyApplication.activeCallData.getHoldCallsData();
                                    if (holdingCalls != null && holdingCalls.Length > 0)
                                    {
                                        log.Info($"Executing Start ESC for Hold call Disconnect callid:{holdingCalls[0]["CallID"]} CallState:{holdingCalls[0]["CallState"]}");
                                        ActiveCall callHoldToHangup = ActiveCallManager.Instance.GetCall(holdingCalls[0]["CallID"].ToString());
                                        log.Info($"Execute ESC for Hold call on for termination callid:[{callHoldToHangup?.uuid}]-[{holdingCalls[0]["CallID"]}]");
                                        if (callHoldToHangup != null)
                                        {
                                            TelephonyApplication.TerminateCall(callHoldToHangup, holdingCalls[0]["CallID"].ToString());
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error($"On Escape Key Execution Gettting Error:{ex}");
                            }
                            return true;
                        }
                        else if (keyData == Keys.Return)
                        {
                            try
                            {
                                // Enter acts only in manual-dial mode, in start-call mode with
                                // exactly one active call, or for ROLE_OCADMIN. Otherwise it is
                                // swallowed with no effect, because true is still returned. Inside
                                // this branch, an open logout panel takes priority over the
                                // add-contact panel, and either panel takes priority over dialing.
                                if (isManualDialPressed || (isStartCallPressed && TelephonyApplication.callSummary.getActiveCalls() == 1) || Login.loginUserRole == "ROLE_OCADMIN")
                                {
                                    if (logoutPanel.Visible)
                                    {
                                        logoutsubmitbuttonClick();
                                    }
                                    else if (addContactPnl.Visible)
                                    {
                                        btnContactSubmit_click();
                                    }
                                    else
                                    {
                                        // With the scratch pad shown and an empty dial box, Enter
                                        // goes to the base class so the focused control receives
                                        // it, and no call action runs.
                                        if(tabScratchPadPanel.Visible && String.IsNullOrEmpty(textBox1.Text)) return base.ProcessCmdKey(ref msg, keyData); 

                                        HandleShortcutButton(keyData);



                                        // Any pending two-call conference is turned into a
                                        // transfer first. That transfer is sent about 1.5 s later,
                                        // so the dialing below goes ahead before it, and it runs
                                        // whatever the debounce decides.
                                        if (transferConferenceCall())
                                        {
                                            log.Info("Confernce Call Transfer Executed Sucessfully");
                                        }

                                      
                                        // lastEnterPress is updated on every press that reaches
                                        // this point, even ignored ones, so repeated presses keep
                                        // pushing the window forward. With a one-second window and
                                        // no recent press, presses at 0 s, 0.6 s and 1.3 s act
                                        // only on the first: 0.6 s is 0.6 after 0, and 1.3 s is
                                        // 0.7 after 0.6.
                                        if (DateTime.Now - lastEnterPress > debounceTime)
                                        {
                                            // Text in the dial box wins over a selected contact;
                                            // btnCall's click does the dialing.
                                            if (!string.IsNullOrEmpty(textBox1.Text))
                                            {
                                                btnCall.PerformClick();
                                            }
                                            else
                                            {
                                                if (dataGridViewContacts.SelectedRows.Count > 0)
                                                {
                                                    EnqueueGUIUpdate(new Action(() =>
                                                    {
                                                        var selectedRow = dataGridViewContacts.SelectedRows[0];

                                                        // Only a visible selected row is dialed. Afterwards,
                                                        // both search boxes and both grid selections are
                                                        // cleared, so a later Enter with an empty dial box
                                                        // finds no selection and does not dial the same
                                                        // contact again.
                                                        if (selectedRow.Visible)
                                                        {
                                                            string contactNumer = selectedRow.Cells["Contact"].Value.ToString();
                                                            string contactName = selectedRow.Cells["Name"].Value.ToString();

                                                            TelephonyApplication.MakeCall(contactNumer, false, null, null, "", contactName);

                                                            txtContactSearch.Text = "";
                                                            txtCdrsSearch.Text = "";
                                                            dataGridViewContacts.ClearSelection();
                                                            dataGridViewCdrs.ClearSelection();
                                                        }
                                                    }));
                                                }

                                            }

                                        }

                                        lastEnterPress = DateTime.Now;
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                log.Error($"On Enter Key Execution Gettting Error:{ex}");
                            }

                            return true;
                        }

                    }


                }

            }
            else
            {
                log.Info($"on ProcessCmdKeyOverLaps Actions Can Not Perform this key:{keyData}");
            }


            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Clicks the first shortcut button whose text carries the key's label in parentheses, with
        /// a 200 ms highlight. The regex is lazy, so "Hold\n(F6) (x)" gives "F6". The comparison
        /// ignores case. A key with no label never matches, so no button is touched and false is
        /// returned. Only the first matching button is clicked, even if later buttons carry the
        /// same label.
        /// </summary>
        private bool HandleShortcutButton(Keys keyData)
        {
            try
            {
                foreach (Button btn in shortcutButtons)
                {
                    if (!string.IsNullOrEmpty(GetKeyText(keyData)))
                    {
                        var match = Regex.Match(btn.Text, @"\((.*?)\)");
                        if (match.Success && match.Groups[1].Value.Equals(GetKeyText(keyData), System.StringComparison.OrdinalIgnoreCase))
                        {
                            btn.BackColor = System.Drawing.Color.YellowGreen;
                            btn.ForeColor = System.Drawing.Color.Black;
                            btn.PerformClick();
                            // Reset after a brief delay
                            Task.Delay(200).ContinueWith(_ => Invoke(new Action(() =>
                            {
                                btn.BackColor = System.Drawing.Color.MediumSeaGreen;
                                btn.ForeColor = System.Drawing.Color.Black;
                            })));
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                log.Error($"Error in HandleShortcutButton Error:{ex}");
            }
            return false;
        }


        /// <summary>
        /// Runs action once on a thread-pool thread 500 ms after the call, then runs callback. The
        /// timer is one-shot (its period is Timeout.Infinite) and disposes itself on entry; timer
        /// is declared null first so the lambda can refer to it. An exception from action is logged
        /// and callback still runs, but callback sits outside the try. Neither runs on the UI
        /// thread, so touching controls from them needs marshalling such as Invoke.
        /// </summary>
        public void ExecuteAfter1Second(Action action, Action callback = null)
        {

            Timer timer = null;
            timer = new Timer((state) =>
            {
                timer.Dispose(); // Stop the timer after executing
                try
                {
                    action?.Invoke();
                }
                catch (Exception ex)
                {
                    log.Error("(1) Error in ExecuteAfter1Second: " + ex);
                }
                callback?.Invoke(); // Call the callback, if provided
            }, null, 500, Timeout.Infinite);
        }
        /// <summary>
        /// Waits delayMs, then runs action. When called from the UI thread, the await resumes on
        /// that thread through the WinForms synchronization context, so action can touch controls.
        /// Form_KeyDown does not await it, so the key handler returns at once and the action runs
        /// about 500 ms later. Exceptions from action are logged, not passed to the caller.
        /// </summary>
        public async Task ExecuteAfterDelayAsync(Action action, int delayMs = 500)
        {
            try
            {
                await Task.Delay(delayMs);
                action?.Invoke();         // Execute the action
            }
            catch (Exception ex)
            {
                log.Error($"Error in ExecuteAfterDelayAsync: {ex}");
            }
        }


        /// <summary>
        /// Uses the same one-shot 500 ms thread-pool timer as ExecuteAfter1Second, but passes
        /// parameter to action and has no callback. parameter is captured at the call, and its
        /// ToString appears in the error log.
        /// </summary>
        public void ExecuteAfter1SecondHold<T>(Action<T> action, T parameter)
        {
            Timer timer = null;
            timer = new Timer((state) =>
            {
                timer.Dispose(); // Stop the timer after executing
                try
                {
                    action?.Invoke(parameter);
                }  catch (Exception ex)
                {
                    log.Error($"Error in delayed execution for type {parameter} Error:{ex}");
                }
            }, null, 500, Timeout.Infinite);
        }

        /// <summary>
        /// Handles any key that ProcessCmdKey lets through and that matches a shortcut button's
        /// parenthesised label. The matching button is coloured and clicked, and then the switch
        /// below runs that key's own work as well. Keys with no matching button do nothing here.
        /// SuppressKeyPress stops a handled key from reaching the focused control as a character.
        /// </summary>
        public void Form_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (enterKeyOverLasp)
                {
                    log.Info($"OverLaps Actions Can Not Perform this key:{e.KeyValue}");
                    return;
                }

                // This is the same break-mode rule as in ProcessCmdKey: shortcuts are blocked
                // unless the logout panel is open.
                if (isBreakPausePressed && !logoutPanel.Visible)
                {
                    log.Info($"Could not continue process due to in breaking mod");
                    e.SuppressKeyPress = true;
                    return;
                }

                // Check if the key matches any button shortcut
                bool isShortcut = false;
                foreach (Button btn in shortcutButtons)
                {
                    // Parse the keyboard shortcut from button text
                    var match = Regex.Match(btn.Text, @"\((.*?)\)");
                    if (match.Success && match.Groups[1].Value.Equals(GetKeyText(e.KeyCode), System.StringComparison.OrdinalIgnoreCase))
                    {
                        isShortcut = true;

                        // Highlight the button
                        // Set appropriate back color based on the button's state/function
                        if (tabScratchPadPanel.Visible && string.IsNullOrEmpty(textBox1.Text) && GetKeyText(e.KeyCode).Equals("Enter"))
                        {
                            log.Info($"Could not press enter key");
                            return;
                        }
                        else if (String.IsNullOrEmpty(WebApi.ibe) && GetKeyText(e.KeyCode).Equals("F8"))
                        {
                            // Interruption button - use red if interruption isn't available
                            btn.BackColor = System.Drawing.Color.Red;
                        }
                        else if (String.IsNullOrEmpty(WebApi.cpp) && GetKeyText(e.KeyCode).Equals("F11"))
                        {
                            // Hold/Park button - use red if park/unpark code isn't configured
                            btn.BackColor = System.Drawing.Color.Red;
                        }
                        else if (GetKeyText(e.KeyCode).Equals("F12"))
                        {
                            // Mute/Ringer button - use special colors based on current state
                            btn.BackColor = System.Drawing.Color.YellowGreen;
                            // Update ringer text based on current mute state
                            if (!IsMute)
                            {
                                btn.Text = "Ringer Off\n(F12)";
                            }
                            else
                            {
                                btn.Text = "Ringer On\n(F12)";
                            }
                        }
                        else
                        {
                            // Standard highlight color for other buttons
                            btn.BackColor = System.Drawing.Color.YellowGreen;
                        }

                        btn.ForeColor = System.Drawing.Color.Black;

                        // Trigger the button click event
                        btn.PerformClick();

                        // Reset the button color after a short delay
                        Task.Delay(200).ContinueWith(_ => Invoke(new Action(() =>
                        {
                            // Every button is reset to the same colour, so the red shown for an
                            // unconfigured F8 or F11 lasts only 200 ms.
                            btn.BackColor = System.Drawing.Color.MediumSeaGreen;
                            btn.ForeColor = System.Drawing.Color.Black;
                        })));

                        // Break the loop since we found the matching button
                        break;
                    }
                }

                // If shortcut was processed, handle or update UI as needed
                if (isShortcut)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.F1:
                            // F1 empties the dial box and all three search boxes and clears both
                            // grid selections.
                            textBox1.Text = "";
                            txtContactSearch.Text = "";
                            txtCdrsSearch.Text = "";
                            txtParkedCallsSearch.Text = "";
                            dataGridViewContacts.ClearSelection();
                            dataGridViewCdrs.ClearSelection();
                            e.SuppressKeyPress = true;

                            break;
                        case Keys.F2:
                            // F2 puts focus in the dial box and clears the contact and call-record
                            // searches and both grid selections.
                            textBox1.Focus();
                            txtContactSearch.Text = "";
                            txtCdrsSearch.Text = "";
                            dataGridViewContacts.ClearSelection();
                            dataGridViewCdrs.ClearSelection();

                            e.SuppressKeyPress = true;

                            break;

                        case Keys.F3:
                            //Contacts pannel prefer F3
                            tabCdrsgridPanel.Hide();
                            tabDSSPanel.Hide();
                            tabParkedCallsgridPanel.Hide();
                            tabScratchPadPanel.Hide();

                            // F3 shows only the contacts grid: the other four panels are hidden,
                            // the contacts tab button turns green with white text, and the other
                            // four tab buttons go back to light blue. showContactsData runs before
                            // the panel is shown.
                            showContactsData();
                            tabContactgridPanel.Show();
                            txtContactSearch.Focus();

                            buttonShowContacts.BackColor = System.Drawing.Color.Green;
                            buttonShowContacts.ForeColor = Color.White;

                            buttonShowCdrs.BackColor = System.Drawing.Color.LightSkyBlue;
                            buttonShowCdrs.ForeColor = System.Drawing.Color.Black;
                            buttonShowDss.BackColor = System.Drawing.Color.LightSkyBlue;
                            buttonShowDss.ForeColor = System.Drawing.Color.Black;
                            buttonShowParkedCalls.BackColor = System.Drawing.Color.LightSkyBlue;
                            buttonShowParkedCalls.ForeColor = System.Drawing.Color.Black;
                            buttonScratchPad.BackColor = System.Drawing.Color.LightSkyBlue;
                            buttonScratchPad.ForeColor = System.Drawing.Color.Black;


                            e.SuppressKeyPress = true;
                            break;


                        case Keys.F4:
                            //CallTransfer
                            if (transferConferenceCall())
                            {
                                log.Info("Confernce Call Transfer Executed Sucessfully");
                            }

                            string dailerText = textBox1.Text;
                            string contactNumberText = "";
                            // Set the contact number
                            try
                            {
                                if (dataGridViewContacts.SelectedRows.Count > 0)
                                {
                                    // Get the index of the selected row
                                    int selectedRowIndex = dataGridViewContacts.SelectedRows[0].Index;

                                    // Fetch the value of the specific cell within the selected row, e.g., the "Contact" column
                                    contactNumberText = dataGridViewContacts.Rows[selectedRowIndex].Cells["Contact"].Value.ToString();
                                    log.Info("Getting dataGridViewContacts Searching contact:" + txtContactSearch.Text);
                                    txtContactSearch.Text = "";
                                }
                                else
                                {
                                    contactNumberText = txtContactSearch.Text;
                                    log.Info("Getting txtContactSearch Searching contact:" + contactNumberText);
                                }

                            }
                            catch (Exception ex)
                            {
                                log.Error($"Finding Error in txtContactSearch then take default SearchContact from txtContactSearch:{txtContactSearch.Text}  Error:{ex}");
                                // If reading the cell throws, for example when its Value is null,
                                // the search text is used instead.
                                contactNumberText = txtContactSearch.Text;
                            }

                            excuteTransfer(dailerText, contactNumberText);


                            // The dial box and contact search are cleared and the
                            // attended-transfer button is hidden, whatever the transfer's outcome.
                            textBox1.Text = "";
                            txtContactSearch.Text = "";
                            btnattendTxfr.Hide();
                            e.SuppressKeyPress = true;

                            break;

                        case Keys.F5:
                            //retrive
                            retriveProgressCall();

                            btnattendTxfr.Hide();
                            e.SuppressKeyPress = true;
                            break;

                        case Keys.F6:
                            setholdCall();
                            e.SuppressKeyPress = true;
                            break;

                        case Keys.F7:
                            threepartyConference();
                            e.SuppressKeyPress = true;
                            break;
                        case Keys.F8:
                            // Interrupt runs only when WebApi.ibe has a value; the key is consumed
                            // either way.
                            if (!String.IsNullOrEmpty(WebApi.ibe))
                            {
                                btnintrupt_Click();
                            }
                            e.SuppressKeyPress = true;
                            break;
                        case Keys.F9:
                            // F9 answers after a 500 ms delay. The returned task is dropped, so
                            // this handler finishes first.
                            ExecuteAfterDelayAsync(() =>
                            {
                                AnswerAnyCalls();
                            });
                            e.SuppressKeyPress = true;
                            break;
                        case Keys.F10:
                            // F10 toggles hold after the same 500 ms, un-awaited delay.
                            ExecuteAfterDelayAsync(() =>
                            {
                                toggleHoldUnhold();
                            });

                            e.SuppressKeyPress = true;
                            break;
                        case Keys.F11:

                            // Parking runs only when WebApi.cpp has a value; otherwise the missing
                            // code is logged.
                            if (!String.IsNullOrEmpty(WebApi.cpp))
                            {
                                initiatePark();
                            }
                            else
                            {
                                log.Error("Missing Park/UnPark code on System");
                            }
                            e.SuppressKeyPress = true;
                            break;
                        case Keys.F12:
                            SetMute(!IsMute);
                            e.SuppressKeyPress = true;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error in function Form_KeyDown:  Error:" + ex.ToString());
            }

        }

        /// <summary>
        /// Answers the first row getAcdCalls returns for type, after turning any conference pair
        /// into a transfer. The result of GetCall, null for a CallID with no live call, goes
        /// straight to AnswerCallonBtn along with the id. Nothing happens when the list is null or
        /// empty.
        /// </summary>
        private void AnswerACDCalls(string type)
        {

            try
            {
                string callid = "";
                if (transferConferenceCall())
                {
                    log.Info("On AnswerACDCalls Confernce Call Transfer Executed Sucessfully");
                }
                var sortedFilterCallData = TelephonyApplication.activeCallData.getAcdCalls(type);
                if (sortedFilterCallData != null && sortedFilterCallData.Length > 0)
                {
                    callid = sortedFilterCallData[0]["CallID"].ToString();
                    log.Info("On Answer ACD Call getting callid to answer:" + callid);
                    TelephonyApplication.AnswerCallonBtn(ActiveCallManager.Instance.GetCall(callid), callid);
                }

            }
            catch (Exception ex)
            {
                log.Error($"error in function AnswerACDCalls:{type} Error:{ex}");
            }
        }

        /// <summary>
        /// Follows the same flow as AnswerACDCalls but takes the first row of
        /// getFilteredSortedRowsQueueCallsData. F9 runs it after its delay. Because the transfer
        /// inside transferConferenceCall waits 1.5 s, the answer request here is sent before that
        /// transfer.
        /// </summary>
        private void AnswerAnyCalls()
        {
            try
            {
                string callid = "";
                if (transferConferenceCall())
                {
                    log.Info("On AnswerAnyCalls Confernce Call Transfer Executed Sucessfully");
                }
                var sortedFilterCallData = TelephonyApplication.activeCallData.getFilteredSortedRowsQueueCallsData();
                if (sortedFilterCallData != null && sortedFilterCallData.Length > 0)
                {
                    callid = sortedFilterCallData[0]["CallID"].ToString();
                    log.Info("On AnswerAnyCalls getting callid to answer:" + callid);
                    TelephonyApplication.AnswerCallonBtn(ActiveCallManager.Instance.GetCall(callid), callid);
                }
            }
            catch (Exception ex)
            {
                log.Error($"error in function AnswerAnyCalls, Error:{ex}");
            }
        }

        /// <summary>
        /// Picks a target and a transfer kind. Blind transfer is used only when there is a current
        /// active call, no held call, and the text being tried is all digits; the dial text is
        /// tried first, then the contact text. Anything else becomes an attended transfer to
        /// dataText, which is the dial text unless that is null or whitespace. With an active call
        /// and nothing held: ("", "1234") blind-transfers to 1234; ("12a", "") attends to "12a"; ("
        /// ", "55") fails the digit test on the space, then blind-transfers to 55. With any held
        /// call, every case is attended.
        /// </summary>
        private void excuteTransfer(string dailerText, string contactNumberText)
        {
            // Break mode blocks transfers here as well as at the key level.
            if (isBreakPausePressed)
            {
                log.Info($"Could not continue process due to in breaking mod");
                return;
            }

            log.Info("ExecuteTransfer Execute:" + dailerText + "-" + contactNumberText + " ");

            string dataText = !string.IsNullOrWhiteSpace(dailerText) ? dailerText : contactNumberText;

            DataRow[] holdCallsData = null;

            try
            {
                holdCallsData = TelephonyApplication.activeCallData.getHoldCallsData();

                log.Info($"HoldCallLength={holdCallsData.Length}");
                if (!string.IsNullOrEmpty(dailerText)
                && dailerText.All(char.IsDigit)
                && TelephonyApplication.currentActiveCall != null
                && holdCallsData.Length == 0)
                {
                    dataText = dailerText;
                    TelephonyApplication.BlindTransferBtn(TelephonyApplication.currentActiveCall, dataText);

                }
                else if (!string.IsNullOrEmpty(contactNumberText)
                  && contactNumberText.All(char.IsDigit)
                  && TelephonyApplication.currentActiveCall != null
                && holdCallsData.Length == 0)
                {
                    dataText = contactNumberText;
                    TelephonyApplication.BlindTransferBtn(TelephonyApplication.currentActiveCall, dataText);
                }
                else
                {
                    TelephonyApplication.AttendentTransferBtn(TelephonyApplication.currentActiveCall, dataText);
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occurred on excuteTransfer Error:" + ex);
            }
        }



        /// <summary>
        /// Ends currentCall, then takes currentActiveCall off hold, passing an empty call id. This
        /// happens only when exactly one call is in progress and both calls are set. The terminate
        /// comes before the unhold. An in-progress count of 0, or of 2 or more, is only logged.
        /// </summary>
        private void retriveProgressCall()
        {
            try
            {
                if (1 == TelephonyApplication.callSummary.getInProgressCalls() && TelephonyApplication.currentCall != null && TelephonyApplication.currentActiveCall != null)
                {
                    log.Info("retriveProgressCall Executed......");

                    TelephonyApplication.TerminateActiveCall(TelephonyApplication.currentCall);

                    TelephonyApplication.UnHoldCallonBtn(TelephonyApplication.currentActiveCall, "");
                }
                else
                {
                    log.Error(" error in retriving the call due missing current call or  currentactive call");
                }
            }
            catch (Exception e)
            {
                log.Error($"Error in retriveProgressCall Error: {e}");
            }

        }

        /// <summary>
        /// Bridges the first held call with the current active call, but only when
        /// transferConferenceCall found no conference pair to transfer. The conference button is
        /// hidden whether or not anything was bridged.
        /// </summary>
        private void threepartyConference()
        {
            if (TelephonyApplication.currentActiveCall != null)
            {
                if (!transferConferenceCall())
                {
                    // The async lambda is typed as Action, so it runs as async void and nothing
                    // waits for it. Its exceptions have to be caught inside, which the try does.
                    EnqueueGUIUpdate(new Action(async () =>
                    {

                        try
                        {
                            ActiveCall lastHoldCall = null;
                            string callid = "";



                            var holdCallsData = TelephonyApplication.activeCallData.getHoldCallsData();
                            if (holdCallsData != null && holdCallsData.Length > 0)
                            {
                                callid = holdCallsData[0]["CallID"].ToString();
                                lastHoldCall = ActiveCallManager.Instance.GetCall(callid);


                                // This is read when the queued work runs and before the unhold, so
                                // the call bridged is the one active at that moment.
                                var tempActiveCall = TelephonyApplication.currentActiveCall;

                                TelephonyApplication.UnHoldCallonBtn(lastHoldCall, callid);

                                if (tempActiveCall.audioMedia != null && lastHoldCall.audioMedia != null)
                                {
                                    // Add a small delay to ensure media has stabilized
                                    await Task.Delay(2000);

                                    log.Info("on threepartyConference Strating media exchange for " + tempActiveCall.Number + " - " + lastHoldCall.Number);
                                    // Each startTransmit carries audio in one direction, so both
                                    // calls are needed for the two parties to hear each other.
                                    lastHoldCall.audioMedia.startTransmit(tempActiveCall.audioMedia);
                                    tempActiveCall.audioMedia.startTransmit(lastHoldCall.audioMedia);

                                    log.Info("on threepartyConference Strating media exchange for " + lastHoldCall.Number + " - " + tempActiveCall.Number);

                                    var dataToUpdate = new Dictionary<string, object>
                                    {
                                        { "CallState", "Conference" },
                                        { "Active", true },
                                        { "CallStatus", "Active" }
                                    };

                                    // Both rows are found by each call's getId, not by the CallID
                                    // column used elsewhere, and both get the same Conference,
                                    // Active values.
                                    TelephonyApplication.activeCallData.UpdateRowById(tempActiveCall.getId(), dataToUpdate);
                                    TelephonyApplication.activeCallData.UpdateRowById(lastHoldCall.getId(), dataToUpdate);

                                }
                                else
                                {
                                    log.Info("on threepartyConference skipg media exchange for missing audiomedia in holdcall  as well as currentactive call");
                                }
                            }
                            else
                            {
                                log.Info("on threepartyConference skipg media exchange for no holdparty found");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("An error occurred on threepartyConference Error:" + ex);
                        }
                    }));
                }
                btn3partyconf.Hide();

            }
            else
            {
                log.Info("No Execute ThreePartyConference due to missing currentactive call");
            }
        }



        /// <summary>
        /// Looks for the first two rows reported as in conference. When both still resolve to live
        /// calls, it holds the first and then hands the second to an attended transfer to its own
        /// number. The work runs at once on the caller's UI thread up to its pause, so the result
        /// is set before it is returned.
        /// </summary>
        private bool transferConferenceCall()
        {
            bool isActivate = false;
            // Callers carry on with their own work, such as answering, dialing or transferring,
            // before the attended transfer below is sent. An exception after the pause is logged
            // but cannot change the value already returned.
            new Action(async () =>
            {
                try
                {
                    var conferenceCallsData = TelephonyApplication.activeCallData.getConferenceCallsData();

                    // A null list, or fewer than two rows, leaves the result false and does
                    // nothing. With three or more rows, only the first two are used.
                    if (conferenceCallsData != null && conferenceCallsData.Length >= 2)
                    {

                        var firstConferenceCall = ActiveCallManager.Instance.GetCall(conferenceCallsData[0]["CallID"].ToString());
                        var secondConferenceCall = ActiveCallManager.Instance.GetCall(conferenceCallsData[1]["CallID"].ToString());

                        // If either CallID has no live call, nothing is held and false is
                        // returned.
                        if (firstConferenceCall != null && secondConferenceCall != null)
                        {

                            isActivate = true;

                            log.Info("Fisrt ConfCall: " + firstConferenceCall.Number + " secondconfcall: " + secondConferenceCall.Number);
                            TelephonyApplication.HoldCallonBtn(firstConferenceCall, conferenceCallsData[0]["CallID"].ToString());

                            await Task.Delay(1500);

                            TelephonyApplication.AttendentTransferBtn(secondConferenceCall, secondConferenceCall.Number);
                        }

                    }
                }
                catch (Exception ex)
                {
                    log.Error("An error occurred on transferConferenceCall Error:" + ex);
                }
            })();
            return isActivate;
        }

    }
}
