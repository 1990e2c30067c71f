/*
 * Builds the dialer's call-control buttons and the user-picture menu for the dashboard form.
 * customeBtn styles ten buttons the same way, attaches their tooltips and click handlers, and adds
 * them to the dialer button panel. userdp_Click builds a new context menu on every click, based on
 * the logged-in role, and shows it under the user picture. For the admin role the menu includes
 * audio-device pickers built by CreateLabeledComboHost. Each picker lists the telephony endpoint's
 * devices, preselects the saved one and writes a new choice back to the device settings. Closing
 * the audio submenu reloads the settings and resets the telephony audio devices.
 */
using System;
using System.Windows.Forms;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using pjsua2xamarin;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using System.Drawing;

using pjsua2xamarin.pjsua2;
using System.Linq;
using System.Media;




namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// Gives every call button the same look: a fixed 44 by 36 contained button with gray
        /// colors, a resource icon and a tooltip. It then subscribes each button's click handler
        /// and adds the button to paneldailerCallbuttons. Each call subscribes the handlers again,
        /// so the method should run once per form; a second call would make one click fire the same
        /// handler twice.
        /// </summary>
        public void customeBtn()
        {


            // 
            // btn3partyconf
            // 
           
            btn3partyconf.AutoSize = false;
            // AutoSize is switched off on the line above, so the button keeps the fixed Size set
            // further down.
            btn3partyconf.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            btn3partyconf.BackColor = System.Drawing.Color.Gray;
            btn3partyconf.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            btn3partyconf.Depth = 0;
            btn3partyconf.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btn3partyconf.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            btn3partyconf.ForeColor = System.Drawing.Color.Gray;
            btn3partyconf.HighEmphasis = true;
            btn3partyconf.Icon = Properties.Resources.icons8_user_groups_27;
            btn3partyconf.Location = new System.Drawing.Point(62, 0);
            btn3partyconf.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            btn3partyconf.MouseState = MaterialSkin.MouseState.HOVER;
            btn3partyconf.Name = "btn2";
            btn3partyconf.NoAccentTextColor = System.Drawing.Color.Empty;
            btn3partyconf.Size = new System.Drawing.Size(44,36);
            btn3partyconf.TabIndex = 18;
            // The tooltip is the only text label these buttons get; their faces carry only the
            // icon.
            toolTip.SetToolTip(btn3partyconf, "3 party conference");
            btn3partyconf.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            btn3partyconf.UseAccentColor = false;
            btn3partyconf.UseVisualStyleBackColor = false;
            // The click handler is subscribed here in code, not in the designer, so customeBtn
            // must run before the user can use the button.
            btn3partyconf.Click += new System.EventHandler(btn3partyconf_CLick);
            // 
            // btnattendTxfr
            // 
            btnattendTxfr.AutoSize = false;
            btnattendTxfr.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            btnattendTxfr.BackColor = System.Drawing.Color.Gray;
            btnattendTxfr.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            btnattendTxfr.Depth = 0;
            btnattendTxfr.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnattendTxfr.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            btnattendTxfr.ForeColor = System.Drawing.Color.Gray;
            btnattendTxfr.HighEmphasis = true;
            btnattendTxfr.Icon = Properties.Resources.icons8_merge_30;
            btnattendTxfr.Location = new System.Drawing.Point(68, 0);
            btnattendTxfr.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            btnattendTxfr.MouseState = MaterialSkin.MouseState.HOVER;
            btnattendTxfr.Name = "btn2";
            btnattendTxfr.NoAccentTextColor = System.Drawing.Color.Empty;
            btnattendTxfr.Size = new System.Drawing.Size(44, 36);
            btnattendTxfr.TabIndex = 18;
            toolTip.SetToolTip(btnattendTxfr, "Attendant Transfer");
            btnattendTxfr.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            btnattendTxfr.UseAccentColor = false;
            btnattendTxfr.UseVisualStyleBackColor = false;
            // The attended transfer button goes to btn2_Click, so search by handler name rather
            // than button name when tracing its behavior.
            btnattendTxfr.Click += new System.EventHandler(btn2_Click);
            // 
            // btnblindTxfr
            // 
            btnblindTxfr.AutoSize = false;
            btnblindTxfr.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            btnblindTxfr.BackColor = System.Drawing.Color.Gray;
            btnblindTxfr.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            btnblindTxfr.Depth = 0;
            btnblindTxfr.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnblindTxfr.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            btnblindTxfr.ForeColor = System.Drawing.Color.Gray;
            btnblindTxfr.HighEmphasis = true;
            btnblindTxfr.Icon = Properties.Resources.icons8_arrow_40;
            btnblindTxfr.Location = new System.Drawing.Point(204, 0);
            btnblindTxfr.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            btnblindTxfr.MouseState = MaterialSkin.MouseState.HOVER;
            btnblindTxfr.Name = "btn1";
            btnblindTxfr.NoAccentTextColor = System.Drawing.Color.Empty;
            btnblindTxfr.Size = new System.Drawing.Size(44, 36);
            btnblindTxfr.TabIndex = 18;
            toolTip.SetToolTip(btnblindTxfr, "Blind Transfer");
            btnblindTxfr.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            btnblindTxfr.UseAccentColor = false;

            btnblindTxfr.UseVisualStyleBackColor = false;
            // The blind transfer button is wired to btnblindTxfr_Click, which is separate from the
            // attended transfer handler above.
            btnblindTxfr.Click += new System.EventHandler(btnblindTxfr_Click);

            //
            // buttonHold
            //

            btnHold.AutoSize = false;
            btnHold.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            btnHold.BackColor = Color.Gray;
            btnHold.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            btnHold.Depth = 0;
            btnHold.FlatStyle = FlatStyle.Flat;
            btnHold.ForeColor = System.Drawing.Color.Gray;
            btnHold.HighEmphasis = true;
            btnHold.Icon = Properties.Resources.icons8_pause_30;
            // Hold and UnHold both sit at (158, 0), so they fill the same spot in the panel.
            btnHold.Location = new System.Drawing.Point(158, 0);
            btnHold.Margin = new System.Windows.Forms.Padding(2);
            btnHold.MouseState = MaterialSkin.MouseState.HOVER;
            btnHold.Name = "btnHold";
            btnHold.NoAccentTextColor = System.Drawing.Color.Empty;
            btnHold.Size = new System.Drawing.Size(44,36);
            btnHold.TabIndex = 18;
            toolTip.SetToolTip(btnHold, "Hold");
            btnHold.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            btnHold.UseAccentColor = false;
            // Hold and unhold use separate handlers, buttonHold_Click here and buttonUnHold_Click
            // on the unhold button.
            btnHold.Click += new System.EventHandler(buttonHold_Click);
            btnHold.UseVisualStyleBackColor = false;

            //
            // buttonAnswer
            //

            buttonAnswer.AutoSize = false;
            buttonAnswer.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonAnswer.BackColor = Color.Gray;
            buttonAnswer.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            buttonAnswer.Depth = 0;
            buttonAnswer.FlatStyle = FlatStyle.Flat;
            buttonAnswer.ForeColor = System.Drawing.Color.Gray;
            buttonAnswer.HighEmphasis = true;
            buttonAnswer.Icon = Properties.Resources.icons8_call_30__1_2;
            buttonAnswer.Location = new System.Drawing.Point(126, 0);
            buttonAnswer.Margin = new System.Windows.Forms.Padding(2);
            buttonAnswer.MouseState = MaterialSkin.MouseState.HOVER;
            buttonAnswer.Name = "buttonAnswer";
            buttonAnswer.NoAccentTextColor = System.Drawing.Color.Empty;
            buttonAnswer.Size = new System.Drawing.Size(44,36);
            buttonAnswer.TabIndex = 17;
            toolTip.SetToolTip(buttonAnswer, "Answer");
            buttonAnswer.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            buttonAnswer.UseAccentColor = false;
            buttonAnswer.Click += new System.EventHandler(buttonAnswer_Click);
            buttonAnswer.UseVisualStyleBackColor = false;

            //
            // buttonUnHold
            //

            btnUnHold.AutoSize = false;
            btnUnHold.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            btnUnHold.BackColor = Color.Gray;
            btnUnHold.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            btnUnHold.Depth = 0;
            btnUnHold.FlatStyle = FlatStyle.Flat;
            btnUnHold.ForeColor = System.Drawing.Color.Gray;
            btnUnHold.HighEmphasis = true;
            btnUnHold.Icon =  Properties.Resources.icons8_play_30;
            // Same position as btnHold. Because btnHold is added to the panel first, it draws
            // above this button where they meet.
            btnUnHold.Location = new System.Drawing.Point(158, 0);
            btnUnHold.Margin = new System.Windows.Forms.Padding(2);
            btnUnHold.MouseState = MaterialSkin.MouseState.HOVER;
            btnUnHold.Name = "btnUnHold";
            btnUnHold.NoAccentTextColor = System.Drawing.Color.Empty;
            btnUnHold.Size = new System.Drawing.Size(44,36);
            btnUnHold.TabIndex = 18;
            toolTip.SetToolTip(btnUnHold, "Unhold");
            btnUnHold.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            btnUnHold.UseAccentColor = false;
            btnUnHold.Click += new System.EventHandler(buttonUnHold_Click);
            btnUnHold.UseVisualStyleBackColor = false;
            
            //
            // buttonEnd
            //

            btnEndcall.AutoSize = false;
            btnEndcall.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            btnEndcall.BackColor = Color.Gray;
            btnEndcall.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            btnEndcall.Depth = 0;
            btnEndcall.FlatStyle = FlatStyle.Flat;
            btnEndcall.ForeColor = System.Drawing.Color.Gray;
            btnEndcall.HighEmphasis = true;
            btnEndcall.Icon = Properties.Resources.icons8_end_call_30__1_;
            // The End button starts at x 176, inside the 44-pixel width of the Hold and UnHold
            // buttons at x 158, so the two areas overlap. Controls.Add order decides which one is
            // drawn on top.
            btnEndcall.Location = new System.Drawing.Point(176, 0);
            btnEndcall.Margin = new System.Windows.Forms.Padding(2);
            btnEndcall.MouseState = MaterialSkin.MouseState.HOVER;
            btnEndcall.Name = "btnEndcall";
            btnEndcall.NoAccentTextColor = System.Drawing.Color.Empty;
            btnEndcall.Size = new System.Drawing.Size(44,36);
            btnEndcall.TabIndex = 18;
            toolTip.SetToolTip(btnEndcall, "End");
            btnEndcall.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            btnEndcall.UseAccentColor = false;
            btnEndcall.Click += new System.EventHandler(btnEndcall_Click);
            btnEndcall.UseVisualStyleBackColor = false;
            
            //
            // call
            //

            btnCall.AutoSize = false;
            btnCall.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            btnCall.BackColor = Color.Gray;
            btnCall.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            btnCall.Depth = 0;
            btnCall.FlatStyle = FlatStyle.Flat;
            btnCall.ForeColor = System.Drawing.Color.Gray;
            btnCall.HighEmphasis = true;
            btnCall.Icon = Properties.Resources.icons8_call_304;
            btnCall.Location = new System.Drawing.Point(186, 0);
            btnCall.Margin = new System.Windows.Forms.Padding(2);
            btnCall.MouseState = MaterialSkin.MouseState.HOVER;
            btnCall.Name = "btnCall";
            btnCall.NoAccentTextColor = System.Drawing.Color.Empty;
            btnCall.Size = new System.Drawing.Size(44,36);
            btnCall.TabIndex = 17;
            toolTip.SetToolTip(btnCall, "Call");
            btnCall.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            btnCall.UseAccentColor = false;
            btnCall.Click += new System.EventHandler(btnCall_Click);
            btnCall.UseVisualStyleBackColor = false;
            
            //
            // buttonMute
            //

            btnMute.AutoSize = false;
            btnMute.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            btnMute.BackColor = Color.Gray;
            btnMute.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            btnMute.Depth = 0;
            btnMute.FlatStyle = FlatStyle.Flat;
            btnMute.ForeColor = System.Drawing.Color.Gray;
            btnMute.HighEmphasis = true;
            btnMute.Icon = Properties.Resources.icons8_mike_301;
            btnMute.Location = new System.Drawing.Point(108, 0);
            btnMute.Margin = new System.Windows.Forms.Padding(2);
            btnMute.MouseState = MaterialSkin.MouseState.HOVER;
            btnMute.Name = "btnMute";
            btnMute.NoAccentTextColor = System.Drawing.Color.Empty;
            btnMute.Size = new System.Drawing.Size(44,36);
            btnMute.TabIndex = 18;
            toolTip.SetToolTip(btnMute, "Mute/Unmute");
            btnMute.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            btnMute.UseAccentColor = false;
            // Mute and unmute are both handled by the single handler button3_Click.
            btnMute.Click += new System.EventHandler(button3_Click);
            btnMute.UseVisualStyleBackColor = false;
            
            //
            // btnvideocall
            //

            btnvideocall.AutoSize = false;
            btnvideocall.AutoSize = false;
            btnvideocall.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            btnvideocall.BackColor = Color.Gray;
            btnvideocall.Density = MaterialSkin.Controls.MaterialButton.MaterialButtonDensity.Default;
            btnvideocall.Depth = 0;
            btnvideocall.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnvideocall.ForeColor = System.Drawing.Color.Gray;
            btnvideocall.HighEmphasis = true;
            btnvideocall.Icon = Properties.Resources.icons8_video_call_40;
            // The same resource goes to both Icon and Image, so the picture is the same whichever
            // property the button draws.
            btnvideocall.Image = Properties.Resources.icons8_video_call_40;
            btnvideocall.Location = new System.Drawing.Point(136, 0);
            btnvideocall.Margin = new System.Windows.Forms.Padding(2);
            btnvideocall.MouseState = MaterialSkin.MouseState.HOVER;
            btnvideocall.Name = "btnvideocall";
            btnvideocall.NoAccentTextColor = System.Drawing.Color.Empty;
            btnvideocall.Size = new System.Drawing.Size(44,36);
            btnvideocall.TabIndex = 18;
            btnvideocall.Type = MaterialSkin.Controls.MaterialButton.MaterialButtonType.Contained;
            btnvideocall.UseAccentColor = false;
            btnvideocall.UseVisualStyleBackColor = false;
            toolTip.SetToolTip(btnvideocall, "Video Call");
            btnvideocall.Click += new System.EventHandler(btnvideocall_Click);

            //
            // panel_dialercallbutton
            //

            this.paneldailerCallbuttons.Controls.Add(this.btnattendTxfr);
            this.paneldailerCallbuttons.Controls.Add(this.btnblindTxfr);
            this.paneldailerCallbuttons.Controls.Add(this.btnHold);
            this.paneldailerCallbuttons.Controls.Add(this.buttonAnswer);
            this.paneldailerCallbuttons.Controls.Add(this.btnUnHold);
            this.paneldailerCallbuttons.Controls.Add(this.btnEndcall);
            this.paneldailerCallbuttons.Controls.Add(this.btn3partyconf);
            this.paneldailerCallbuttons.Controls.Add(this.btnCall);
            this.paneldailerCallbuttons.Controls.Add(this.btnMute);
            this.paneldailerCallbuttons.Controls.Add(this.btnvideocall);
        }
        /// <summary>
        /// Builds a new context menu each time the user picture is clicked and chooses its items
        /// from Login.loginUserRole. Agents get call-start, manual-dial and break actions.
        /// ROLE_OCADMIN gets status, contact fetch, conference, audio-device and logout items. Any
        /// other role only logs an error and shows no menu. Because a new strip is built per click,
        /// break names and device lists always reflect the state at the moment of the click.
        /// </summary>
        private void userdp_Click(object sender, EventArgs e)
        {
            // The role strings are matched exactly, including case, so a role value that differs
            // only in case falls to the default branch.
            switch (Login.loginUserRole)
            {
                case "ROLE_AGENT":

                    // Create the main context menu
                    ContextMenuStrip contextMenu = new ContextMenuStrip();
                    ToolStripMenuItem menuItem1 = new ToolStripMenuItem("Start Call");
                    ToolStripMenuItem menuItem2 = new ToolStripMenuItem("Manual Dial");
                    ToolStripMenuItem menuItem3 = new ToolStripMenuItem("Break/Pause");

                    // Create the actual submenu dropdown
                    ToolStripDropDown subMenu = new ToolStripDropDown();

                    // With a non-empty breakList, Break/Pause opens a submenu with one item per
                    // break name. With a null or empty list, the item becomes a direct action
                    // instead.
                    if (pjsua2xamarin.TelephonyApplication.breakList != null && pjsua2xamarin.TelephonyApplication.breakList.Count > 0)
                    {
                        foreach (var item in pjsua2xamarin.TelephonyApplication.breakList)
                        {
                            ToolStripMenuItem subItem = new ToolStripMenuItem(item);
                            // Each break entry uses an 8-point bold font in the item's own font
                            // family. The wide left and right padding widens the dropdown.
                            subItem.Font = new Font(subItem.Font.FontFamily, 8, FontStyle.Bold);

                            subItem.Padding = new Padding(50, 0, 50, 0);

                            // Every break entry shares ContextMenuItem_Click2, so that handler
                            // must tell the breaks apart from the clicked item, for example by its
                            // text.
                            subItem.Click += ContextMenuItem_Click2;
                            subMenu.Items.Add(subItem);
                        }
                        // The submenu is attached only in this branch. In the else branch,
                        // menuItem3 has no dropdown, so its Click event fires when it is chosen.
                        menuItem3.DropDown = subMenu;
                        subMenu.PerformLayout();
                    }
                    else
                    {
                        // Without break names, choosing Break/Pause calls setbreakInMode and then
                        // GetAgentStatus. It then marks break as the active action and clears the
                        // manual-dial and start-call flags, so only one of the three flags stays
                        // true.
                        menuItem3.Click += (s, ev) =>
                        {
                            pjsua2xamarin.TelephonyApplication.webApi.setbreakInMode();
                            pjsua2xamarin.TelephonyApplication.webApi.GetAgentStatus();

                            isBreakPausePressed = true;
                            isManualDialPressed = false;
                            isStartCallPressed = false;
                            return;

                        };
                    }


                    // The order the items are added here fixes their order in the menu: Start
                    // Call, Manual Dial, Break/Pause.
                    contextMenu.Items.Add(menuItem1);
                    contextMenu.Items.Add(menuItem2);
                    contextMenu.Items.Add(menuItem3);
                    // 👇 This line ensures the context menu pops up below the button
                    contextMenu.Show(userdp, new Point(userdp.Right, userdp.Height));

                    // These handlers are subscribed after Show returns. Menu clicks arrive on the
                    // same UI thread only after this method finishes, so the items are wired
                    // before any click can run.
                    menuItem1.Click += (s, ev) =>
                    {
                        btnstartcall_Click(s, ev);
                    };
                    menuItem2.Click += (s, ev) =>
                    {
                        btnmanualdial_Click(s, ev);
                    };
                    break;

                // Admin menu. Set Status holds a Break, Manual, Available submenu, and the admin
                // items are added before Show. The audio-device and Logout items are added after
                // it.
                case "ROLE_OCADMIN":

                    // Create the main context menu
                    ContextMenuStrip contextMenu2 = new ContextMenuStrip();
                    ToolStripMenuItem logoutMenu = new ToolStripMenuItem("Logout");
                    ToolStripMenuItem menuItem11 = new ToolStripMenuItem("Set Status");
                    ToolStripMenuItem menuItem21 = new ToolStripMenuItem("Server Contact Fetch");

                    // Create the actual submenu dropdown
                    ToolStripDropDown subMenu2 = new ToolStripDropDown();

                    ToolStripMenuItem subItem1 = new ToolStripMenuItem("Break");
                    ToolStripMenuItem subItem2 = new ToolStripMenuItem("Manual");
                    ToolStripMenuItem subItem3 = new ToolStripMenuItem("Available");

                    subMenu2.Items.Add(subItem1);
                    subMenu2.Items.Add(subItem2);
                    subMenu2.Items.Add(subItem3);

                    // All three status choices share ContextSubMenuItem_Click2, which must pick
                    // the status from the clicked item.
                    subItem1.Click += ContextSubMenuItem_Click2;
                    subItem3.Click += ContextSubMenuItem_Click2;
                    subItem2.Click += ContextSubMenuItem_Click2;

                    // This item has no submenu; clicking it runs showConferncePage_click,
                    // subscribed below.
                    var ContexConferncemenuItem = new ToolStripMenuItem("Conference (IN/OUT)");

                    // Attach the dropdown to the main menu item
                    menuItem11.DropDown = subMenu2;
                    subMenu2.PerformLayout();
                    contextMenu2.Items.Add(menuItem11);
                    contextMenu2.Items.Add(menuItem21);
                    contextMenu2.Items.Add(ContexConferncemenuItem);

                    // 👇 This line ensures the context menu pops up below the button
                    contextMenu2.Show(userdp, new Point(userdp.Right, userdp.Height));

                    // Logout does not log out at once. It shows logoutPanel on top of the form so
                    // a password can be entered in txtLogoutPassword.
                    logoutMenu.Click += (s, ev) =>
                    {
                        logoutPanel.Visible = true;
                        logoutPanel.BringToFront();
                        logoutPanel.Focus();
                        // BeginInvoke queues the focus change until after the current click and
                        // menu-close handling. Setting the caret to Text.Length places it after
                        // any existing text. For example, with 5 characters present, typing
                        // continues at position 5.
                        this.BeginInvoke(new Action(() =>
                        {
                            txtLogoutPassword.Focus();
                            txtLogoutPassword.SelectionStart = txtLogoutPassword.Text.Length;
                        }));

                    };
                    // Server Contact Fetch is handled by reloadGDCUnderDP_click.
                    menuItem21.Click += reloadGDCUnderDP_click;

                    ContexConferncemenuItem.Click += showConferncePage_click;


                    // Each combo box is wrapped in a ToolStripControlHost so a label and a
                    // ComboBox can sit inside a dropdown, which normally holds only menu items.
                    var audioConfigDropDown = new ToolStripDropDown();

                    // Create and wrap labeled combo boxes
                    var ring = CreateLabeledComboHost("Ring Device");
                    audioConfigDropDown.Items.Add(ring);

                    // The leading spaces in this label are significant. CreateLabeledComboHost
                    // trims them when it filters devices but compares the untrimmed text when a
                    // selection changes, so the string must match there exactly.
                    var speaker = CreateLabeledComboHost("       Speaker");
                    audioConfigDropDown.Items.Add(speaker);

                    var micro = CreateLabeledComboHost("Microphone");
                    audioConfigDropDown.Items.Add(micro);

                    // Main menu item
                    var configDeviceMenuItem = new ToolStripMenuItem("Config Audio Device");
                      configDeviceMenuItem.DropDown = audioConfigDropDown;
                      audioConfigDropDown.PerformLayout();
                      // DropDownClosed fires when the whole audio submenu closes, not for each
                      // combo change. That is when the devices are reset once, after all the picks
                      // are made.
                      configDeviceMenuItem.DropDownClosed += AudioDevices_DropDownClosed;
                    // Add to main context menu
                    contextMenu2.Items.Add(configDeviceMenuItem);


                    // Logout is added last, so it appears at the bottom of the admin menu, below
                    // Config Audio Device.
                    contextMenu2.Items.Add(logoutMenu);
                    break;

                default:
                    // Any role other than the two above gets no menu; the click only writes this
                    // error to the log.
                    log.Error("Not implemented this featyres");
                    break;

            }

     
        }
        /// <summary>
        /// Runs when the audio-device submenu closes. It reloads the settings first and then awaits
        /// ResetAudioDevices, so the reset runs after the combo handlers have stored any new device
        /// names. The UI thread stays free while the reset runs.
        /// </summary>
        private async void AudioDevices_DropDownClosed(object sender, EventArgs e)
        {
            log.Info("ResetAudioDevice on User Close Config Audio Device menu");
            ConfigureProperties.reloadingINI();
            await pjsua2xamarin.TelephonyApplication.ResetAudioDevices();
           

        }
        /// <summary>
        /// Returns a menu-hostable panel with a label and a read-only device combo for one role:
        /// Ring Device, Speaker or Microphone. Devices come from the telephony endpoint's audio
        /// manager. Microphone lists devices with at least one input channel. Ring Device and
        /// Speaker list devices with at least one output channel. If building fails, a red "label:
        /// ERROR" text is returned in its place, so the menu still opens.
        /// </summary>
        private ToolStripControlHost CreateLabeledComboHost(string labelText)
        {
            try
            {
                // AutoSize lets the panel grow to fit the label plus the 160-pixel combo, so the
                // menu item sizes itself to its contents.
                FlowLayoutPanel panel = new FlowLayoutPanel
                {
                    AutoSize = true,
                    Padding = new Padding(4, 2, 4, 2)
                };

                Label label = new Label
                {
                    Text = labelText+": ",
                    AutoSize = true,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Padding = new Padding(0, 3, 0, 0)
                };

                panel.Controls.Add(label);

                // DropDownList stops free typing, so only listed device names can be chosen and
                // saved.
                ComboBox cmb = new ComboBox
                {
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Width = 160
                };

                // When the endpoint, its device manager or the device list is null, an error is
                // logged and the combo stays empty. The saved-device step below then finds nothing
                // to select.
                var ep = pjsua2xamarin.TelephonyApplication.ep;
                if (ep != null)
                {
                    var adm = ep.audDevManager();
                    if (adm != null)
                    {
                        // refreshDevs is called before enumDev2, so devices plugged in or removed
                        // since the last call show up in the list.
                        adm.refreshDevs();
                        var enumdev2 = adm.enumDev2();
                        if (enumdev2 != null)
                        {
                            cmb.Items.Clear();

                            foreach (var d in enumdev2)
                            {
                                // The label is trimmed before comparing, so the padded Speaker
                                // label still matches. Each label matches only one of these
                                // branches, so a device is added at most once per combo.
                                if (labelText.Trim() == "Microphone" && d.inputCount > 0)
                                {
                                    cmb.Items.Add(d.name);
                                }
                                // A device with both inputs and outputs shows up in the Microphone
                                // list and in the two output lists.
                                if (labelText.Trim() == "Ring Device" || labelText.Trim() == "Speaker")
                                {
                                    if (d.outputCount > 0)
                                    {
                                        cmb.Items.Add(d.name);
                                    }
                                }
                            }

                        }
                        else
                        {
                            log.Error("On CreateLabeledComboHost enumdev2 is null");
                        }
                    }
                    else
                    {
                        log.Error("On CreateLabeledComboHost adm is null");
                    }
                }
                else
                {
                    log.Error("On CreateLabeledComboHost ep is null");
                }

                // Load saved device and preselect logic
                string savedDevice = GetSavedDevice(labelText);
                if (!string.IsNullOrEmpty(savedDevice))
                {
                    for (int i = 0; i < cmb.Items.Count; i++)
                    {
                        // Matching is loose. The saved name may start with an item (ignoring
                        // case), contain it, or be contained in it. For example, a saved "Speakers
                        // (USB Audio)" matches the item "Speakers". The two Contains checks are
                        // case-sensitive.
                        if (savedDevice.StartsWith(cmb.Items[i].ToString(), StringComparison.OrdinalIgnoreCase) ||
                            savedDevice.Contains(cmb.Items[i].ToString()) ||
                            cmb.Items[i].ToString().Contains(savedDevice))
                        {
                            cmb.SelectedIndex = i;
                            break;
                        }
                    }
                }
                else if (cmb.Items.Count > 0)
                {
                    // Preselection runs before SelectedIndexChanged is subscribed below, so
                    // setting the index here does not write anything back to the settings.
                    cmb.SelectedIndex = 0;
                }

                // Only a user's change reaches this handler. It saves the choice in memory and
                // under the DEVICE section of the settings, then runs the matching fetch method.
                // After that it reloads the settings. Errors are logged and not rethrown, so the
                // menu stays usable.
                cmb.SelectedIndexChanged += (s, e) =>
                {
                    try
                    {
                        string selected = cmb.SelectedItem?.ToString();
                        // A cleared or empty selection is ignored, so a blank value is never
                        // stored.
                        if (string.IsNullOrEmpty(selected)) return;

                        // Labels are compared untrimmed here, so "       Speaker" must keep its
                        // exact padding. Otherwise no branch matches, and only reloadingINI runs.
                        if (labelText == "Ring Device")
                        {
                            ConfigureProperties.ringdevice= selected;
                            ConfigureProperties.UpdateKeyValue("DEVICE", "ringdevice", selected);
                            FetchRingDevice();
                        }
                        else if (labelText == "       Speaker")
                        {
                            // The speaker choice is stored under the key speakerdevice, separate
                            // from the ring device, even though both combos list the same output
                            // devices.
                            ConfigureProperties.speakerdevice= selected;
                            ConfigureProperties.UpdateKeyValue("DEVICE", "speakerdevice", selected);
                            FetchSpeakerDevice();
                        }
                        else if (labelText == "Microphone")
                        {
                            // The microphone choice is stored under microphonedevice, the key for
                            // the input-device list.
                            ConfigureProperties.microphonedevice= selected;
                            ConfigureProperties.UpdateKeyValue("DEVICE", "microphonedevice", selected);
                            FetchMicrophoneDevice();
                        }

                      
                        // The settings are reloaded after every branch, including when no label
                        // matched.
                        ConfigureProperties.reloadingINI();
                    }
                    catch (Exception ex)
                    {
                        log.Error("[CreateLabeledComboHost] Device selection failed", ex);
                    }
                };

                panel.Controls.Add(cmb);

                // The host name is built from the label with its spaces removed. For example, "
                // Speaker" becomes "host_Speaker" and "Ring Device" becomes "host_RingDevice".
                return new ToolStripControlHost(panel)
                {
                    AutoSize = true,
                    Name = "host_" + labelText.Replace(" ", "")
                };
            }
            catch (Exception ex)
            {
                // Any exception while building the panel, including from the device manager or
                // GetSavedDevice, ends up here. The error is logged with the label for context.
                log.Error($"[CreateLabeledComboHost] Failed for label '{labelText}'", ex);
                // The fallback host holds only a red label, so that menu entry has no combo and
                // cannot change a device.
                return new ToolStripControlHost(new Label
                {
                    Text = labelText + ": ERROR",
                    ForeColor = Color.Red,
                    AutoSize = true
                });
            }
        }

    }


}
