// Stands in for pjsua2's media classes: the conference bridge's audio ports (sound device, calls, file players)
// whose connections and levels are kept but carry no sound, the audio device manager over the stand-in device
// list shared with the NAudio stand-in, and video objects that keep what they are given without drawing anything.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using StandIn;

namespace pjsua2xamarin.pjsua2
{
    public class Media : IDisposable
    {
        public virtual void Dispose() { }
    }

    /// <summary>A port of the conference bridge; Sinks are the ports it transmits to.</summary>
    public class AudioMedia : Media
    {
        internal readonly List<AudioMedia> Sinks = new List<AudioMedia>();
        internal float TxLevel = 1;
        internal bool Live;

        public void startTransmit(AudioMedia sink)
        {
            if (sink == null) throw new ArgumentNullException(nameof(sink));
            lock (Sip.Sync)
            {
                if (!Live || !sink.Live) throw Sip.Error("pjsua_conf_connect()", "PJ_EINVAL");
                if (!Sinks.Contains(sink)) Sinks.Add(sink);
            }
        }

        public void stopTransmit(AudioMedia sink)
        {
            if (sink == null) throw new ArgumentNullException(nameof(sink));
            lock (Sip.Sync) Sinks.Remove(sink);
        }

        public void adjustTxLevel(float level)
        {
            lock (Sip.Sync) TxLevel = level;
        }

        public static AudioMedia typecastFromMedia(Media media)
        {
            return media as AudioMedia;
        }

        internal void Attach()
        {
            if (Live) return;
            Live = true;
            Sip.Ports.Add(this);
        }

        /// <summary>The port leaves the bridge with every connection to or from it.</summary>
        internal void Detach()
        {
            Live = false;
            Sinks.Clear();
            Sip.Ports.Remove(this);
            foreach (var port in Sip.Ports) port.Sinks.Remove(this);
        }
    }

    public class AudioMediaPlayer : AudioMedia
    {
        internal string FileName = "";
        internal uint Options;   // 0 loops the file

        /// <summary>Fails, as PJSIP does, for a file that is missing or is not a WAVE file.</summary>
        public void createPlayer(string file_name, uint options)
        {
            const string title = "pjsua_player_create()";
            if (string.IsNullOrEmpty(file_name) || !File.Exists(file_name)) throw Sip.Error(title, "PJ_ENOTFOUND");
            var head = new byte[12];
            using (var f = File.OpenRead(file_name))
            {
                if (f.Read(head, 0, 12) < 12 || Encoding.ASCII.GetString(head, 0, 4) != "RIFF" || Encoding.ASCII.GetString(head, 8, 4) != "WAVE")
                    throw Sip.Error(title, "PJMEDIA_ENOTVALIDWAVE");
            }
            lock (Sip.Sync)
            {
                if (Live) throw Sip.Error(title, "PJ_EEXISTS");
                FileName = file_name;
                Options = options;
                Attach();
            }
        }

        public override void Dispose()
        {
            lock (Sip.Sync) Detach();
        }
    }

    public class AudioDevInfo : IDisposable
    {
        public string name { get; set; } = "";
        public uint inputCount { get; set; }
        public uint outputCount { get; set; }
        public virtual void Dispose() { }
    }

    public class AudioDevInfoVector2 : List<AudioDevInfo>, IDisposable
    {
        public virtual void Dispose() { }
    }

    /// <summary>The sound devices: an id is an index into enumDev2; -1/-2 are the default devices, -99 the null device.</summary>
    public class AudDevManager : IDisposable
    {
        private readonly AudioMedia captureMedia = new AudioMedia(), playbackMedia = new AudioMedia();
        private int captureDev = -1, playbackDev = -2;

        internal AudDevManager()
        {
            lock (Sip.Sync)
            {
                captureMedia.Attach();
                playbackMedia.Attach();
            }
        }

        /// <summary>The stand-in device list does not change while the program runs.</summary>
        public void refreshDevs() { }

        public AudioDevInfoVector2 enumDev2()
        {
            var list = new AudioDevInfoVector2();
            foreach (var d in StandInAudioDevices.All)
                list.Add(new AudioDevInfo { name = d.Name, inputCount = d.Capture ? 1u : 0u, outputCount = d.Playback ? 2u : 0u });
            return list;
        }

        public void setCaptureDev(int capture_dev)
        {
            lock (Sip.Sync)
            {
                if (capture_dev != -1 && !IsDevice(capture_dev, true)) throw Sip.Error("pjsua_set_snd_dev()", "PJ_EINVAL");
                captureDev = capture_dev;
            }
        }

        public void setPlaybackDev(int playback_dev)
        {
            lock (Sip.Sync)
            {
                if (playback_dev != -2 && !IsDevice(playback_dev, false)) throw Sip.Error("pjsua_set_snd_dev()", "PJ_EINVAL");
                playbackDev = playback_dev;
            }
        }

        public void setNullDev()
        {
            lock (Sip.Sync) captureDev = playbackDev = -99;
        }

        public int getCaptureDev()
        {
            lock (Sip.Sync) return captureDev;
        }

        public int getPlaybackDev()
        {
            lock (Sip.Sync) return playbackDev;
        }

        public AudioMedia getCaptureDevMedia()
        {
            return captureMedia;
        }

        public AudioMedia getPlaybackDevMedia()
        {
            return playbackMedia;
        }

        public virtual void Dispose() { }

        private static bool IsDevice(int id, bool capture)
        {
            var all = StandInAudioDevices.All;
            return id >= 0 && id < all.Length && (capture ? all[id].Capture : all[id].Playback);
        }
    }

    public class MediaSize : IDisposable
    {
        public uint w { get; set; }
        public uint h { get; set; }
        public virtual void Dispose() { }
    }

    public class WindowHandle : IDisposable
    {
        internal long Hwnd;

        public void setWindow(long hwnd)
        {
            Hwnd = hwnd;
        }

        public virtual void Dispose() { }
    }

    public class VideoWindowHandle : IDisposable
    {
        public WindowHandle handle { get; set; } = new WindowHandle();
        public virtual void Dispose() { }
    }

    /// <summary>A video window: it keeps its size and the native window it is shown in; nothing is drawn.</summary>
    public class VideoWindow : IDisposable
    {
        internal uint Width, Height;
        internal long Hwnd;

        public void setSize(MediaSize size)
        {
            Width = size.w;
            Height = size.h;
        }

        public void setWindow(VideoWindowHandle win)
        {
            Hwnd = win.handle.Hwnd;
        }

        public virtual void Dispose() { }
    }

    public class VideoPreviewOpParam : IDisposable
    {
        public VideoWindowHandle window { get; set; } = new VideoWindowHandle();
        public virtual void Dispose() { }
    }

    /// <summary>The camera preview of a capture device: started into the window of its parameter, stopped, nothing drawn.</summary>
    public class VideoPreview : IDisposable
    {
        internal readonly int DeviceId;
        internal bool Started;
        private readonly VideoWindow window = new VideoWindow();

        public VideoPreview(int dev_id)
        {
            DeviceId = dev_id;
        }

        public void start(VideoPreviewOpParam param)
        {
            lock (Sip.Sync)
            {
                Started = true;
                if (param.window.handle.Hwnd != 0) window.Hwnd = param.window.handle.Hwnd;
            }
        }

        public void stop()
        {
            lock (Sip.Sync) Started = false;
        }

        public VideoWindow getVideoWindow()
        {
            return window;
        }

        public virtual void Dispose() { }
    }
}
