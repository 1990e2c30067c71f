// Stand-in for NAudio's Windows Core Audio device classes (namespace NAudio.CoreAudioApi), which are COM and fail
// under Mono: the devices are the shared stand-in list (StandIn.StandInAudioDevices), each keeping its volume and
// mute in memory. Only the members the program uses.
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow { Render, Capture }

    public enum Role { Multimedia }

    public enum DeviceState { Active = 1 }

    public enum AudioClientShareMode { Shared }

    public class MMDeviceEnumerator
    {
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            // The first device of the list that serves the flow is the default one.
            return Devices(dataFlow).FirstOrDefault();
        }

        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask)
        {
            // Every stand-in device is active.
            return (stateMask & DeviceState.Active) != 0 ? Devices(dataFlow).ToList() : new List<MMDevice>();
        }

        private static IEnumerable<MMDevice> Devices(DataFlow dataFlow)
        {
            for (int i = 0; i < StandInAudioDevices.All.Length; i++)
            {
                var device = StandInAudioDevices.All[i];
                if (dataFlow == DataFlow.Render ? device.Playback : device.Capture)
                    yield return new MMDevice(i, dataFlow);
            }
        }
    }

    public class MMDevice
    {
        internal MMDevice(int index, DataFlow dataFlow)
        {
            ID = "{0.0." + (dataFlow == DataFlow.Render ? 0 : 1) + ".00000000}.standin-" + index;
            FriendlyName = StandInAudioDevices.All[index].Name;
            AudioEndpointVolume = AudioEndpointVolume.Of(index);
        }

        public string ID { get; }
        public string FriendlyName { get; }
        public AudioEndpointVolume AudioEndpointVolume { get; }
    }

    public class AudioEndpointVolume
    {
        // One volume object per device, shared by every MMDevice made for it.
        private static readonly Dictionary<int, AudioEndpointVolume> levels = new Dictionary<int, AudioEndpointVolume>();

        internal static AudioEndpointVolume Of(int index)
        {
            lock (levels)
            {
                if (!levels.TryGetValue(index, out var volume))
                    levels[index] = volume = new AudioEndpointVolume();
                return volume;
            }
        }

        private AudioEndpointVolume() { }

        public float MasterVolumeLevelScalar { get; set; } = 1f;
        public bool Mute { get; set; }
    }
}
