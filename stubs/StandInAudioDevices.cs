// Stand-in for the machine's sound hardware: the one list of audio devices that both the pjsua2 stand-in
// (AudDevManager) and the NAudio stand-in (MMDeviceEnumerator) report. Compiled into both stubs.
namespace StandIn
{
    internal static class StandInAudioDevices
    {
        // name, is capture (microphone) device, is playback (speaker) device
        internal static readonly (string Name, bool Capture, bool Playback)[] All =
        {
            ("Speakers (Stand-in Audio)", false, true),
            ("Headset Earphone (Stand-in USB Headset)", false, true),
            ("Microphone (Stand-in Audio)", true, false),
            ("Headset Microphone (Stand-in USB Headset)", true, false),
        };
    }
}
