/*
 * Exercises the dashboard's F-keys, its audio-device menu, its volume sliders and its ringback and
 * ringtone playback. It reaches private handlers and fields through App's reflection helpers.
 * Results are checked against form fields, the INI file, NAudio endpoint volumes and the SIP
 * stack's audio device manager. Each test hangs up all calls first, changes shared static or form
 * state, and restores it in a finally block so later tests start from the same setup. Choose and
 * Slide pair a UI change with the handler the form would otherwise raise. WithLongTone swaps in a
 * temporary WAV file as the ringback for one test body.
 */
using NAudio.Wave;
using pjsua2xamarin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace TaldeLia.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, which these tests need because they
    /// share the single dashboard and its static flags.
    /// </summary>
    [Collection("App")]
    public class AudioTests
    {
        /// <summary>
        /// The form's private key handler is called directly with the dashboard as sender, so no
        /// real keyboard input is needed and the caller can inspect the same KeyEventArgs
        /// afterwards.
        /// </summary>
        static void Key(KeyEventArgs e) => App.Call(App.Dash, "Form_KeyDown", App.Dash, e);

        static TextBox DialBox => App.Field<TextBox>(App.Dash, "textBox1");

        /// <summary>
        /// IsMute is static, so it is read through the DashBoard type rather than the instance.
        /// </summary>
        static bool RingerOff => App.Field<bool>(typeof(DashBoard), "IsMute");

        /// <summary>
        /// First throws if no shortcut button's text contains "(F12)".
        /// </summary>
        static string RingerKeyText => App.Ui(() => App.Field<List<Button>>(App.Dash, "shortcutButtons").First(b => b.Text.Contains("(F12)")).Text);

        // Job 36: the operator's F-keys: F1 clears the dial box, F2 puts the cursor in it, F12 turns the ringer off and on.
        [Fact]
        public void FKeysClearAndFocusTheDialBoxAndToggleTheRinger()
        {
            App.HangupAll();
            // Focus is moved to the contact search box first, so the F2 check proves focus moved
            // rather than stayed in the dial box.
            App.Ui(() => { DialBox.Text = "5550"; App.Field<TextBox>(App.Dash, "txtContactSearch").Focus(); });
            Key(new KeyEventArgs(Keys.F1));
            Assert.Equal("", App.Ui(() => DialBox.Text));
            Key(new KeyEventArgs(Keys.F2));
            Assert.True(App.Ui(() => App.Dash.ActiveControl == DialBox));

            // F12 is pressed twice so the test ends with the ringer back on.
            Key(new KeyEventArgs(Keys.F12));
            Assert.True(RingerOff);
            Assert.Equal("Ringer Off\n(F12)", RingerKeyText);
            Key(new KeyEventArgs(Keys.F12));
            Assert.False(RingerOff);
            Assert.Equal("Ringer On\n(F12)", RingerKeyText);
        }

        // Job 36 rule: on Break every key is swallowed, unless the logout panel is open.
        [Fact]
        public void OnBreakKeysAreSwallowedUnlessTheLogoutPanelIsOpen()
        {
            App.HangupAll();
            var logout = App.Field<Panel>(App.Dash, "logoutPanel");
            App.Ui(() => DialBox.Text = "5550");
            try
            {
                // This static flag is reset in finally even when an assert fails; otherwise later
                // tests would run in Break mode.
                DashBoard.isBreakPausePressed = true;
                var e = new KeyEventArgs(Keys.F1);
                Key(e);
                // The handler reports the swallowed key by setting SuppressKeyPress on the same
                // args object the test passed in.
                Assert.True(e.SuppressKeyPress);
                Assert.Equal("5550", App.Ui(() => DialBox.Text));

                // With the logout panel visible, the same F1 key is handled again and clears the
                // dial box.
                App.Ui(() => logout.Visible = true);
                Key(new KeyEventArgs(Keys.F1));
                Assert.Equal("", App.Ui(() => DialBox.Text));
            }
            finally
            {
                DashBoard.isBreakPausePressed = false;
                App.Ui(() => logout.Visible = false);
            }
        }

        /// <summary>Picks a device in one of the Config Audio Device combos, then closes the menu.</summary>
        static void Choose(string label, string device)
        {
            App.Ui(() =>
            {
                // Single throws unless the built host holds exactly one ComboBox.
                var host = (ToolStripControlHost)App.Call(App.Dash, "CreateLabeledComboHost", label);
                host.Control.Controls.OfType<ComboBox>().Single().SelectedItem = device;
            });
            // The close handler runs only after the UI-thread block has set the item, so it sees
            // the new selection.
            App.Call(App.Dash, "AudioDevices_DropDownClosed", null, EventArgs.Empty);
        }

        // Job 37: a device chosen in the menu is saved to the INI [DEVICE] section, bound for the volume controls,
        // and, once the menu closes, used by the SIP stack for calls.
        [Fact]
        public void ChosenDevicesAreSavedAndUsedByTheStack()
        {
            App.HangupAll();
            // The configured names are saved first so the finally can choose them again.
            string mic = ConfigureProperties.microphonedevice, speaker = ConfigureProperties.speakerdevice;
            const string headsetMic = "Headset Microphone (Stand-in USB Headset)", headsetEar = "Headset Earphone (Stand-in USB Headset)";
            var adm = TelephonyApplication.ep.audDevManager();
            try
            {
                Choose("Microphone", headsetMic);
                Choose("       Speaker", headsetEar);

                // Contains matches whole lines, so each check needs an exact key=value line.
                var ini = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaldeLia.ini"));
                Assert.Contains("microphonedevice=" + headsetMic, ini);
                Assert.Contains("speakerdevice=" + headsetEar, ini);
                Assert.Equal(headsetMic, App.Dash.microphonedevice.FriendlyName);
                Assert.Equal(headsetEar, App.Dash.speakerdevice.FriendlyName);
                // App.Wait polls because the stack's capture and playback indices may change only
                // after the handler returns.
                Assert.True(App.Wait(() => adm.getCaptureDev() == 3 && adm.getPlaybackDev() == 1));
            }
            finally
            {
                Choose("Microphone", mic);
                Choose("       Speaker", speaker);
                // Restoring the configured devices must bring back indices 2 and 0, the same pair
                // the reset fallback test expects.
                Assert.True(App.Wait(() => adm.getCaptureDev() == 2 && adm.getPlaybackDev() == 0));
            }
        }

        // Job 37 rule: when the configured devices are gone, the reset takes the first devices that can capture and play.
        [Fact]
        public void ResetFallsBackToTheFirstUsableDevices()
        {
            App.HangupAll();
            var adm = TelephonyApplication.ep.audDevManager();
            try
            {
                // Other indices are set first so the assertions show that the reset moved them.
                adm.setCaptureDev(3);
                adm.setPlaybackDev(1);
                // No device matches these names, which forces the fallback path.
                ConfigureProperties.microphonedevice = "Unplugged Mic";
                ConfigureProperties.speakerdevice = "Unplugged Phones";
                // The reset runs on a pool thread; Result blocks until it finishes and yields its
                // bool.
                Assert.True(Task.Run(TelephonyApplication.ResetAudioDevices).Result);
                Assert.Equal(2, adm.getCaptureDev());
                Assert.Equal(0, adm.getPlaybackDev());
            }
            finally
            {
                // Reloading the INI restores the real device names, and the second reset applies
                // them to the stack.
                ConfigureProperties.reloadingINI();
                Task.Run(TelephonyApplication.ResetAudioDevices).Wait();
            }
        }

        /// <summary>
        /// Setting TrackBar.Value raises ValueChanged but not Scroll, so the Scroll handler is
        /// called by hand.
        /// </summary>
        static void Slide(string bar, int value)
        {
            App.Ui(() => App.Field<TrackBar>(App.Dash, bar).Value = value);
            App.Call(App.Dash, bar + "_Scroll", null, EventArgs.Empty);
        }

        // Job 38: the sliders set the chosen devices' volumes; the microphone at 0 is muted, the ringer at 0 is off.
        [Fact]
        public void SlidersSetTheDeviceVolumes()
        {
            App.HangupAll();
            var bars = new[] { "trackBar1Speaker", "trackBarMicrophone", "trackBarRinger" };
            var was = bars.ToDictionary(b => b, b => App.Ui(() => App.Field<TrackBar>(App.Dash, b).Value));
            var speaker = App.Dash.speakerdevice.AudioEndpointVolume;
            var mic = App.Dash.microphonedevice.AudioEndpointVolume;
            // The endpoint scalars are restored after the sliders, leaving the Windows levels as
            // they were even if a slider handler changed them.
            var levels = new[] { speaker.MasterVolumeLevelScalar, mic.MasterVolumeLevelScalar };
            try
            {
                Slide("trackBar1Speaker", 40);
                // A slider value of 40 is expected to give a scalar of 0.4, compared to three
                // decimal places.
                Assert.Equal(0.4f, speaker.MasterVolumeLevelScalar, 3);
                Slide("trackBarMicrophone", 0);
                Assert.True(mic.Mute);
                Slide("trackBarRinger", 0);
                Assert.True(RingerOff);
                Assert.Equal("Ringer Off\n(F12)", RingerKeyText);
            }
            finally
            {
                foreach (var b in bars) Slide(b, was[b]);
                speaker.MasterVolumeLevelScalar = levels[0];
                mic.MasterVolumeLevelScalar = levels[1];
            }
            // This runs after the finally, so it checks that sliding the ringer back to its saved
            // value turns the ringer on again.
            Assert.False(RingerOff);
        }

        /// <summary>Points the ringback at a 5-second tone (the shipped placeholders last 0.2 s) for the body.</summary>
        static void WithLongTone(Action<WasapiOut> body)
        {
            string tone = Path.Combine(Path.GetTempPath(), "taldelia-test-ringback.wav");
            // 8000 samples per second for 5 seconds, at one byte per sample, gives 40000 data
            // bytes.
            int n = 8000 * 5;
            using (var w = new BinaryWriter(File.Create(tone)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after this field: 4 bytes for "WAVE", 24 for the
                // fmt chunk and 8 for the data header, so 36 plus n.
                w.Write(36 + n);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // The fmt chunk is 16 bytes: PCM format 1, one channel, 8000 Hz, a byte rate of
                // 8000, a block align of 1 and 8 bits per sample.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(n);
                // In 8-bit unsigned PCM, 128 is the midpoint, so the file plays silence.
                w.Write(Enumerable.Repeat((byte)128, n).ToArray());
            }
            try
            {
                // FetchRingDevice is called after the path change so the ring output loads the new
                // file.
                ConfigureProperties.TONES_RINGING_OUTGOING = tone;
                App.Call(App.Dash, "FetchRingDevice");
                body(App.Field<WasapiOut>(App.Dash, "ringdeviceOutput"));
            }
            finally
            {
                // The configured tone is reloaded into the ring device before the temporary file
                // is deleted.
                App.HangupAll();
                ConfigureProperties.reloadingINI();
                App.Call(App.Dash, "FetchRingDevice");
                File.Delete(tone);
            }
        }

        static string Status => App.Ui(() => App.Field<Label>(App.Dash, "labelContact").Text);

        // Job 39: while the called party rings, the ring device plays the configured ringback tone; the answer stops it.
        [Fact]
        public void RingbackPlaysWhileTheCalleeRingsAndStopsOnAnswer()
        {
            App.HangupAll();
            WithLongTone(output =>
            {
                App.Ui(() => TelephonyApplication.MakeCall("5550391", false, null, null, "", ""));
                // Both conditions must hold in the same poll.
                Assert.True(App.Wait(() => output.PlaybackState == PlaybackState.Playing && Status == "Ringing"));
                Assert.Same(App.Dash.ringdevice, output.Device);
                // A length of about 5 seconds shows the temporary file is the one being played.
                Assert.Equal(5, output.Input.TotalTime.TotalSeconds, 1);

                // The test takes no answer action itself; it waits for the label to reach Talking
                // and then expects playback to have stopped.
                Assert.True(App.Wait(() => Status == "Talking"));
                Assert.Equal(PlaybackState.Stopped, output.PlaybackState);
            });
        }

        // Job 39 rule: with the ringer off an incoming call rings without a ringtone.
        [Fact]
        public void RingerOffKeepsTheRingtoneSilent()
        {
            App.HangupAll();
            WithLongTone(output =>
            {
                try
                {
                    // Mute is undone in finally so later tests get a ringing ringer.
                    App.Call(App.Dash, "SetMute", true);
                    App.PbxCall("5550392", "Rita");
                    Assert.True(App.Wait(() => Status == "Incoming Call: 5550392"));
                    // The ring output stays stopped even though an incoming call has been
                    // announced.
                    Assert.Equal(PlaybackState.Stopped, output.PlaybackState);
                }
                finally { App.Call(App.Dash, "SetMute", false); }
            });
        }
    }
}
