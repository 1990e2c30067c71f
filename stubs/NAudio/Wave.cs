// Stand-in for NAudio's playback classes (namespace NAudio.Wave): WasapiOut keeps its device, input and playback
// state (no sound is made); AudioFileReader opens a WAV file and reads its length from the header.
using System;
using System.IO;
using System.Text;
using NAudio.CoreAudioApi;

namespace NAudio.Wave
{
    public enum PlaybackState { Stopped, Playing }

    public class WasapiOut : IDisposable
    {
        /// <summary>
        /// The share mode, event sync and latency are ignored here, while NAudio uses them to set
        /// up the WASAPI audio client.
        /// </summary>
        public WasapiOut(MMDevice device, AudioClientShareMode shareMode, bool useEventSync, int latency)
        {
            Device = device;
        }

        public MMDevice Device { get; }
        public AudioFileReader Input { get; private set; }
        public PlaybackState PlaybackState { get; private set; }

        public void Init(AudioFileReader input)
        {
            Input = input;
        }

        public void Play()
        {
            if (Input == null)
                throw new InvalidOperationException("Must call Init first");
            PlaybackState = PlaybackState.Playing;
        }

        public void Stop()
        {
            PlaybackState = PlaybackState.Stopped;
        }

        public void Dispose()
        {
            Stop();
            Input = null;
        }
    }

    public class AudioFileReader : IDisposable
    {
        private readonly FileStream file;
        private readonly long dataStart, dataLength;
        private readonly int bytesPerSecond;

        /// <summary>
        /// Only WAV files open here, while NAudio's reader also opens MP3 and other formats.
        /// </summary>
        public AudioFileReader(string fileName)
        {
            file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                var reader = new BinaryReader(file);
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF" || Encoding.ASCII.GetString(reader.ReadBytes(8), 4, 4) != "WAVE")
                    throw new InvalidDataException("Not a WAVE file: " + fileName);
                // Walk the chunks: "fmt " gives the byte rate, "data" the samples.
                while (file.Position + 8 <= file.Length)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    long size = reader.ReadUInt32(), next = file.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        file.Position += 8;
                        bytesPerSecond = reader.ReadInt32();
                    }
                    else if (id == "data")
                    {
                        dataStart = file.Position;
                        dataLength = Math.Min(size, file.Length - dataStart);
                        break;
                    }
                    file.Position = next;
                }
                if (bytesPerSecond <= 0 || dataStart == 0)
                    throw new InvalidDataException("No fmt or data chunk in " + fileName);
                file.Position = dataStart;
            }
            catch
            {
                file.Dispose();
                throw;
            }
        }

        public TimeSpan TotalTime => TimeSpan.FromSeconds((double)dataLength / bytesPerSecond);

        /// <summary>
        /// Counts bytes of the file's own sample data, while NAudio's reader counts bytes of its
        /// 32-bit float output.
        /// </summary>
        public long Position
        {
            get { return file.Position - dataStart; }
            set { file.Position = dataStart + Math.Max(0, Math.Min(value, dataLength)); }
        }

        public void Dispose()
        {
            file.Dispose();
        }
    }
}
